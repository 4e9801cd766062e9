// The part of the `screen` print that shows the game world of a session, which has no texts of its own:
// the game camera, whether time is stopped and the screen dimmed for a tutorial step, how far the open
// crafting wheel is turned, the heroes (the selected one marked), the zombiens (the one a hero was sent
// after marked), the crafted items in the level, the pickups on the floor and the resources the player
// holds.
using System;
using System.Linq;
using UnityEngine;

public static class WorldScreen
{
    public static void Print()
    {
        var input = UnityEngine.Object.FindObjectOfType<InputHandler>();
        if (input == null)
        {
            return;
        }
        var rig = input.GameCamera;
        Console.WriteLine("camera: at " + Flat(rig.CameraTarget.position) + ", turned " + Mathf.RoundToInt(rig.CameraTarget.eulerAngles.y)
            + ", " + Mathf.RoundToInt(Vector3.Distance(rig.GameCamera.transform.position, rig.CameraTarget.position)) + " away"
            + (Time.timeScale == 0f ? "; time stopped" : "")
            + (UnityEngine.Object.FindObjectsOfType<TutorialGameCamera>().Any(c => c.Background.gameObject.activeSelf)
                || UnityEngine.Object.FindObjectsOfType<TutorialHudCamera>().Any(c => c.Background.gameObject.activeSelf) ? "; dimmed" : ""));
        var wheel = UnityEngine.Object.FindObjectOfType<CraftingItemsUI>();
        if (wheel != null && wheel.transform.lossyScale.x != 0f)
        {
            // The wheel stands at 45 degrees (its origin) when not turned.
            Console.WriteLine("crafting wheel: turned " + Mathf.RoundToInt((wheel.Container.localEulerAngles.z - 45f + 540f) % 360f - 180f));
        }
        Console.WriteLine("heroes: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<HeroBase>().Select(h =>
            h.HeroType + (h == input.SelectedHero || input.AllSelected ? " (selected)" : "") + " " + Flat(h.transform.position) + " " + Health(h.Stats.Health, h.Stats.StartingHealth))));
        Console.WriteLine("zombiens: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<ZombienBase>().Select(z =>
            z.ZombienType + (z.SelectionRing.RingType == SelectionRing.Type.ENEMY_SELECTED ? " (targeted)" : "") + " " + Flat(z.transform.position) + " " + Health(z.Stats.Health, z.Stats.StartingHealth))));
        Console.WriteLine("crafted: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Craftable>().Where(c => c.Placed).Select(c =>
            c.CraftingSpec.Name + " " + Flat(c.transform.position) + (c is Defense ? " " + Health(c.Health, c.Spec.Health)
                + " models " + ((Defense)c).Models.Count(m => m && m.activeSelf) : ""))));
        Console.WriteLine("pickups: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Resource>().Select(r => r.Type + " " + Flat(r.transform.position))));
        if (Player.LocalPlayer != null)
        {
            Console.WriteLine("resources: " + string.Join(", ", Player.LocalPlayer.Inventory.Stash.Where(r => r.Value > 0).Select(r => r.Value + " " + r.Key)));
        }
    }

    private static string Flat(Vector3 position)
    {
        return "(" + Mathf.RoundToInt(position.x) + ", " + Mathf.RoundToInt(position.z) + ")";
    }

    private static string Health(float health, float starting)
    {
        return Mathf.CeilToInt(health) + "/" + Mathf.CeilToInt(starting);
    }
}
