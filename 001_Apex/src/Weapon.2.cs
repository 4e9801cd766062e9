/// <summary>
/// Both has no counterpart in WeaponAttachHand, which names only a single hand.
/// </summary>
public enum WeaponHandedness
{
	None,
	Right,
	Left,
	Both
}

public enum WeaponAttachHand
{
	None,
	Right,
	Left
}
