/*
 * Shows one hero's details: a header chosen by hero type, the name, description, trait labels and
 * a 3D model. Configure must run first, because it finds the hero whose Id equals the passed
 * string and stores it for OnDisplay. It also sets the result to that Id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ClientSDK.Renrevel;
using Extensions;

public class CharacterDetailsDialog : BaseView<string, string>
{
    public SpriteText Header;
    public SpriteText Name;
    public SpriteText AboutLabel;
    public SpriteText Description;
    public SpriteText[] Traits;
    public Transform ModelContainer;
    private Hero _selected;

    public override void Configure(string data)
    {
        base.Configure(data);

        List<Hero> all = DataCache.Find<Hero>().ToList();
        // Find returns null when no cached hero has this Id, so the string must name an existing
        // hero.
        _selected = all.Find(x => x.Id == _data);
        _result = _selected.Id;
    }

    public override void OnDisplay()
    {
        DisplayCharacter(_selected);
    }

    void DisplayCharacter(Hero model)
    {
        if(model.Type == Constants.Heroes.PLAYER)
            Header.Text = "Character Details";
        else
            Header.Text = "RT Spotlight";

        Name.Text = model.Name;

        AboutLabel.Text = "About " + model.Name;
        Description.Text = model.Description;

        // Fills labels up to the smaller of the two counts, so traits beyond the available labels
        // are not shown.
        for (int n = 0; n < model.Traits.Length && n < Traits.Length; n++)
        {
            Traits[n].gameObject.SetActive(true);
            Traits[n].Text = model.Traits[n];
        }
        // Hides leftover labels; with 2 traits and 4 labels, labels 0 and 1 show and 2 and 3 hide.
        for (int n = model.Traits.Length; n < Traits.Length; n++)
            Traits[n].gameObject.SetActive(false);

        // Removes any previous model so a redisplay does not stack models in the container.
        foreach (Transform trans in ModelContainer)
        {
            Destroy(trans.gameObject);
        }


        GameObject model3d = Resources.Load<GameObject>("Prefabs/Character Models/" + model.Prefab);
        GameObject copy = model3d.Instantiate(true);
        copy.transform.parent = ModelContainer;
        copy.transform.localPosition = Vector3.zero;
        copy.transform.localScale = Vector3.one * 100;
        copy.transform.Rotate(Vector2.up, 90);
        // Sets the layer on every child, not just the root.
        copy.SetLayerRecursively(LayerMask.NameToLayer("Dialogs"));

        var renderers = copy.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var r in renderers)
        {
            // Accessing material gives each renderer its own material instance, so the shader
            // change does not affect other objects sharing the material.
            r.material.shader = Shader.Find("Unlit/Texture");
        }

        _selected = model;
    }

    public override void WillDestroy()
    {
        SoundManager.PlaySFX("General_Menu_Button_Negative");
    }
}
