// Builds a test scene for the game's small scripts that none of its scenes holds: a main camera with
// DisableEffects (its glow is kept at HIGH quality only), Belronix (the StatTracker check it logs), an FPS
// label, a model with ScaleForPhone, and an explosion (the effect prefab, which AutoPlayPS plays and
// AutoDestroyPS removes once it has finished). The camera is also what `screenshot` takes.
using UnityEngine;

public static class TestScene
{
    public const string Name = "Test";

    public static void Build()
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<DisableEffects>().Features = new[]
        {
            new DisableEffects.QualityControlledEffect { EffectName = "SelectiveGlow", MinQuality = Quality.GameQuality.HIGH },
        };

        new GameObject("Belronix").AddComponent<Belronix>();

        var fps = new GameObject("FPS");
        fps.AddComponent<SpriteText>();
        fps.AddComponent<FPS>();

        new GameObject("Model").AddComponent<ScaleForPhone>().Scale = 0.8f;

        Object.Instantiate(Resources.Load<GameObject>("Prefabs/Effects/Explosion"));
    }
}
