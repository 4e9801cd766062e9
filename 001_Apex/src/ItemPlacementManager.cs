using UnityEngine;

/// <summary>
/// Puts a newly crafted item into the level. While an item waits to be placed the world takes no
/// other touch input; the next tap on the floor puts the item there and broadcasts "ItemPlaced",
/// and Cancel throws the item away and broadcasts "ItemPlacementCancelled". It sits on the object
/// that gets the gesture messages.
/// </summary>
public class ItemPlacementManager : MonoSingleton<ItemPlacementManager>
{
    PlaceableItem _item;

    public void InitiatePlacement(PlaceableItem item)
    {
        _item = item;
        InputHandler.Instance.Active = false;
    }

    public void Cancel()
    {
        if (!_item)
        {
            return;
        }
        PlaceableItem item = EndPlacement();
        Destroy(item.gameObject);
        Messenger.Broadcast<Item>("ItemPlacementCancelled", item);
    }

    void OnTap(TapGesture gesture)
    {
        if (!_item)
        {
            return;
        }

        Ray ray = InputHandler.Instance.GameCamera.GameCamera.ScreenPointToRay(gesture.Position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMask.GetMask(Constants.Layers.Level)))
        {
            PlaceableItem item = EndPlacement();
            item.transform.position = hit.point;
            Messenger.Broadcast<Item>("ItemPlaced", item);
        }
    }

    PlaceableItem EndPlacement()
    {
        PlaceableItem item = _item;
        _item = null;
        InputHandler.Instance.Active = true;
        return item;
    }
}
