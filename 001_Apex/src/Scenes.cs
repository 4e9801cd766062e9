/// <summary>
/// Scene entries by name, with None as the zero default value.
/// </summary>
public enum Scenes
{
	None,
	Launch,
	MainMenu,
	studio,
}
