using System.Collections.Generic;
using ClientSDK.Renrevel;

/// <summary>
/// Shows the zombiens (or the heroes) one at a time, starting at the one whose id it is given (the
/// first when none is); Previous and Next move through them. The result is the id last shown.
/// </summary>
public class ZombienInfoDialog : BaseView<ZombienInfoDialog.CharacterInfoData, string>
{
    public enum DialogType
    {
        ZOMBIEN,
        HERO,
    }

    public class CharacterInfoData
    {
        public string Id;
        public DialogType Type;
    }

    public SpriteText Name;
    public SpriteText Description;
    public SpriteText Page;

    private List<CharacterModel> _models;
    private int _index;

    public override void Configure(CharacterInfoData data)
    {
        base.Configure(data);

        if (data.Type == DialogType.HERO)
            _models = new List<CharacterModel>(DataCache.Find<Hero>().ToArray());
        else
            _models = new List<CharacterModel>(DataCache.Find<Zombien>().ToArray());

        _index = System.Math.Max(0, _models.FindIndex(x => x.Id == data.Id));
    }

    public override void OnDisplay()
    {
        ShowModel();
    }

    /// <summary>
    /// Wired to the Next button.
    /// </summary>
    public void Next()
    {
        _index = (_index + 1) % _models.Count;
        ShowModel();
    }

    /// <summary>
    /// Wired to the Previous button.
    /// </summary>
    public void Previous()
    {
        _index = (_index + _models.Count - 1) % _models.Count;
        ShowModel();
    }

    private void ShowModel()
    {
        CharacterModel model = _models[_index];
        Name.Text = model.Name;
        Description.Text = model.Description;
        Page.Text = (_index + 1) + "/" + _models.Count;
        _result = model.Id;
    }
}
