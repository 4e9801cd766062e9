/// <summary>
/// Alert kinds for a party member; NONE is the zero default.
/// </summary>
public enum PartyMemberAlert
{
	NONE, DANGER, IDLE, ATTACKING, MOVEMENT, CRAFTING
}
