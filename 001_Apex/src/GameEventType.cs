/// <summary>
/// Game event kinds for key input, with NONE as the zero default.
/// </summary>
public enum GameEventType
{
	NONE,
	KEYBOARD_PRESSED,
	KEYBOARD_DONE_PRESSED,
	BACKSPACE_PRESSED,
}
