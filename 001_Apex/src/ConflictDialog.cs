/// <summary>
/// Asked when a sign-in finds another account than the one on this device. Switch closes it with
/// true (the game then loads that account); its other button, or a tap outside, closes it with false.
/// </summary>
public class ConflictDialog : BaseView<bool, bool>
{
    /// <summary>
    /// Wired to the Switch button.
    /// </summary>
    public void Switch()
    {
        _result = true;
        Close();
    }
}
