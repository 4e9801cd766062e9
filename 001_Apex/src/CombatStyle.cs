/// <summary>
/// Four combat styles; None is zero, so it is the default value.
/// </summary>
public enum CombatStyle
{
	None, Aggressive, Supportive, Balanced
}
