/// <summary>
/// An item the player crafts from resources, from Data/defenses (traps are the TrapSpec kind).
/// </summary>
public class CraftingSpec : ItemSpec
{
	public float CraftTimeUnits { get; set; }
	public ResourceCost[] Cost { get; set; }
	public int Score { get; set; }
}
