/// <summary>
/// Contract for objects that respond to a tap gesture and return a bool.
/// </summary>
public interface IInteractable
{
	bool OnTap( TapGesture gesture );
}
