/// <summary>
/// A kind of zombien, from Data/zombiens: when waves may spawn it, what it costs a wave's difficulty,
/// what killing it earns, and how it grows stronger each cycle.
/// </summary>
public class Zombien : CharacterModel
{
	/// <summary>
	/// The prefab name under Prefabs/Zombiens/.
	/// </summary>
	public string Prefab { get; set; }
	public int MinCycle { get; set; }
	public int MinWave { get; set; }
	/// <summary>
	/// What one of these adds to a wave's difficulty; above zero, or a wave never fills.
	/// </summary>
	public float DifficultyRating { get; set; }
	public int Xp { get; set; }
	public int Score { get; set; }
	public int Cash { get; set; }
	public float CycleHealthPercentIncrease { get; set; }
	public float CycleDamagePercentIncrease { get; set; }
}
