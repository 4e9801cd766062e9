/// <summary>
/// A hero the party can hold, from Data/heroes. Heroes with a ProductId must be bought to play.
/// </summary>
public class Hero : CharacterModel
{
	public Constants.Heroes Type { get; set; }
	/// <summary>
	/// The prefab name under Prefabs/Heroes/ and Prefabs/Character Models/.
	/// </summary>
	public string Prefab { get; set; }
	public string ProductId { get; set; }
	public string[] Traits { get; set; }
}
