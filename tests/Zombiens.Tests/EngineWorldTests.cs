/*
 * Checks the engine's versions of Unity's world queries and messages. Each test builds GameObjects
 * directly, steps frames through EngineLoop where messages or animation need time, and asserts
 * what the physics, camera, trigger, Animator, quality and prefab calls return. Every test starts
 * from the reset engine and private PlayerPrefs folder that EngineTest sets up, so objects from
 * one test never reach another.
 */
using System;
using Apex.Common;
using UnityEngine;
using Xunit;

/// <summary>The engine's world: camera projection and raycasts (the tap path), overlaps, trigger messages, Animator events, prefabs.</summary>
public class EngineWorldTests : EngineTest
{
    /// <summary>
    /// Builds a named object with a SphereCollider on the given layer. The collider keeps Unity's
    /// default radius of 0.5, which the overlap test's distances rely on.
    /// </summary>
    private static GameObject Body(string name, string layer, Vector3 position)
    {
        var go = new GameObject(name, typeof(SphereCollider));
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = position;
        return go;
    }

    [Fact]
    public void TapOnTheScreenRaysThroughTheCameraOntoTheColliderThere()
    {
        var camera = new GameObject("Camera", typeof(Camera)).GetComponent<Camera>();
        // Looking along +z with a 60 degree view on a 4:3 screen: a point up and right lands up and right of the centre.
        var screen = camera.WorldToScreenPoint(new Vector3(1f, 1f, 10f));
        // The point's x and y offsets from the view axis are equal, and one field of view scales
        // both, so both screen coordinates move away from the centre by the same amount.
        Assert.Equal(578.5f, screen.x, 0.5f);
        Assert.Equal(450.5f, screen.y, 0.5f);

        // The camera is lifted and turned toward the origin, so the ray toward the hero slants
        // down and goes on to meet the floor behind it.
        camera.transform.position = new Vector3(0f, 10f, -10f);
        camera.transform.LookAt(Vector3.zero);
        var hero = Body("Hero", "Input_Targetable", new Vector3(3f, 0.5f, 2f));
        var floor = new GameObject("Floor", typeof(BoxCollider));
        floor.layer = LayerMask.NameToLayer("Collision_Level");
        floor.transform.localScale = new Vector3(50f, 1f, 50f);
        // With a y scale of 1 and its centre at -0.5, the floor box's top face lies at y = 0,
        // which is where the Collision_Level hit is expected.
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        var ray = camera.ScreenPointToRay(camera.WorldToScreenPoint(hero.transform.position));
        RaycastHit hit;
        Assert.True(Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMask.GetMask("Input_Targetable")));
        Assert.Same(hero.transform, hit.transform);
        // Without a mask, RaycastAll returns both hits ordered nearest first: the hero in front,
        // then the floor.
        Assert.Equal(new[] { hero.transform, floor.transform }, Array.ConvertAll(Physics.RaycastAll(ray, float.PositiveInfinity), h => h.transform));
        Assert.True(Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMask.GetMask("Collision_Level")));
        Assert.Equal(0f, hit.point.y, 3);
        // The hero is about 15.6 units from the camera (offsets 3, -9.5 and 12), so a ray limited
        // to 5 units reaches nothing.
        Assert.False(Physics.Raycast(ray, 5f));
    }

    [Fact]
    public void OverlapSphereFindsTheCollidersItReachesOnTheMaskedLayers()
    {
        var near = Body("Near", "Collision_Zombien", new Vector3(3f, 0f, 0f));
        Body("Hero", "Collision_Hero", new Vector3(1f, 0f, 0f));
        Body("Far", "Collision_Zombien", new Vector3(4f, 0f, 0f));

        // Near's surface is 2.5 from the centre, inside the 2.6 radius, and Far's is 3.5, outside
        // it. Hero is within reach, but its layer is not in the mask.
        var found = Physics.OverlapSphere(Vector3.zero, 2.6f, LayerMask.GetMask("Collision_Zombien"));

        Assert.Equal(new Collider[] { near.GetComponent<Collider>() }, found);
    }

    [Fact]
    public void AMoverPassingThroughATriggerGetsItsEnterAndExit()
    {
        var zone = new GameObject("Zone", typeof(BoxCollider), typeof(AttributeManipulatingTrigger));
        zone.GetComponent<BoxCollider>().isTrigger = true;
        zone.GetComponent<AttributeManipulatingTrigger>().applies = (AttributeMask)1;
        // The wall overlaps the zone too, but neither moves: no message between them.
        var wall = new GameObject("Wall", typeof(BoxCollider), typeof(AttributedComponent));
        wall.transform.position = new Vector3(0f, 0f, 0.5f);
        var zombie = new GameObject("Zombie", typeof(CharacterController), typeof(AttributedComponent));
        zombie.transform.position = new Vector3(-3f, 0f, 0f);
        var attributes = zombie.GetComponent<AttributedComponent>();

        // The first frames let the colliders settle before anything moves, so the first move is
        // seen as an entry.
        EngineLoop.Frames(3);
        // Moving 3 along x takes the zombie from x = -3 to the zone's centre at the origin, inside
        // the unit box, so it gets the enter message and the zone's mask.
        zombie.GetComponent<CharacterController>().Move(new Vector3(3f, 0f, 0f));
        EngineLoop.Frames(3);
        Assert.Equal((AttributeMask)1, attributes.attributes);
        // The second move leaves it at x = 3, outside the box, and the exit clears the attributes
        // again.
        zombie.GetComponent<CharacterController>().Move(new Vector3(3f, 0f, 0f));
        EngineLoop.Frames(3);

        Assert.Equal(AttributeMask.None, attributes.attributes);
        Assert.Equal(AttributeMask.None, wall.GetComponent<AttributedComponent>().attributes);
    }

    [Fact]
    public void AZombiesAttackAnimationSendsItsHitEventOnce()
    {
        // The Grunt prefab's setup depends on the static data, so the test waits up to 5 seconds
        // for it to load before instantiating.
        StaticData.Init(true);
        Assert.True(EngineLoop.RunUntil(() => StaticData.HasData, 5f));
        var grunt = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Zombiens/Grunt"));
        int hits = 0;
        grunt.GetComponentInChildren<AnimationEventForwarder>().DoAttackDamage += () => hits++;
        var animator = grunt.GetComponentInChildren<Animator>();
        EngineLoop.Frames(5);

        // After one frame the Animator must be in the Attack state. Sixty more frames let the clip
        // play through, fire its event and return to Idle, and the counter shows the event arrived
        // once, not on every frame.
        grunt.GetComponent<EntityAnimator>().Attack();
        EngineLoop.Frame();
        Assert.Equal(Animator.StringToHash("Base Layer.Attack"), animator.GetCurrentAnimatorStateInfo(0).nameHash);
        EngineLoop.Frames(60);

        Assert.Equal(1, hits);
        Assert.Equal(Animator.StringToHash("Base Layer.Idle"), animator.GetCurrentAnimatorStateInfo(0).nameHash);
    }

    [Fact]
    public void AGlowTurnedOffForALowFrameRateStaysOffOnTheNextRun()
    {
        Quality.Level = Quality.GameQuality.AUTO;
        SceneBuilders.Register();
        Application.LoadLevel(TestScene.Name);
        EngineLoop.Frames(2);
        var camera = Camera.main.gameObject;
        Assert.NotNull(camera.GetComponent<SelectiveGlow>());

        // Once Fake is set on DisableEffects, the glow must be removed from the camera within 10
        // simulated seconds.
        camera.GetComponent<DisableEffects>().Fake = true;
        Assert.True(EngineLoop.RunUntil(() => camera.GetComponent<SelectiveGlow>() == null, 10f));

        // Reset clears the engine's static state but not the PlayerPrefs folder that EngineTest
        // set in the environment. The second load of the scene therefore reads what the first run
        // stored, and starts without the glow.
        EngineLoop.Quit();
        EngineLoop.Reset();
        SceneBuilders.Register();
        Application.LoadLevel(TestScene.Name);
        EngineLoop.Frames(2);
        Assert.Null(Camera.main.GetComponent<SelectiveGlow>());
    }

    [Fact]
    public void DialogManagerPrefabLoadsAsATemplateAndInstantiatesWithItsValuesAndReferences()
    {
        // No DialogManager in the scene: Instance loads the prefab from Resources and instantiates it.
        var manager = DialogManager.Instance;
        var messagePrefab = Resources.Load<GameObject>("Prefabs/Dialogs/MessageDialog");

        // The "(Clone)" suffix shows that Instance made a copy of the prefab rather than returning
        // the prefab itself.
        Assert.Equal("Dialog Manager(Clone)", manager.name);
        Assert.Same(manager.transform.Find("ClickCatcher").GetComponent<UIButton>(), manager.ClickCatcher);
        Assert.Equal(0.5f, manager.ClickBlockerAlpha);
        Assert.True(manager.ViewCamera.orthographic);
        Assert.Equal(LayerMask.GetMask("Dialogs"), manager.ViewCamera.cullingMask);
        // The registry hands back the very asset that Resources loads, and that asset's ButtonText
        // still points into its own hierarchy.
        Assert.Same(messagePrefab, manager.GetComponent<ViewPrefabRegistry>().GetDialogPrefab("MESSAGE_DIALOG"));
        Assert.Same(messagePrefab.transform.Find("Ok/Label").GetComponent<SpriteText>(), messagePrefab.GetComponent<MessageDialog>().ButtonText);
        // Loading a prefab from Resources creates no scene object, so no MessageDialog exists
        // until one is instantiated.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<MessageDialog>());
    }
}
