// The studio scene's touch, crafting and tutorial parts, which StudioScene.Build adds: the item placement
// manager beside InputHandler (after it, so a tap that places an item is not also an order), the
// crafting menu in the bottom left corner of the HUD (its wheel's ring between the two drag markers),
// and the tutorial rig with the cameras it works with.
using UnityEngine;

public static class StudioInput
{
    public static void Build(GameCameraController gameCamera, Camera hudCamera, GameObject input, HUD hud)
    {
        input.AddComponent<ItemPlacementManager>();

        var menu = ((GameObject)Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Crafting Menu"))).GetComponent<CraftingMenu>();
        menu.transform.parent = hud.transform;
        menu.transform.position = hudCamera.ScreenToWorldPoint(new Vector3(0f, 0f, 1f));
        menu.DragMinimumMarker.position = hudCamera.ScreenToWorldPoint(new Vector3(120f, 0f, 1f));
        menu.DragMaximumMarker.position = hudCamera.ScreenToWorldPoint(new Vector3(360f, 0f, 1f));
        menu.FloaterPosition.position = hudCamera.ScreenToWorldPoint(new Vector3(40f, 400f, 1f));

        BuildTutorialRig(gameCamera, hudCamera);
    }

    /// <summary>The tutorial rig, with the game and HUD cameras its steps are shown through.</summary>
    public static void BuildTutorialRig(GameCameraController gameCamera, Camera hudCamera)
    {
        var rig = ((GameObject)Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Tutorial Rig"))).GetComponent<TutorialRig>();
        rig.PerspectiveCamera.GameCamera = gameCamera;
        rig.OrthoCamera.HudCamera = hudCamera;
    }
}
