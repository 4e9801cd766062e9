/*
 * Tracks an item's crafting progress as a fraction that grows toward 1, broadcasting
 * CraftingInitiated on the first Craft call and CraftingComplete once the fraction reaches 1, at
 * which point any MeshTinter is reset and removed.
 */
using UnityEngine;

public class Craftable : PlaceableItem {

    /// <summary>
    /// Path grid costs that placed items give the cells they cover; a defense gives 20.
    /// </summary>
    public enum Tag {
        TRAP = 1
    }

    public CraftingSpec CraftingSpec { get { return Spec as CraftingSpec; }}
    public float CraftPercent { get; private set; }
    
    protected bool _crafted;

    protected override void Awake() {
        base.Awake();

        CraftPercent = 0.0f;
    }

    public override void OnOwnerSet(Entity owner) {
        _crafted = true;

        base.OnOwnerSet(owner);
    }

    protected override int GetTag() {
        return 0;
    }

    public void Craft(float timeUnits) {
        if (CraftPercent == 0f) {
          Messenger.Broadcast<Item>("CraftingInitiated", this);
        }

        // With CraftTimeUnits of 4, four Craft(1) calls give 0.25, 0.5, 0.75 and 1.0, and the
        // fourth call fires completion.
        CraftPercent += (timeUnits / ((CraftingSpec) Spec).CraftTimeUnits);
        if (CraftPercent >= 1.0f) {
          MeshTinter tinter = GetComponent<MeshTinter>();
          if (tinter != null) {
            tinter.ResetTint();
            Destroy(tinter);
          }

          Messenger.Broadcast<Item>("CraftingComplete", this);
        }
    }
}
