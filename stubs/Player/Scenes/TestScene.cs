// Builds a test scene for the game's small scripts that none of its scenes holds: Belronix (the
// StatTracker check it logs), an FPS label, a model with ScaleForPhone, and a one-shot particle effect
// that AutoPlayPS plays and AutoDestroyPS removes through the ObjMgr when it has finished; its main
// camera is what `screenshot` takes.
using UnityEngine;

public static class TestScene
{
    public const string Name = "Test";

    public static void Build()
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        new GameObject("Belronix").AddComponent<Belronix>();
        new GameObject("ObjectManager").AddComponent<ObjMgr>();

        var fps = new GameObject("FPS");
        fps.AddComponent<SpriteText>();
        fps.AddComponent<FPS>();

        new GameObject("Model").AddComponent<ScaleForPhone>().Scale = 0.8f;

        var effect = new GameObject("Effect");
        var particles = effect.AddComponent<ParticleSystem>();
        particles.loop = false;
        particles.duration = 1f;
        particles.startLifetime = 0.5f;
        effect.AddComponent<AutoPlayPS>();
        effect.AddComponent<AutoDestroyPS>();
    }
}
