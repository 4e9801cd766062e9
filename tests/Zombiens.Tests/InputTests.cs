/*
 * Plays the studio scene through the same calls that a player's touches reach. StartSession loads
 * a session and marks the tutorial as seen unless the tutorial itself is under test, Tap turns a
 * world point into a screen tap through the main camera, and Grunt spawns a zombien through the
 * wave manager. Each test then taps or presses named screen buttons, steps frames through
 * EngineLoop, and checks selection, movement, inventory, trap and barricade effects, or the
 * tutorial's order, pausing and saved progress. RunUntil bounds each wait in simulated seconds, so
 * a behaviour that never happens fails the test instead of hanging it.
 */
using System.Linq;
using Apex.Steering.Components;
using ClientSDK.Renrevel;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Touch input, crafting, traps and the tutorial in the studio scene, with gestures delivered through
/// the FingerGestures stand-in as the Player delivers them.
/// </summary>
public class InputTests : EngineTest
{
    private static HeroBase PlayerHero
    {
        get { return HeroManager.Instance.GetPlayerHero(); }
    }

    /// <summary>
    /// A session, with the JalvoZa that the Launch scene keeps, for a player who has seen the tutorial
    /// (or in the tutorial).
    /// </summary>
    private static void StartSession(GameController.GameMode mode = GameController.GameMode.SURVIVAL)
    {
        // The object is kept across loads, so it survives the scene load inside
        // SessionTests.StartSession.
        Object.DontDestroyOnLoad(new GameObject("JalvoZa", typeof(JalvoZa)));
        SessionTests.StartSession(mode);
        if (mode != GameController.GameMode.TUTORIAL)
        {
            // Every ordered and unordered step is recorded as seen before Init, so the Tutorial
            // starts from that saved state in the other modes.
            foreach (var step in StaticData.TutorialSettings.OrderedSteps.Concat(StaticData.TutorialSettings.UnorderedSteps))
            {
                Account.Instance.PrivateData.RecordTutorialStep(step.Id);
            }
        }
        Tutorial.Instance.Init();
    }

    private static void Tap(Vector3 world)
    {
        // Asserting on the return value makes a tap that nothing accepted fail at once rather than
        // later.
        Assert.True(FingerGestures.Tap(Camera.main.WorldToScreenPoint(world)));
    }

    private static ZombienBase Grunt(Vector3 position)
    {
        return WaveManager.Instance.SpawnZombien(DataCache.Find<Zombien>("grunt"), position);
    }

    [Fact]
    public void ATapSelectsAHeroOrdersAnAttackOrOrdersAMove()
    {
        StartSession();
        var hero = HeroManager.Instance.AddToParty(Constants.Heroes.GAVIN);
        hero.transform.position = new Vector3(8f, 0f, 0f);
        var zombien = Grunt(new Vector3(0f, 0f, 36f));
        EngineLoop.Frame();

        // Taps aim one unit above the ground point so the ray meets the hero's or zombien's own
        // collider.
        Tap(hero.transform.position + Vector3.up);
        Assert.Equal(hero, InputHandler.Instance.SelectedHero);

        // With the hero selected, a tap on the zombien shows on the zombien's ring as
        // ENEMY_SELECTED.
        Tap(zombien.transform.position + Vector3.up);
        Assert.Equal(SelectionRing.Type.ENEMY_SELECTED, zombien.SelectionRing.RingType);

        var floor = new Vector3(-10f, 0f, -6f);
        Tap(floor);
        // A tap on the floor must bring the hero within one unit of the tapped point within 10
        // simulated seconds.
        Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(hero.transform.position, floor) < 1f, 10f));
    }

    [Fact]
    public void ACraftIsChargedWhenPlacedNotWhenCancelledAndEndsWithNoHeroSelected()
    {
        StartSession();
        var inventory = Player.LocalPlayer.Inventory;
        // Two scrap metal and one wood: the final check expects the placed spike trap to spend all
        // of it.
        inventory.AddResource(ResourceType.ScrapMetal, 2);
        inventory.AddResource(ResourceType.Wood, 1);
        var menu = Object.FindObjectOfType<CraftingMenu>();
        ScreenCommands.Press(new[] { "Backpack" });
        EngineLoop.Frames(20);

        ScreenCommands.Press(new[] { "spike_trap" });
        Assert.NotNull(Object.FindObjectOfType<SpikeTrap>());
        // Cancelling removes the unplaced trap and leaves the scrap metal at 2, so nothing was
        // charged.
        ScreenCommands.Press(new[] { "Cancel" });
        EngineLoop.Frames(2);
        Assert.Null(Object.FindObjectOfType<SpikeTrap>());
        Assert.Equal(2, inventory.GetResourceCount(ResourceType.ScrapMetal));

        ScreenCommands.Press(new[] { "spike_trap" });
        // With all heroes selected, the tap does not place the trap: the trap is gone, the cancel
        // button is hidden and the wood is still 1.
        InputHandler.Instance.SelectAllHeroes();
        Tap(new Vector3(5f, 0f, 5f));
        EngineLoop.Frames(2);
        Assert.Null(Object.FindObjectOfType<SpikeTrap>());
        Assert.False(menu.CancelButton.activeSelf);
        Assert.Equal(1, inventory.GetResourceCount(ResourceType.Wood));

        // With only the player hero selected, the same tap places the trap, makes that hero its
        // owner and spends all three resources.
        InputHandler.Instance.SelectHero(PlayerHero);
        ScreenCommands.Press(new[] { "spike_trap" });
        Tap(new Vector3(5f, 0f, 5f));
        var trap = Object.FindObjectOfType<SpikeTrap>();
        Assert.True(trap.Placed);
        Assert.Equal(PlayerHero, trap.Owner);
        Assert.Equal(0, inventory.GetResourceCount(ResourceType.ScrapMetal) + inventory.GetResourceCount(ResourceType.Wood));
    }

    [Fact]
    public void EachTrapGoesOffUnderAZombienWithItsEffect()
    {
        StartSession();
        // Placed out of the heroes' reach, so only the traps hurt the zombiens.
        Trap Place(string id, float x)
        {
            var spec = DataCache.Find<TrapSpec>(id);
            // Each cost is added to the inventory first, so every placement can be paid for
            // whatever the earlier ones spent.
            foreach (var cost in spec.Cost)
            {
                Player.LocalPlayer.Inventory.AddResource(cost.Type, cost.Quantity);
            }
            var trap = (Trap)Item.Instantiate(spec, null, Vector3.zero);
            ItemPlacementManager.Instance.InitiatePlacement(trap);
            // The traps sit 12 units apart along z = 40, and each is tapped into place.
            Tap(new Vector3(x, 0f, 40f));
            return trap;
        }
        var spikes = Place("spike_trap", -24f);
        var cage = Place("cage_trap", -12f);
        var teeth = Place("chattering_teeth", 0f);
        var fluid = Place("headlight_fluid", 12f);
        // One grunt stands on each trap and a second on the fluid, so the test can show that both
        // zombiens in the fluid are hurt.
        var zombiens = new[] { spikes, cage, teeth, fluid, fluid }.Select(t => Grunt(t.transform.position)).ToArray();
        EngineLoop.Frames(5);

        float full = zombiens[0].Stats.StartingHealth;
        // The spike trap takes 30 health, the teeth leave the zombien's preferred speed below its
        // walk speed, the cage removes its zombien within 5 seconds, and the spikes and fluid are
        // still there afterwards.
        Assert.Equal(full - 30f, zombiens[0].Stats.Health);
        Assert.True(zombiens[2].GetComponent<HumanoidSpeedComponent>().preferredSpeed < zombiens[2].GetComponent<HumanoidSpeedComponent>().walkSpeed);
        Assert.True(EngineLoop.RunUntil(() => !zombiens[1], 5f));
        Assert.True(zombiens[3].Stats.Health < full && zombiens[4].Stats.Health < full);
        Assert.True(spikes && fluid);
    }

    [Fact]
    public void APlacedBarricadeTurnsAZombienAsideAndSwapsItsModelsAsItWeakens()
    {
        StartSession();
        var barricade = (Defense)Item.Instantiate(DataCache.Find<CraftingSpec>("barricade"), null, Vector3.zero);
        ItemPlacementManager.Instance.InitiatePlacement(barricade);
        // The barricade is placed at z = 26, on the path of the zombien spawned at z = 30.
        Tap(new Vector3(0f, 0f, 26f));
        var bounds = barricade.collider.bounds;
        var zombien = Grunt(new Vector3(0f, 0f, 30f));
        bool entered = false;
        // Each frame records whether the zombien's x and z have ever been inside the barricade's
        // bounds. Once the zombien is gone, the position used is 99 units to the side of the
        // bounds, outside them, so entered cannot turn true. The wait ends when the zombien is
        // gone or is more than one unit past the barricade's lower-z side.
        EngineLoop.RunUntil(() =>
        {
            var at = zombien ? zombien.transform.position : bounds.center + Vector3.right * 99f;
            entered |= at.x > bounds.min.x && at.x < bounds.max.x && at.z > bounds.min.z && at.z < bounds.max.z;
            return !zombien || zombien.transform.position.z < bounds.min.z - 1f;
        }, 10f);
        Assert.False(entered);
        Assert.True(zombien && zombien.transform.position.z < bounds.min.z);

        int models = barricade.Models.Count(m => m.activeSelf);
        // Damage of 80% of the spec's health must switch off at least one of the active models.
        barricade.Damage(barricade.Spec.Health * 0.8f);
        Assert.True(barricade.Models.Count(m => m.activeSelf) < models);
    }

    [Fact]
    public void TheTutorialShowsItsStepsInOrderWithThePlayPausedAndSavesThemSeen()
    {
        StartSession(GameController.GameMode.TUTORIAL);
        var tutorial = Tutorial.Instance;
        // Before any step is seen, score_and_money is not shown. Later in the test it becomes
        // showable, once welcome and movement are saved as seen.
        Assert.False(tutorial.ShouldShow("score_and_money"));

        Assert.True(EngineLoop.RunUntil(() => DialogManager.Instance.CurrentView is MessageDialog && DialogManager.Instance.CurrentView.gameObject.activeSelf, 5f));
        ScreenCommands.Press(new[] { "Ok" });
        TutorialBubble bubble = null;
        Assert.True(EngineLoop.RunUntil(() => (bubble = Object.FindObjectOfType<TutorialBubble>()) && bubble.TapAnywhereText.gameObject.activeSelf, 10f));
        Assert.Equal(tutorial.GetStep("movement").Title, bubble.Title.Text);
        // While a step shows, game time is stopped and a tap on the screen is not taken.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(FingerGestures.Tap(new Vector2(600f, 400f)));

        ScreenCommands.Press(new[] { "Continue" });
        Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f, 5f));
        // The seen steps are checked after Account.Load has been advanced one step, so they must
        // hold in the account it loads.
        Account.Load().MoveNext();
        Assert.True(Account.Instance.PrivateData.HasSeenTutorialStep("welcome") && Account.Instance.PrivateData.HasSeenTutorialStep("movement"));
        Assert.True(tutorial.ShouldShow("score_and_money"));

        // A dropped resource's step shows where it has landed, and a step asked for twice shows once.
        var resource = Resource.GenerateResourceOfType(ResourceType.Wood, new Vector3(0f, 0f, 10f));
        Assert.True(EngineLoop.RunUntil(() => bubble.TapAnywhereText.gameObject.activeSelf && bubble.Title.Text == tutorial.GetStep("resources").Title, 10f));
        // By the time its step shows, the resource has lost its Dropper, so the bubble appears
        // where the resource landed.
        Assert.Null(resource.GetComponent<Dropper>());
        ScreenCommands.Press(new[] { "Continue" });
        Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f, 5f));
        var rig = TutorialRig.Instance;
        // The doors step is asked for twice. Once the single bubble is dismissed, play must run
        // for 3 seconds without pausing again.
        for (int i = 0; i < 2; i++)
        {
            rig.StartCoroutine(rig.DisplayStepForWorldItem(tutorial.GetStep("doors"), GameController.Instance.TutorialDoor, false));
        }
        Assert.True(EngineLoop.RunUntil(() => bubble.TapAnywhereText.gameObject.activeSelf && bubble.Title.Text == tutorial.GetStep("doors").Title, 5f));
        ScreenCommands.Press(new[] { "Continue" });
        Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f, 5f));
        Assert.False(EngineLoop.RunUntil(() => Time.timeScale == 0f, 3f));

        // Marking only the required steps is enough for HasSeenTutorial, after which the health
        // step is no longer shown.
        foreach (var step in StaticData.TutorialSettings.OrderedSteps.Concat(StaticData.TutorialSettings.UnorderedSteps).Where(s => s.Required))
        {
            tutorial.MarkStepAsSeen(step.Id);
        }
        Assert.True(tutorial.HasSeenTutorial);
        Assert.False(tutorial.ShouldShow("health"));
    }

    [Fact]
    public void ARestartWhileATutorialStepShowsStartsTheSessionAgain()
    {
        StartSession(GameController.GameMode.TUTORIAL);
        Assert.True(EngineLoop.RunUntil(() => DialogManager.Instance.CurrentView is MessageDialog && DialogManager.Instance.CurrentView.gameObject.activeSelf, 5f));
        ScreenCommands.Press(new[] { "Ok" });
        Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TutorialBubble>() is TutorialBubble bubble && bubble.TapAnywhereText.gameObject.activeSelf, 10f));

        // Pausing while the first bubble shows and then pressing Restart must leave exactly one
        // InputHandler, with its camera and a player hero, not a copy from each session.
        ScreenCommands.Press(new[] { "Pause" });
        Assert.True(EngineLoop.RunUntil(() => DialogManager.Instance.CurrentView is PauseDialog, 5f));
        ScreenCommands.Press(new[] { "Restart" });
        EngineLoop.Frames(3);

        var input = Assert.Single(Object.FindObjectsOfType<InputHandler>());
        Assert.NotNull(input.GameCamera);
        Assert.NotNull(PlayerHero);
    }
}
