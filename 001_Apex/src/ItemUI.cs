using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// One recipe on the crafting wheel: shows its name and cost, is greyed out while the local player
/// can't afford it, and raises Craft with its spec when its button is tapped.
/// </summary>
public class ItemUI : BaseScript
{
    public event Action<CraftingSpec> Craft;

    public UIButton Button;
    public SpriteText Label;
    public SpriteText CostLabel;
    public Color AffordableColor = Color.white;
    public Color UnaffordableColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    public CraftingSpec Spec { get; private set; }

    public void Load(CraftingSpec spec)
    {
        Spec = spec;
        // Named after its recipe, so the wheel's items can be told apart.
        name = spec.Id;
        Label.Text = spec.Name;
        CostLabel.Text = string.Join(", ", spec.Cost.Select(c => c.Quantity + " " + c.Type).ToArray());
        UpdateState();
    }

    /// <summary>
    /// Greys the item out while its cost is more than the stash holds (unless resources are free).
    /// Tapping it still raises Craft: the crafting menu makes the final check.
    /// </summary>
    public void UpdateState()
    {
        bool affordable = Player.LocalPlayer.Inventory.HasResources(Spec.Cost) || AdminFlags.IsSet("freeResources");
        Color color = affordable ? AffordableColor : UnaffordableColor;
        Button.SetColor(color);
        Label.SetColor(color);
        CostLabel.SetColor(color);
    }

    // Wired to the button's tap in the prefab.
    void OnTap()
    {
        if (Craft != null)
        {
            Craft(Spec);
        }
    }
}
