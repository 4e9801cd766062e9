/// <summary>
/// A weapon, from Data/weapons. Dispensers sell those with a Cost, picked by Weight up to their Tier.
/// </summary>
public class WeaponSpec : ItemSpec
{
	public float ReloadTime { get; set; }
	public float MinRange { get; set; }
	public float MaxRange { get; set; }
	public float MinDamage { get; set; }
	public float MaxDamage { get; set; }
	public float HealthLostPerFire { get; set; }
	public float ChanceToCrit { get; set; }
	public float CritMultiplier { get; set; }
	public int Cost { get; set; }
	public int Weight { get; set; }
	public int Tier { get; set; }
}
