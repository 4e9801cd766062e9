using System.Linq;

/// <summary>
/// Offers to open the door into its locked rooms at the door's price. Unlock closes it with true
/// (the selected hero then unlocks it); its other button, or a tap outside, closes it with false.
/// </summary>
public class RoomUnlockDialog : BaseView<Door, bool>
{
    public SpriteText Name;
    public SpriteText Description;
    public SpriteText Cost;

    public override void OnDisplay()
    {
        Room[] rooms = _data.Rooms.Where(x => x.Type == Constants.RoomType.Locked).ToArray();
        Name.Text = string.Join(" & ", rooms.Select(x => x.Name).ToArray());
        Description.Text = string.Join("\n", rooms.Select(x => x.Description).ToArray());
        Cost.Text = "$" + _data.GetCost();
    }

    /// <summary>
    /// Wired to the Unlock button.
    /// </summary>
    public void Unlock()
    {
        _result = true;
        Close();
    }
}
