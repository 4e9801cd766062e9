// Builds the studio scene, where a session is played: GameController (with RoomManager), its player
// prefab and starting point; WaveManager with its inspector values and teleport points; HeroManager;
// InputHandler (the gestures' target) with the game camera rig and the HUD camera; the HUD with its pause
// button; the crafting menu, the placement of crafted items and the tutorial rig (StudioInput); and the
// level: a floor, a starting area with three weapon dispensers and the zombiens' ways in, and five rooms
// around it, each behind its own door, with a hero spawn point, teleport points, enemy spawn points and
// loot. Art is left out.
using UnityEngine;

public static class StudioScene
{
    private const int Rooms = 5;

    public static void Build()
    {
        new GameObject("UI").AddComponent<UIManager>();

        var rig = new GameObject("Game Camera");
        var cameraController = rig.AddComponent<GameCameraController>();
        cameraController.CameraTarget = Child(rig, "Camera Target", Vector3.zero).transform;
        cameraController.CameraTargetBounds = new Bounds(Vector3.zero, new Vector3(80f, 0f, 80f));
        cameraController.MinY = 15f;
        cameraController.MaxY = 50f;
        var gameCamera = Child(rig, "Main Camera", new Vector3(0f, 40f, -30f));
        gameCamera.tag = "MainCamera";
        gameCamera.AddComponent<Camera>();

        var hudCamera = new GameObject("HUD Camera").AddComponent<Camera>();
        hudCamera.orthographic = true;

        var level = new GameObject("Level");
        var floor = Child(level, "Floor", Vector3.zero);
        floor.layer = LayerMask.NameToLayer(Constants.Layers.Level);
        var ground = floor.AddComponent<BoxCollider>();
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(200f, 1f, 200f);

        var start = Child(level, "Starting Point", Vector3.zero);
        var dispensers = new[] { Dispenser(level, 1, new Vector3(-8f, 0f, -6f)), Dispenser(level, 2, new Vector3(0f, 0f, -9f)), Dispenser(level, 3, new Vector3(8f, 0f, -6f)) };

        // The zombiens' ways into the starting area lie between the doors; one opens from wave 3.
        var teleports = Child(level, "Teleport Points", Vector3.zero);
        for (int i = 0; i < Rooms; i++)
        {
            Child(teleports, "Teleport " + i, Around(i + 0.5f, 12f));
        }
        var gated = Child(level, "Gated Teleport", Around(0f, 10f)).transform;

        Door firstDoor = null;
        for (int i = 0; i < Rooms; i++)
        {
            var door = Room(level, i);
            firstDoor = firstDoor ?? door;
        }

        var game = new GameObject("GameController");
        var gameController = game.AddComponent<GameController>();
        game.AddComponent<RoomManager>();
        gameController.PlayerPrefab = Resources.Load<GameObject>("Prefabs/Player");
        gameController.StartingPoint = start.transform;
        gameController.TutorialDoor = firstDoor.gameObject;
        gameController.TutorialDispenser = dispensers[0].gameObject;

        var waves = new GameObject("WaveManager").AddComponent<WaveManager>();
        waves.DifficultyRatingCurve = new AnimationCurve(new Keyframe(0f, 1f, 7f, 7f), new Keyframe(1f, 8f, 7f, 7f));
        waves.NumberOfWavesPerCycle = 5;
        waves.SecondsUntilFirstWave = 20;
        waves.MinTimeBetweenWaves = 15;
        waves.MaxTimeBetweenWaves = 25;
        waves.TimeToDefeatWave = 120;
        waves.WaveSpawnRadius = 2f;
        waves.TeleportationPoints = teleports.transform;
        waves.GatedTeleporationPoints = new[] { new WaveManager.WaveRestrictedTeleporationPoint { Location = gated, Wave = 3 } };
        waves.ZombienSpawnEffectPrefab = Resources.Load<GameObject>("Prefabs/Effects/ZombienSpawn");

        new GameObject("HeroManager").AddComponent<HeroManager>();

        var input = new GameObject("InputHandler");
        var inputHandler = input.AddComponent<InputHandler>();
        inputHandler.GameCamera = cameraController;
        inputHandler.HudCamera = hudCamera;
        input.AddComponent<GestureRecognizer>();

        var hud = Hud(hudCamera);
        // The pause button in the top right corner, wired to GameController.Pause.
        var pause = Child(hud.gameObject, "Pause", hudCamera.ScreenToWorldPoint(new Vector3(Screen.width - 40f, Screen.height - 40f, 1f))).AddComponent<UIButton>();
        pause.gameObject.layer = LayerMask.NameToLayer(Constants.Layers.UI);
        pause.scriptWithMethodToInvoke = gameController;
        pause.methodToInvoke = "Pause";
        pause.gameObject.AddComponent<BoxCollider>();
        pause.gameObject.AddComponent<ButtonHandler>();
        StudioInput.Build(cameraController, hudCamera, input, hud);
    }

    /// <summary>The HUD: the selected hero's panel with the score and cash, the wave and the new enemy notice.</summary>
    public static HUD Hud(Camera hudCamera)
    {
        var hud = new GameObject("HUD").AddComponent<HUD>();
        hud.UICamera = hudCamera;
        var panel = Child(hud.gameObject, "Selected Hero", Vector3.zero);
        var scoreAndCash = Child(panel, "Score And Cash", Vector3.zero);
        hud.SelectedHero = new HUD.SelectedHeroPanel
        {
            TutorialAnchor = panel.transform,
            ScoreAndCashContainer = scoreAndCash,
            Name = Text(panel, "Name"),
            Health = Text(panel, "Health"),
            Score = Text(scoreAndCash, "Score"),
            Cash = Text(scoreAndCash, "Cash"),
        };
        hud.Wave = Text(hud.gameObject, "Wave");
        hud.NewEnemy = Text(hud.gameObject, "New Enemy");
        return hud;
    }

    /// <summary>Room i lies 30 units out from the start, behind its door 14 units out, which faces the room.</summary>
    private static Door Room(GameObject level, int i)
    {
        var roomObject = Child(level, "Room " + (i + 1), Around(i, 30f));
        var room = roomObject.AddComponent<Room>();
        room.Name = "Room " + (i + 1);
        room.Description = "A room full of supplies.";
        room.UnlockCost = 50 + 25 * i;
        room.ChanceForHeroToSpawn = 0.5f;
        room.LootTable = "room";
        room.MinLootDrops = 1;
        room.MaxLootDrops = 3;
        room.HeroSpawnPoint = Child(roomObject, "Hero Spawn", Around(i, 30f)).transform;

        var outward = Around(i, 1f);
        var teleports = Child(roomObject, "Teleport Points", Around(i, 38f));
        Child(teleports, "Teleport A", Around(i - 0.1f, 38f));
        Child(teleports, "Teleport B", Around(i + 0.1f, 38f));
        room.TeleportSpawnPoints = teleports.transform;
        var enemies = Child(roomObject, "Enemy Spawn Points", Around(i, 34f));
        Child(enemies, "Enemy A", Around(i - 0.08f, 34f));
        Child(enemies, "Enemy B", Around(i + 0.08f, 34f));
        room.RoomUnlockEnemySpawnPoints = enemies.transform;

        var doorObject = Child(roomObject, "Door", Around(i, 14f));
        doorObject.transform.rotation = Quaternion.LookRotation(outward);
        var box = doorObject.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1.5f, 0f);
        box.size = new Vector3(4f, 3f, 0.5f);
        doorObject.AddComponent<MeshRenderer>();
        var door = doorObject.AddComponent<Door>();
        room.Doors = new[] { door };
        return door;
    }

    private static WeaponDispenser Dispenser(GameObject level, int tier, Vector3 position)
    {
        var dispenserObject = Child(level, "Weapon Dispenser " + tier, position);
        var box = dispenserObject.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1.5f, 0f);
        box.size = new Vector3(2f, 3f, 2f);
        Child(dispenserObject, "Mesh", position).AddComponent<MeshRenderer>();
        var dispenser = dispenserObject.AddComponent<WeaponDispenser>();
        dispenser.Tier = tier;
        return dispenser;
    }

    /// <summary>The point at that distance from the start in the direction of room index (a fifth of a turn each).</summary>
    private static Vector3 Around(float index, float distance)
    {
        float angle = index * Mathf.PI * 2f / Rooms;
        return new Vector3(Mathf.Sin(angle) * distance, 0f, Mathf.Cos(angle) * distance);
    }

    public static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.position = position;
        return go;
    }

    private static SpriteText Text(GameObject parent, string name)
    {
        return Child(parent, name, Vector3.zero).AddComponent<SpriteText>();
    }
}
