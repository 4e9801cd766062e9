// Builds the game's own test scene for Quavivo (none of the game's scenes is it): a floor, the camera rig,
// HeroManager, WaveManager and InputHandler, and Quavivo, which loads the data, spawns the player with
// Ashley following and a Grunt; `key A` makes the selected hero attack. A kill is handled as in a session,
// so the scene also holds what that uses: the session's player object (as the studio scene has it), the
// account (the stored one, read with the Local environment's key as AppController would, else a new one
// stored only when the game saves it, as a seen tutorial step does), the JalvoZa that hears of achievement
// progress, the HUD, and the tutorial rig and steps that a dropped pickup's bubble uses. Quavivo spawns its
// training dummies (Prefabs/Dummy) at three points near the player.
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

        Object.Instantiate(Resources.Load<GameObject>("Prefabs/Player"));
        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Local;
        ClientSDK.Utils.Crypto.Init(BuildConfig.ActiveConfig.EncryptionKey);
        for (var load = Account.Load(); load.MoveNext();) { }
        if (Account.Instance == null)
        {
            Account.Init(new Account());
            PlayerPrefs.DeleteKey(Account.ACCOUNT_KEY);
            PlayerPrefs.Save();
        }

        new GameObject("HeroManager").AddComponent<HeroManager>();
        var waves = new GameObject("WaveManager").AddComponent<WaveManager>();
        waves.DifficultyRatingCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 8f));
        waves.SecondsUntilFirstWave = 600;
        var input = new GameObject("InputHandler").AddComponent<InputHandler>();
        input.GameCamera = cameraController;
        input.HudCamera = hudCamera;

        new GameObject("JalvoZa").AddComponent<JalvoZa>();
        StudioScene.Hud(hudCamera);
        StudioInput.BuildTutorialRig(cameraController, hudCamera);
        // The tutorial's steps, which LoginController loads after a login, once the scene has woken.
        EngineLoop.Post(() => { StaticData.Init(true); Tutorial.Instance.Init(); });

        // The training dummies stand one at a time at one of three points within the heroes' reach.
        var quavivo = new GameObject("Quavivo").AddComponent<Quavivo>();
        quavivo.DummyPrefab = Resources.Load<GameObject>("Prefabs/Dummy");
        quavivo.DummySpawnPoints = new[]
        {
            StudioScene.Child(quavivo.gameObject, "Dummy Spawn A", new Vector3(-20f, 0f, -5f)).transform,
            StudioScene.Child(quavivo.gameObject, "Dummy Spawn B", new Vector3(-5f, 0f, -5f)).transform,
            StudioScene.Child(quavivo.gameObject, "Dummy Spawn C", new Vector3(-12.5f, 0f, 5f)).transform,
        };
        quavivo.SpawnDummies = true;
    }
}
