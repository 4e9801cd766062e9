// Builds the game's own test scene for Quavivo (none of the game's scenes is it): a floor, the camera rig,
// HeroManager, WaveManager and InputHandler, and Quavivo, which loads the data, spawns the player with
// Ashley following and a Grunt; `key A` makes the selected hero attack.
using UnityEngine;

public static class QuavivoScene
{
    public const string Name = "Quavivo";

    public static void Build()
    {
        var rig = new GameObject("Game Camera");
        var cameraController = rig.AddComponent<GameCameraController>();
        cameraController.CameraTarget = new GameObject("Camera Target").transform;
        cameraController.CameraTarget.parent = rig.transform;
        var gameCamera = new GameObject("Main Camera");
        gameCamera.transform.parent = rig.transform;
        gameCamera.transform.position = new Vector3(0f, 40f, -30f);
        gameCamera.tag = "MainCamera";
        gameCamera.AddComponent<Camera>();
        var hudCamera = new GameObject("HUD Camera").AddComponent<Camera>();
        hudCamera.orthographic = true;

        var floor = new GameObject("Floor");
        floor.layer = LayerMask.NameToLayer(Constants.Layers.Level);
        var ground = floor.AddComponent<BoxCollider>();
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(200f, 1f, 200f);

        new GameObject("HeroManager").AddComponent<HeroManager>();
        var waves = new GameObject("WaveManager").AddComponent<WaveManager>();
        waves.DifficultyRatingCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 8f));
        waves.SecondsUntilFirstWave = 600;
        var input = new GameObject("InputHandler").AddComponent<InputHandler>();
        input.GameCamera = cameraController;
        input.HudCamera = hudCamera;

        new GameObject("Quavivo").AddComponent<Quavivo>();
    }
}
