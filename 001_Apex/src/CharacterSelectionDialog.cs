using System.Collections.Generic;
using System.Linq;
using ClientSDK.Renrevel;

/// <summary>
/// Chooses the hero the player plays: the player heroes that are free or bought, one at a time,
/// starting at the one whose id it is given. Choose closes it with the shown hero's id; any other
/// close hands back the id it was given.
/// </summary>
public class CharacterSelectionDialog : BaseView<string, string>
{
    public SpriteText Name;
    public SpriteText Description;

    private List<Hero> _heroes;
    private int _index;

    public override void Configure(string data)
    {
        base.Configure(data);
        _result = data;

        // The same heroes that GameController lets into a game.
        _heroes = DataCache.Find<Hero>().ToList().Where(x => x.Type == Constants.Heroes.PLAYER &&
            (string.IsNullOrEmpty(x.ProductId) || Account.Instance.PrivateData.PurchaseLog.HasPurchasedProduct(x.ProductId))).ToList();
        _index = System.Math.Max(0, _heroes.FindIndex(x => x.Id == data));
    }

    public override void OnDisplay()
    {
        ShowHero();
    }

    /// <summary>
    /// Wired to the Next button.
    /// </summary>
    public void Next()
    {
        _index = (_index + 1) % _heroes.Count;
        ShowHero();
    }

    /// <summary>
    /// Wired to the Choose button.
    /// </summary>
    public void Choose()
    {
        _result = _heroes[_index].Id;
        Close();
    }

    private void ShowHero()
    {
        Hero hero = _heroes[_index];
        Name.Text = hero.Name;
        Description.Text = hero.Description + "\n" + string.Join(", ", hero.Traits);
    }
}
