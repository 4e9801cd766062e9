/*
 * Scales the category panel and its item wheel in and out with HOTween, offsetting the two tweens
 * by half the transition time: on Show the wheel starts later, and on Hide the panel starts later.
 * The _open flag turns repeated Show or Hide calls into no-ops.
 */
using UnityEngine;
using Holoville.HOTween;

public class CraftingCategoryUI : BaseScript {
    public CraftingItemsUI Items;
    public UIStateToggleBtn Defenses;
    public UIStateToggleBtn Traps;
    public GameObject DefenseSelected;
    public GameObject TrapsSelected;

    public SpriteText DefenseItemCount;
    public SpriteText TrapItemCount;

    public float TransitionTime = 0.1f;

    /// <summary>
    /// Set true in Awake, so Show returns at once until Hide has run at least once.
    /// </summary>
    private bool _open;

    private void Awake()
    {
        _open = true;
    }

    public void PopulateItems()
    {
        Items.Items = StaticData.GetSpecsOfType<CraftingSpec>();
    }

    public void Show()
    {
        if (_open) { return; }
        _open = true;

        // Killing running tweens first lets a Show interrupt a half-finished Hide, so the two
        // tweens do not both drive localScale.
        HOTween.Kill(transform);
        HOTween.Kill(Items.transform);

        transform.localScale = Vector3.zero;
        Items.transform.localScale = Vector3.zero;

        HOTween.To(transform, TransitionTime, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.Linear));
        HOTween.To(Items.transform, TransitionTime, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.Linear).Delay(TransitionTime * 0.5f));

        // An empty wheel is filled once the scale-in has had time to run (1.5 × TransitionTime,
        // 0.15 s at the default), because assigning Items rebuilds the wheel; otherwise the
        // existing entries only refresh their state.
        if (Items.Items.Count == 0)
        {
            base.Invoke("PopulateItems", TransitionTime * 1.5f);
        }
        else
        {
            Items.Refresh();
        }
    }

    public void Hide()
    {
        if (!_open) { return; }
        _open = false;

        HOTween.Kill(transform);
        HOTween.Kill(Items.transform);

        HOTween.To(transform, TransitionTime, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.Linear).Delay(TransitionTime * 0.5f));
        HOTween.To(Items.transform, TransitionTime, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.Linear));
    }
}
