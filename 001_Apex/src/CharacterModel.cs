using System.Collections.Generic;
using ClientSDK.Renrevel;

/// <summary>
/// The data of one kind of character, loaded from its data file; Stats reads its values from it.
/// </summary>
public class CharacterModel : DataObject, IdReferenceable
{
	public string Id { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public float StartingHealth { get; set; }
	public float AwarenessRadius { get; set; }
	public float TargetRepathFrequency { get; set; }
	public CombatStyle CombatStyle { get; set; }
	public bool FriendlyFire { get; set; }
	/// <summary>
	/// The ResourceDrops group that the character's loot comes from.
	/// </summary>
	public string LootDropTable { get; set; }
	public int MinLootDrops { get; set; }
	public int MaxLootDrops { get; set; }
	/// <summary>
	/// Multipliers on the damage that the character deals or takes, by the item's spec id.
	/// </summary>
	public Dictionary<string, float> DamageGivenModifiers { get; set; }
	public Dictionary<string, float> DamageTakenModifiers { get; set; }

	/// <summary>
	/// The multiplier on damage dealt with the item of this spec; 1 unless the data lists it.
	/// </summary>
	public float GetModifierForDamageGiven(string specId)
	{
		return GetModifier(DamageGivenModifiers, specId);
	}

	/// <summary>
	/// The multiplier on damage taken from the item of this spec; 1 unless the data lists it.
	/// </summary>
	public float GetModifierForDamageTaken(string specId)
	{
		return GetModifier(DamageTakenModifiers, specId);
	}

	private static float GetModifier(Dictionary<string, float> modifiers, string specId)
	{
		float modifier;
		if (modifiers != null && specId != null && modifiers.TryGetValue(specId, out modifier))
		{
			return modifier;
		}
		return 1f;
	}
}
