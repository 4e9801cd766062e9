/// <summary>
/// A craftable trap, from Data/traps.
/// </summary>
public class TrapSpec : CraftingSpec
{
	public float Damage { get; set; }
	/// <summary>
	/// With Aoe, the damage reaches everything within AoeRadius, less with distance.
	/// </summary>
	public bool Aoe { get; set; }
	public float AoeRadius { get; set; }
	public float ScoreMultiplier { get; set; }
	public bool ManuallyTrigger { get; set; }
}
