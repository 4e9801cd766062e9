using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The engine's world: camera projection and raycasts (the tap path), overlaps, trigger messages, Animator events, prefabs.</summary>
public class EngineWorldTests : EngineTest
{
    private class Receiver : MonoBehaviour
    {
        public List<string> Calls = new List<string>();

        private void OnTriggerEnter(Collider other) { Calls.Add("Enter " + other.name); }
        private void OnTriggerStay(Collider other) { if (!Calls.Contains("Stay " + other.name)) Calls.Add("Stay " + other.name); }
        private void OnTriggerExit(Collider other) { Calls.Add("Exit " + other.name); }
        private void DoAttackDamage() { Calls.Add("DoAttackDamage at " + GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime.ToString("0.0")); }
    }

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
        Assert.Equal(578.5f, screen.x, 0.5f);
        Assert.Equal(450.5f, screen.y, 0.5f);

        camera.transform.position = new Vector3(0f, 10f, -10f);
        camera.transform.LookAt(Vector3.zero);
        var hero = Body("Hero", "Input_Targetable", new Vector3(3f, 0.5f, 2f));
        var floor = new GameObject("Floor", typeof(BoxCollider));
        floor.layer = LayerMask.NameToLayer("Collision_Level");
        floor.transform.localScale = new Vector3(50f, 1f, 50f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        var ray = camera.ScreenPointToRay(camera.WorldToScreenPoint(hero.transform.position));
        RaycastHit hit;
        Assert.True(Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMask.GetMask("Input_Targetable")));
        Assert.Same(hero.transform, hit.transform);
        Assert.Equal(new[] { hero.transform, floor.transform }, Array.ConvertAll(Physics.RaycastAll(ray, float.PositiveInfinity), h => h.transform));
        Assert.True(Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMask.GetMask("Collision_Level")));
        Assert.Equal(0f, hit.point.y, 3);
        Assert.False(Physics.Raycast(ray, 5f));
    }

    [Fact]
    public void OverlapSphereFindsTheCollidersItReachesOnTheMaskedLayers()
    {
        var near = Body("Near", "Collision_Zombien", new Vector3(3f, 0f, 0f));
        Body("Hero", "Collision_Hero", new Vector3(1f, 0f, 0f));
        Body("Far", "Collision_Zombien", new Vector3(4f, 0f, 0f));

        var found = Physics.OverlapSphere(Vector3.zero, 2.6f, LayerMask.GetMask("Collision_Zombien"));

        Assert.Equal(new Collider[] { near.GetComponent<Collider>() }, found);
    }

    [Fact]
    public void AMoverOverlappingATriggerSendsEnterStayAndExit()
    {
        var trap = new GameObject("Trap", typeof(BoxCollider), typeof(Receiver));
        trap.GetComponent<BoxCollider>().isTrigger = true;
        var wall = new GameObject("Wall", typeof(BoxCollider));
        wall.transform.position = new Vector3(0f, 0f, 0.5f);
        var zombie = new GameObject("Zombie", typeof(CharacterController), typeof(Receiver));
        zombie.transform.position = new Vector3(-3f, 0f, 0f);

        EngineLoop.Frames(3);
        zombie.GetComponent<CharacterController>().Move(new Vector3(3f, 0f, 0f));
        EngineLoop.Frames(3);
        zombie.GetComponent<CharacterController>().Move(new Vector3(3f, 0f, 0f));
        EngineLoop.Frames(3);

        // The wall overlaps the trap too, but neither moves: no message between them.
        Assert.Equal(new[] { "Enter Zombie", "Stay Zombie", "Exit Zombie" }, trap.GetComponent<Receiver>().Calls);
        Assert.Equal(new[] { "Enter Trap", "Stay Trap", "Exit Trap" }, zombie.GetComponent<Receiver>().Calls);
    }

    [Fact]
    public void AnimatorPlaysTheTriggeredStateAndSendsItsEvent()
    {
        var trap = new GameObject("Trap", typeof(Animator), typeof(Receiver));
        var animator = trap.GetComponent<Animator>();
        animator.states = new[]
        {
            new Animator.State { name = "Idle", loop = true },
            new Animator.State { name = "Trigger", length = 0.5f, events = new[] { new Animator.Event { normalizedTime = 0.5f, functionName = "DoAttackDamage" } } },
        };
        animator.transitions = new[]
        {
            new Animator.Transition { from = "Idle", to = "Trigger", parameter = "triggerTrap" },
            new Animator.Transition { from = "Trigger", to = "Idle", parameter = "triggerTrap", mode = AnimatorConditionMode.IfNot },
        };
        int trigger = Animator.StringToHash("Base Layer.Trigger");

        EngineLoop.Frames(10);
        animator.SetBool(Animator.StringToHash("triggerTrap"), true);
        EngineLoop.Frame();
        Assert.Equal(trigger, animator.GetCurrentAnimatorStateInfo(0).nameHash);
        Assert.True(EngineLoop.RunUntil(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f, 1f));
        animator.SetBool(Animator.StringToHash("triggerTrap"), false);
        EngineLoop.Frame();

        Assert.NotEqual(trigger, animator.GetCurrentAnimatorStateInfo(0).nameHash);
        Assert.Equal(new[] { "DoAttackDamage at 0.5" }, trap.GetComponent<Receiver>().Calls);
    }

    [Fact]
    public void DialogManagerPrefabLoadsAsATemplateAndInstantiatesWithItsValuesAndReferences()
    {
        // No DialogManager in the scene: Instance loads the prefab from Resources and instantiates it.
        var manager = DialogManager.Instance;
        var messagePrefab = Resources.Load<GameObject>("Prefabs/Dialogs/MessageDialog");

        Assert.Equal("Dialog Manager(Clone)", manager.name);
        Assert.Same(manager.transform.Find("ClickCatcher").GetComponent<UIButton>(), manager.ClickCatcher);
        Assert.Equal(0.5f, manager.ClickBlockerAlpha);
        Assert.True(manager.ViewCamera.orthographic);
        Assert.Equal(LayerMask.GetMask("Dialogs"), manager.ViewCamera.cullingMask);
        Assert.Same(messagePrefab, manager.GetComponent<ViewPrefabRegistry>().GetDialogPrefab("MESSAGE_DIALOG"));
        Assert.Same(messagePrefab.transform.Find("Ok/Label").GetComponent<SpriteText>(), messagePrefab.GetComponent<MessageDialog>().ButtonText);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<MessageDialog>());
    }
}
