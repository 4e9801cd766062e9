/*
 * Plays sessions in the studio scene, and one in the Quavivo scene, by stepping the engine loop
 * and asserting on what the game does: wave timing and makeup, rewards and loot from a kill,
 * combat, pausing, buying and game over. StartSession saves a fresh account to PlayerPrefs, loads
 * it, sets the game mode and loads the scene. Run then polls a condition until it holds or time
 * runs out. The game-over test logs in against App, a local server started once for the class, so
 * its score can be read back from the leaderboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;
using Xunit;
using Microsoft.AspNetCore.Builder;
using Object = UnityEngine.Object;

/// <summary>
/// Sessions in the studio scene, run by GameController and the frame loop.
/// </summary>
public class SessionTests : EngineTest
{
    /// <summary>
    /// Started once when the class is first used and shared by its tests. Binding to port 0 lets
    /// the system pick a free port, and App.Urls then holds the real address that the game-over
    /// test passes to LaunchTests.Launch.
    /// </summary>
    private static readonly WebApplication App = Server.Program.Start("http://127.0.0.1:0");

    private static HeroBase PlayerHero
    {
        get { return HeroManager.Instance.GetPlayerHero(); }
    }

    /// <summary>
    /// The game mode is set before the level loads, and the two frames afterwards let the new scene
    /// set itself up before a test reads WaveManager or HeroManager.
    /// </summary>
    internal static void StartSession(GameController.GameMode mode = GameController.GameMode.SURVIVAL)
    {
        Crypto.Init("test key");
        var account = new Account { PrivateData = new PrivatePlayerState(), PublicData = new PublicPlayerState() };
        PlayerPrefs.SetString(Account.ACCOUNT_KEY, Json.GetJsonString(account));
        // Steps the Load enumerator once by hand instead of starting it as a coroutine, so only
        // its first step runs here.
        Account.Load().MoveNext();
        GameController.SetGameMode(mode);
        SceneBuilders.Register();
        Application.LoadLevel("studio");
        EngineLoop.Frames(2);
    }

    /// <summary>
    /// Steps engine frames until the condition holds or the seconds pass; the asserts read true as
    /// the condition having been met in time.
    /// </summary>
    private static bool Run(Func<bool> condition, float seconds)
    {
        return EngineLoop.RunUntil(condition, seconds);
    }

    [Fact]
    public void AWaveComesAtItsCountdownWithZombiensDrawnByItsDifficulty()
    {
        StartSession();
        var waves = WaveManager.Instance;
        ZombienBase[] spawned = null;
        // Subscribed before the wait so the zombiens are captured the moment the wave starts,
        // before any of them can be killed.
        waves.NewWave += () => spawned = Object.FindObjectsOfType<ZombienBase>();

        Assert.False(Run(() => waves.TotalWaves > 0, waves.SecondsUntilFirstWave - 1));
        Assert.True(Run(() => spawned != null, 5f));

        var models = spawned.Select(z => DataCache.Find<Zombien>(z.Stats.Id)).ToList();
        Assert.All(models, m => Assert.True(m.MinWave <= 1 && m.MinCycle <= 1));
        float rating = models.Sum(m => m.DifficultyRating);
        // Spawning stops as soon as the summed ratings reach the wave's rating. With a wave rating
        // of 10 and spawns rated 4, 4 and 3, the sum 11 passes, while 11 minus the last 3 is 8,
        // which is below 10.
        Assert.True(rating >= waves.WaveRating && rating - models.Last().DifficultyRating < waves.WaveRating);
        Assert.Equal(spawned.Length, waves.EnemiesRemaining);
    }

    [Fact]
    public void TheSameDailySeedBringsTheSameWave()
    {
        var waves = new List<string>();
        for (int session = 0; session < 2; session++)
        {
            // Reset before each session so both runs begin from the same engine state and only the
            // daily seed decides the wave.
            EngineLoop.Reset();
            StartSession(GameController.GameMode.DAILY_CHALLENGE);
            string wave = null;
            var points = WaveManager.Instance.TeleportationPoints.Cast<Transform>().ToArray();
            // Describes the wave as each zombien's type and the name of its nearest teleportation
            // point, plus the whole seconds until the next wave, so equal strings mean the same
            // types at the same points on the same timer.
            WaveManager.Instance.NewWave += () => wave = string.Join(" ", Object.FindObjectsOfType<ZombienBase>().Select(z =>
                z.ZombienType + "@" + points.OrderBy(p => Vector3.Distance(p.position, z.transform.position)).First().name))
                + " next in " + Mathf.CeilToInt(WaveManager.Instance.TimeToNextWave);
            Assert.True(Run(() => wave != null, WaveManager.Instance.SecondsUntilFirstWave + 5));
            waves.Add(wave);
        }

        Assert.Equal(waves[0], waves[1]);
    }

    [Fact]
    public void AKillInASessionStartedAgainGivesCashXpScoreAndLootScatteredOnTheFloor()
    {
        StartSession();
        // Loaded again, as the Pause dialog's Restart loads it.
        Application.LoadLevel("studio");
        EngineLoop.Frames(2);
        var grunt = DataCache.Find<Zombien>("grunt");
        // Forces exactly two loot drops so the count below is fixed.
        grunt.MinLootDrops = grunt.MaxLootDrops = 2;
        var zombien = WaveManager.Instance.SpawnZombien(grunt, PlayerHero.transform.position + new Vector3(0f, 0f, 15f));
        var fell = Vector3.zero;

        // Records the zombien's position each frame while it lives; once it is destroyed, Unity's
        // bool conversion turns false and fell keeps its last position.
        Assert.True(Run(() => { fell = zombien ? zombien.transform.position : fell; return !zombien; }, 30f));

        Assert.Equal(grunt.Cash, Player.LocalPlayer.Cash);
        Assert.Equal(grunt.Score, Player.LocalPlayer.Score);
        Assert.Equal(grunt.Xp, ((HeroStats) PlayerHero.Stats).XP);
        var loot = Object.FindObjectsOfType<Resource>();
        Assert.Equal(2, loot.Length);
        Assert.True(Run(() => loot.All(r => !r.GetComponent<Dropper>()), 3f));
        Assert.All(loot, r => Assert.True(r.transform.parent));
        // Distance is measured in the floor plane, ignoring height: at least one drop must land
        // more than 4 units from where the grunt was last seen.
        Assert.Contains(loot, r => new Vector3(r.transform.position.x - fell.x, 0f, r.transform.position.z - fell.z).magnitude > 4f);
    }

    [Fact]
    public void ABulletStopsAtTheFirstOfTwoZombiensItMeetsAtOnce()
    {
        StartSession();
        var grunt = DataCache.Find<Zombien>("grunt");
        var at = PlayerHero.transform.position + new Vector3(0f, 0f, 15f);
        // Both grunts stand on the same point, so a bullet meets them at once.
        var pair = new[] { WaveManager.Instance.SpawnZombien(grunt, at), WaveManager.Instance.SpawnZombien(grunt, at) };

        // Health below the starting value marks a hit; the first hit ends the wait, and after it
        // only one grunt may have been hurt.
        Assert.True(Run(() => pair.Any(z => z.Stats.Health < grunt.StartingHealth), 10f));

        Assert.Equal(1, pair.Count(z => z.Stats.Health < grunt.StartingHealth));
    }

    [Fact]
    public void ACarriersVomitInfectsAHeroInItsReachAndNotOneThatGotAway()
    {
        StartSession();
        var carrier = WaveManager.Instance.SpawnZombien(DataCache.Find<Zombien>("carrier"), PlayerHero.transform.position + new Vector3(0f, 0f, 4f));
        var animator = carrier.GetComponentInChildren<Animator>();
        var home = PlayerHero.transform.position;

        // The hero is moved away only once the carrier is in its Attack state, so the attack has
        // begun before the hero leaves its reach.
        Assert.True(Run(() => animator.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Attack"), 10f));
        PlayerHero.transform.position = home + new Vector3(40f, 0f, 0f);
        var vomit = carrier.GetComponentInChildren<ZombienVomit>();
        Assert.True(Run(() => vomit.transform.Find("Vomit(Clone)") != null, 2f));
        Assert.Null(PlayerHero.GetComponent<Infection>());

        PlayerHero.transform.position = home;
        Assert.True(Run(() => PlayerHero.GetComponent<Infection>() != null, 5f));
    }

    [Fact]
    public void QuavivosHeroesKillItsGruntAndTheWaveCountsTheKillThenShootItsDummiesOneAtATime()
    {
        Account.Reset();
        SceneBuilders.Register();
        Application.LoadLevel(QuavivoScene.Name);
        EngineLoop.Frames(2);
        // A dropped health pickup's tutorial bubble would hold the game until tapped.
        Account.Instance.PrivateData.RecordTutorialStep("health");
        var grunt = Object.FindObjectOfType<ZombienBase>();

        Assert.True(Run(() => !grunt, 30f));

        Assert.Equal(DataCache.Find<Zombien>("grunt").Cash, Player.LocalPlayer.Cash);
        Assert.Equal(0, WaveManager.Instance.EnemiesRemaining);

        // dummy and next are assigned inside the polled conditions, so each holds the dummy found
        // when its wait ends.
        Dummy dummy = null, next = null;
        Assert.True(Run(() => (dummy = Object.FindObjectOfType<Dummy>()) != null, 5f));
        var spawnPoint = dummy.transform.position;
        Assert.True(Run(() => !dummy, 10f));
        Assert.True(Run(() => (next = Object.FindObjectOfType<Dummy>()) != null, 5f));
        Assert.NotEqual(spawnPoint, next.transform.position);
    }

    [Fact]
    public void ThePauseButtonHoldsTheGameAndItsQuitGoesBackToTheMenu()
    {
        StartSession();

        ScreenCommands.Press(new[] { "Pause" });
        Assert.True(Run(() => DialogManager.Instance.CurrentView is PauseDialog, 5f));
        Assert.Equal(0f, Time.timeScale);
        Assert.False(HUD.Instance.SelectedHero.Score.gameObject.activeInHierarchy);

        ScreenCommands.Press(new[] { "Quit" });
        Assert.True(Run(() => Application.loadedLevelName == Scenes.MainMenu.ToString(), 5f));
    }

    [Fact]
    public void APaidDoorOpensItsRoomAndAHeroJoins()
    {
        StartSession();
        var room = Object.FindObjectsOfType<Room>().First(r => r.Type == Constants.RoomType.Locked);
        var door = room.Doors[0];

        PlayerHero.Order_UnlockDoor(door);
        Assert.False(Run(() => door.IsOpen, 5f));

        // Seven over the door's cost, so exactly 7 must remain afterwards: the door takes its cost
        // and no more.
        Player.LocalPlayer.EarnCash(door.GetCost() + 7);
        PlayerHero.Order_UnlockDoor(door);
        Assert.True(Run(() => door.IsOpen, 5f));

        Assert.Equal(Constants.RoomType.Available, room.Type);
        Assert.Equal(7, Player.LocalPlayer.Cash);
        Assert.Equal(2, HeroManager.Instance.ActiveParty.Length);

        // A hero who dies frees a place in a full party.
        var party = HeroManager.Instance;
        // TakeWhile checks IsPartyFull before each hero is taken, so heroes are added only until
        // the party fills.
        foreach (var hero in DataCache.Find<Hero>().ToList().TakeWhile(h => !party.IsPartyFull))
        {
            party.AddToParty(hero.Type);
        }
        Assert.True(party.IsPartyFull);
        // Killing any hero but the player's must free a place.
        party.ActiveParty.First(h => !h.IsPlayer).Stats.KillImmediate();
        Assert.False(party.IsPartyFull);
    }

    [Fact]
    public void ADispenserSellsItsWeapon()
    {
        StartSession();
        var dispenser = Object.FindObjectsOfType<WeaponDispenser>().First();
        var equipper = PlayerHero.GetComponent<Equipper>();
        Player.LocalPlayer.EarnCash(dispenser.Spec.Cost);

        PlayerHero.Order_BuyWeapon(dispenser);

        Assert.True(Run(() => equipper.Weapon.Spec == dispenser.Spec, 5f));
        Assert.Equal(0, Player.LocalPlayer.Cash);
    }

    [Fact]
    public void ThePlayersDeathReportsTheScoreShowsTheGameOverAndGoesBackToTheMenu()
    {
        // Launches against App and creates an account there, so the score can be posted and read
        // back.
        LaunchTests.Launch(App.Urls.First() + "/");
        var created = BaseJalvoZa<ServerMessage, Account>.Instance.CreateAccount();
        Assert.True(EngineLoop.RunUntil(() => created.Done, 10f, true));
        GameController.SetGameMode(GameController.GameMode.SURVIVAL);
        Application.LoadLevel(Scenes.studio.ToString());
        EngineLoop.Frames(2);

        Player.LocalPlayer.RewardScore(40);
        PlayerHero.Stats.KillImmediate();

        Assert.True(Run(() => DialogManager.Instance.CurrentView is GameOverDialog, 5f));
        EngineLoop.Frames(2);
        var gameOver = (GameOverDialog) DialogManager.Instance.CurrentView;
        Assert.StartsWith("Score: 40", gameOver.Score.Text);
        Assert.StartsWith("Waves: 0", gameOver.Waves.Text);
        IAsyncOp scores = null;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            if (scores != null && scores.Done && AppController.AppClient.Leaderboards.ContainsKey("survival"))
            {
                return AppController.AppClient.Leaderboards["survival"].Single().Score == 40;
            }
            // A new score request is started only when none is in flight, so a request that ends
            // before the score is posted is repeated until one shows the single entry of 40 or ten
            // seconds pass.
            scores = scores == null || scores.Done ? AppController.AppClient.GetScores("survival", LeaderboardFilter.global) : scores;
            return false;
        }, 10f, true));

        ScreenCommands.Press(new[] { "Continue" });
        Assert.True(Run(() => Application.loadedLevelName == Scenes.MainMenu.ToString(), 5f));
    }
}
