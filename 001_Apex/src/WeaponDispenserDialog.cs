/// <summary>
/// Offers the dispenser's weapon at its price. Buy closes it with true (the selected hero then buys
/// it); its other button, or a tap outside, closes it with false.
/// </summary>
public class WeaponDispenserDialog : BaseView<WeaponSpec, bool>
{
    public SpriteText Name;
    public SpriteText Details;
    public SpriteText Cost;

    public override void OnDisplay()
    {
        Name.Text = _data.Name;
        Details.Text = "Damage " + _data.MinDamage + "-" + _data.MaxDamage + ", range " + _data.MaxRange;
        Cost.Text = "$" + _data.Cost;
    }

    /// <summary>
    /// Wired to the Buy button.
    /// </summary>
    public void Buy()
    {
        _result = true;
        Close();
    }
}
