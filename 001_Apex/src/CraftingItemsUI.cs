/*
 * Lays crafting specs out as items on a wheel around Container and turns the wheel inside computed
 * limits. Assigning Items destroys the old children and rebuilds the layout. The first build plays
 * an eased swing-in coroutine, and later builds snap to rest. Rotate clamps each requested turn,
 * and RotateTo counter-rotates every item so its content keeps its orientation. Craft events from
 * the items are forwarded through this class's own Craft event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class CraftingItemsUI : BaseScript {
    /// <summary>
    /// Added to every angle sent to Container, so a logical rotation of 0 shows the container at 45
    /// degrees.
    /// </summary>
    private const float ORIGIN = 45.0f;

    public event System.Action<CraftingSpec> Craft;

    public GameObject ItemUIPrefab;
    public Transform Container;
    public PackedSprite Background;
    public float Degrees = 10.0f;

    private bool _seen;
    private bool _showingIntro;

    private List<CraftingSpec> _items;
    private List<ItemUI> _children;

    private float _maxRot;
    private float _minRot;
    private float _currentRot;
    private float _degreesRotated;

    /// <summary>
    /// The getter hands out a shallow copy, so callers cannot change the list held here; the setter
    /// rebuilds the whole wheel.
    /// </summary>
    public List<CraftingSpec> Items { get { return _items.GetRange(0, _items.Count); } set { PopulateWheel(value); } }

    void Awake()
    {
        _children = new List<ItemUI>();
        _items = new List<CraftingSpec>();

        _minRot = _maxRot = _currentRot = 0f;
    }

    private void PopulateWheel(List<CraftingSpec> items)
    {
        while (_children.Count > 0)
        {
            _children[0].transform.localRotation = Quaternion.Euler(Vector3.zero);
            
            ObjMgr.Instance.Destroy(_children[0].gameObject);
            _children.RemoveAt(0);
        }
        _items = new List<CraftingSpec>();
        Container.localRotation = Quaternion.Euler(Vector3.zero);
        
        float minRot = 0f;
        float maxRot = 0f;
        for (int i = 0; i < items.Count; i++)
        {
            // Create the item
            ItemUI itemUI = ObjMgr.Instance.Instantiate<ItemUI>(ItemUIPrefab, Container, new Vector3());
            itemUI.transform.localScale = Vector3.one * 2f;
            itemUI.Load(items[i]);

            // Calculate the rotation for the item
            float rot = Mathf.Ceil(i / 2f) * Degrees;
            rot *= (i % 2 == 0) ? 1f : -1f;

            if (rot < minRot)
            {
                minRot = rot;
            }
            if (rot > maxRot)
            {
                maxRot = rot;
            }

            // Calculate the position and set it
            float r = Background.width * 0.75f;
            float x = Mathf.Cos(rot * Mathf.Deg2Rad) * r;
            float y = Mathf.Sin(rot * Mathf.Deg2Rad) * r;
            itemUI.transform.localPosition = new Vector3(x, y, 0);

            // Attach listeners
            itemUI.Craft += OnCraft;

            _children.Add(itemUI);
            _items.Add(itemUI.Spec);
        }

        // do some magic to allow for better rotation stoppage
        maxRot -= (360f / 16f);
        minRot += (360f / 16f);

        _minRot = Mathf.Min(-maxRot, 0f);
        _maxRot = Mathf.Max(-minRot, 0f);
        _currentRot = 0;

        if (_seen)
        {
            RotateTo(0);
        }
        else
        {
            StartCoroutine(IntroItems());
        }

        _seen = true;
    }

    private IEnumerator IntroItems()
    {
        _showingIntro = true;
        // Starts 90 degrees past _minRot and eases to 0 over half a second, calling RotateTo each
        // frame. _showingIntro blocks Rotate meanwhile, and the final RotateTo(0) lands exactly at
        // rest whatever the last frame's elapsed time.
        float angle = _minRot - 90.0f;
        float time = 0.5f;
        TweenVar tween = new TweenVar(angle, 0f, time, EaseType.EaseOutSine);
        float elapsed = 0.0f;
        while (elapsed < time)
        {
            RotateTo(tween.Update(elapsed));
            yield return null;
            elapsed += Time.deltaTime;
        }
        RotateTo(0);
        _showingIntro = false;
    }

    private void OnCraft(CraftingSpec spec)
    {
        if (Craft != null)
        {
            Craft(spec);
        }
    }

    public void Refresh()
    {
        foreach (ItemUI item in _children)
        {
            item.UpdateState();
        }
    }

    public void Rotate(float degrees)
    {
        if (_showingIntro) { return; }

        // fix the degrees to rotate based on where we are rotated and if we are able to keep rotating enough
        float rot = degrees + _currentRot;
        rot = Mathf.Clamp(rot, _minRot, _maxRot);
        degrees = (rot - _currentRot);

        _currentRot = rot;

        // Rotate it
        float r = Container.localRotation.eulerAngles.z;
        // ORIGIN is subtracted here because RotateTo adds it back.
        RotateTo(r - ORIGIN + degrees);

        // The counter keeps its sign, so turning back and forth cancels out. A tick sound plays
        // each time Degrees worth of net turning builds up.
        _degreesRotated += degrees;
        if (Mathf.Abs(_degreesRotated) >= Degrees)
        {
            SoundManager.PlaySFX("Crafting_Menu_Wheel_Rotation");
            _degreesRotated = 0;
        }
    }

    private void RotateTo(float degrees)
    {
        degrees += ORIGIN;
        Container.localRotation = Quaternion.Euler(new Vector3(0, 0, degrees));
        foreach (ItemUI item in _children)
        {
            // Children get the opposite angle, so their world orientation does not change as the
            // container turns.
            item.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -degrees));
        }
    }
}
