/// <summary>
/// Hero stats: heroes fight zombiens and earn experience from the zombiens they help kill.
/// </summary>
public class HeroStats : Stats
{
    public override string EnemyLayerName
    {
        get { return Constants.Layers.Zombien; }
    }

    public Constants.Heroes HeroType { get; private set; }

    public int XP { get; private set; }

    public override void Init(CharacterModel model)
    {
        base.Init(model);

        HeroType = ((Hero) model).Type;
        XP = 0;
    }

    public void EarnXP(int amount)
    {
        XP += amount;
    }
}
