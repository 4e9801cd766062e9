/*
 * Runs the crafting menu. It counts the recipes the local player can afford, shows that count on a
 * badge, and starts a craft when the item list raises Craft. Starting a craft hides the menu and
 * hands a new item to the placement manager. The _crafting flag stays set until messages report
 * the item placed or cancelled, and resources are charged only on placement. Resource messages
 * refresh the list and spawn sliding text floaters stacked in reusable slots. While open and idle
 * the menu closes itself after AutoCloseTime seconds, and drag gestures rotate the item ring.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using ClientSDK.Renrevel;
using Holoville.HOTween;

public class CraftingMenu : BaseScript
{
  /// <summary>
  /// Seconds each floater takes to slide. Its fade runs for 95% of this so the text is gone before
  /// the slide ends.
  /// </summary>
  public float FloatTime = 1f;
  public float FloatDistance = 300f;
  public float AutoCloseTime = 5f;
  public Transform TutorialAnchor;
  public GameObject CancelButton;
  public GameObject Backpack;
  public CraftingCategoryUI Categories;
  public CraftingItemsUI Items;
  public SpriteText ItemCount;
  public GameObject ResourceFloaterPrefab;
  public Transform FloaterPosition;
  public Transform DragMinimumMarker;
  public Transform DragMaximumMarker;
  public EZScreenPlacement Anchor;
  
  private bool _open;
  /// <summary>
  /// Each floater's index sets its vertical offset. A null entry is a free slot for the next
  /// floater.
  /// </summary>
  private List<GameObject> _floaters = new List<GameObject>();
  /// <summary>
  /// Squared screen x of the drag markers, so they can be compared with a squared distance without
  /// a square root.
  /// </summary>
  private float _radialMenuMinDistance;
  private float _radialMenuMaxDistance;
  private float _timeInactive;
  /// <summary>
  /// Affordable recipe count from the previous update. It is compared against the new count to
  /// detect newly affordable recipes and to show the tutorial when the count rises from zero.
  /// </summary>
  private int _itemCount;
  /// <summary>
  /// True from the start of a craft until placement finishes or is cancelled. While set it blocks
  /// new crafts, pauses auto-close and defers item count updates.
  /// </summary>
  private bool _crafting;
  private int _defensesCrafted;
  private int _trapsCrafted;

  void Awake()
  {
    // Starts as open so that ToggleVisibility in Start flips it to closed and hides the
    // categories.
    _open = true;
    _timeInactive = 0f;
    _defensesCrafted = 0;
    _trapsCrafted = 0;
    
    CancelButton.SetActive(false);
    Items.Craft += OnCraft;
  }

  void Start()
  {
    MeasureCraftingMenu();
    UpdateItemCount();

    ToggleVisibility();
  }

  private void MeasureCraftingMenu()
  {
    // Only the x coordinate of each marker is used as the radius. For example, a marker at screen
    // x 200 becomes 40000 after squaring.
    _radialMenuMinDistance = InputHandler.Instance.HudCamera.WorldToScreenPoint(DragMinimumMarker.position).x;
    _radialMenuMaxDistance = InputHandler.Instance.HudCamera.WorldToScreenPoint(DragMaximumMarker.position).x;

    _radialMenuMinDistance *= _radialMenuMinDistance;
    _radialMenuMaxDistance *= _radialMenuMaxDistance;
  }

  /// <summary>
  /// Screen coordinates change with the screen size, so the radii are measured again.
  /// </summary>
  void OnScreenSizeChanged()
  {
    Anchor.UpdateCamera();
    MeasureCraftingMenu();
  }
  
  private void CraftingTutorial()
  {
    var step = Tutorial.Instance.GetStep("crafting");
    var position = HUD.Instance.UICamera.WorldToScreenPoint(TutorialAnchor.position);
    
    StartCoroutine(TutorialRig.Instance.DisplayStepForHudItem(step, gameObject, position, TutorialBubble.Alignment.RIGHT, true));
  }
  
  void OnEnable()
  {
    Messenger.AddListener<Inventory, ResourceType, int>("ResourceAdded", OnResourcesAdded);
    // A removal skips OnResourcesAdded and so shows no floater.
    Messenger.AddListener<Inventory, ResourceType, int>("ResourceRemoved", OnResourcesUpdated);
    Messenger.AddListener<Item>("ItemPlacementCancelled", OnItemPlacementCancelled);
    Messenger.AddListener<Item>("ItemPlaced", OnItemPlaced);
    ScreenSizeMonitor.OnScreenSizeChanged += OnScreenSizeChanged;
  }

  void OnDisable()
  {
    Messenger.RemoveListener<Inventory, ResourceType, int>("ResourceAdded", OnResourcesAdded);
    Messenger.RemoveListener<Inventory, ResourceType, int>("ResourceRemoved", OnResourcesUpdated);
    Messenger.RemoveListener<Item>("ItemPlacementCancelled", OnItemPlacementCancelled);
    Messenger.RemoveListener<Item>("ItemPlaced", OnItemPlaced);
    ScreenSizeMonitor.OnScreenSizeChanged -= OnScreenSizeChanged;
  }

  void Update()
  {
    if (_open && !_crafting)
    {
      // At the default AutoCloseTime of 5, the menu closes after 5 idle seconds. ToggleVisibility,
      // OnDrag and the end of a craft reset this timer.
      _timeInactive += Time.deltaTime;
      if (_timeInactive >= AutoCloseTime)
      {
        ToggleVisibility();
      }
    }
  }
  
  private void OnCraftingFinished(Item item)
  {
    // Any item that is not a Trap counts as a defense.
    if (item is Trap)
    {
      _trapsCrafted++;
      AchievementTracker.Record("traps_crafted", _trapsCrafted);
    }
    else
    {
      _defensesCrafted++;
      AchievementTracker.Record("defenses_crafted", _defensesCrafted);
    }
    AchievementTracker.Record("total_crafted", _defensesCrafted + _trapsCrafted);
  }

  private void OnResourcesAdded(Inventory inventory, ResourceType type, int amount)
  {
    // Floaters appear only for positive gains of types other than the four excluded here.
    if (amount > 0 && type != ResourceType.Beer && type != ResourceType.Pizza && type != ResourceType.FirstAidKit && type != ResourceType.Whiskey)
    {
      StartCoroutine(DisplayFloater(type, amount));
    }
    OnResourcesUpdated(inventory, type, amount);
  }
  
  private void OnResourcesUpdated(Inventory inventory, ResourceType type, int amount)
  {
    if (_open)
    {
      Items.Refresh();
    }
    // During a craft the count is left alone, and StartCrafting recounts once the craft ends.
    if (!_crafting)
    {
      UpdateItemCount();
    }
  }
  
  private void UpdateItemCount()
  {
    List<CraftingSpec> defenses = DataCache.Find<CraftingSpec>().ToList();
    // Trap specs are cast to CraftingSpec so that both loops read Cost the same way.
    List<CraftingSpec> traps = DataCache.Find<TrapSpec>().ToList().Select(s => (CraftingSpec)s).ToList();
    
    int defenseCount = 0;
    int trapCount = 0;
    
    foreach (var def in defenses)
    {
      var hasEnough = Player.LocalPlayer.Inventory.HasResources(def.Cost);
      
      // With the freeResources flag set, every recipe counts as affordable.
      if (AdminFlags.IsSet("freeResources"))
      {
        hasEnough = true;
      }
      
      if (hasEnough)
      {
        defenseCount++;
      }
    }

    foreach (var trap in traps)
    {
      var hasEnough = Player.LocalPlayer.Inventory.HasResources(trap.Cost);
      
      if (AdminFlags.IsSet("freeResources"))
      {
        hasEnough = true;
      }
      
      if (hasEnough)
      {
        trapCount++;
      }
    }
    
    int count = defenseCount + trapCount;

    if (count > 0)
    {
      ItemCount.gameObject.SetActive(true);
      ItemCount.Text = count.ToString();

      // Because _itemCount starts at 0, the first update with any affordable recipe can also
      // trigger the tutorial.
      if (_itemCount == 0)
      {
        if (Tutorial.Instance.ShouldShow("crafting", false))
        {
          CraftingTutorial();
        }
      }
    }
    else
    {
      ItemCount.gameObject.SetActive(false);
    }
    
    // For example, a count that goes from 2 to 3 while the backpack is visible pulses the
    // backpack, shows a floater and plays a sound.
    if (count > _itemCount && Backpack.activeInHierarchy)
    {
      PunchScale(Backpack.transform, 1.2f);

      StartCoroutine(DisplayFloater("New Item Available!", Color.green));
      
      SoundManager.PlaySFX("CraftingRecipe_Unlocked");
    }

    _itemCount = count;
  }

  private void PunchScale(Transform t, float amount)
  {
    if (!t)
    {
      return;
    }

    // Existing tweens are killed and the scale reset so repeated punches do not compound. A
    // two-loop yoyo grows to the target scale and returns, about 0.5 seconds in total.
    HOTween.Kill(t);
    t.localScale = Vector3.one;
    HOTween.To(t, 0.25f, new TweenParms().Prop("localScale", t.localScale * amount).Loops(2, LoopType.Yoyo));
  }
  
  private void OnCraft(CraftingSpec spec)
  {
    if (_crafting)
    {
      return;
    }

    StartCoroutine(StartCrafting(spec));
  }

  private IEnumerator StartCrafting(CraftingSpec spec)
  {
    // Affordability is checked again here because nothing is charged until placement.
    if (!CanCraft(spec))
    {
      yield break;
    }
    
    _crafting = true;
     
    Hide();

    Backpack.SetActive(false);
    CancelButton.SetActive(true);

    InputHandler.Instance.DeselectAll();

    Item item = Item.Instantiate(spec, null, this.transform.position);

    ItemPlacementManager.Instance.InitiatePlacement(item as PlaceableItem);

    SoundManagerProxy.PlaySFX("Crafting_Menu_Item_Chosen", false);

    // Polls each frame until OnItemPlaced, OnItemPlacementCancelled, CancelCrafting or
    // StopCrafting clears the flag.
    while (_crafting)
    {
      yield return null;
    }

    // Resets the timer so the menu does not auto-close the moment it reopens.
    _timeInactive = 0f;

    Backpack.SetActive(true);
    CancelButton.SetActive(false);
    UpdateItemCount();
    Show();
  }

  private bool CanCraft(CraftingSpec spec)
  {
    return Player.LocalPlayer.Inventory.HasResources(spec.Cost) || AdminFlags.IsSet("freeResources");
  }
  
  private void OnItemPlaced(Item item)
  {
    // Without a selected hero, the placed item has no owner, so it is destroyed and nothing is
    // charged; the craft ends there.
    if (!InputHandler.Instance.SelectedHero)
    {
      GameObject.Destroy(item.gameObject);
      _crafting = false;
      return;
    }
    
    Craftable craftable = item as Craftable;
    HeroBase selectedHero = InputHandler.Instance.SelectedHero;
    
    craftable.Placed = true;
    craftable.Owner = selectedHero;
    craftable.SetPenalty();
    
    if (craftable is Trap)
    {
      Account.Instance.PublicData.Stats.Increment("traps_crafted");
    }
    else if (craftable is Defense)
    {
      Account.Instance.PublicData.Stats.Increment("defenses_crafted");
    }
    
    if (craftable.CraftingSpec.Score > 0)
    {
      Player.LocalPlayer.RewardScore(craftable.CraftingSpec.Score);
    }

    FloatingText.Instance.Display("resource", craftable.CraftingSpec.Name + " Crafted!",
                                  craftable.transform.position + (craftable.transform.up * 5f), false);

    // Each cost entry is removed only here, after a successful placement.
    foreach (ResourceCost cost in craftable.CraftingSpec.Cost)
    {
      Player.LocalPlayer.Inventory.RemoveResource(cost.Type, cost.Quantity);
    }

    SoundManagerProxy.PlaySFX("Crafting_Trap", false);
    
    OnCraftingFinished(item);
    // Cleared last, so any resource update handled during the deductions skips UpdateItemCount.
    // StartCrafting then recounts once.
    _crafting = false;
  }

  private void OnItemPlacementCancelled(Item item)
  {
    _crafting = false;
    SoundManagerProxy.PlaySFX("Crafting_Placement_Canceled", false);
  }
 
  private void CancelCrafting()
  {
    ItemPlacementManager.Instance.Cancel();
    // Cleared directly, so the waiting coroutine ends whether or not a cancellation message
    // follows.
    _crafting = false;
  }

  private IEnumerator DisplayFloater(ResourceType type, int amount)
  {
    // For example, an amount of 3 gives "+3 " followed by the resource type's name.
    return DisplayFloater("+" + amount + " " + type, Color.white);
  }
  
  private IEnumerator DisplayFloater(string text, Color c)
  {
    // Check if the floaters list is empty
    bool empty = true;
    // When every slot is null, the list is replaced so offsets start again at index 0.
    for (int i = 0; i < _floaters.Count; ++i)
    {
      if (_floaters[i] != null)
      {
        empty = false;
        break;
      }
    }

    if (empty)
    {
      _floaters = new List<GameObject>();
    }

    // Find an empty index in _floaters
    int index = -1;
    for (int i = 0; i < _floaters.Count; ++i)
    {
      if (_floaters[i] == null)
      {
        index = i;
        break;
      }
    }
    
    // Create the actual floater
    GameObject instance = ResourceFloaterPrefab.Instantiate(true);

    // For example, with slots [A, null, B] the new floater takes slot 1 and sits 45 units higher
    // than slot 0.
    if (index == -1)
    {
      // If theres no empty slot, add to the end of the list
      _floaters.Add(instance);
      index = _floaters.Count - 1;
    }
    else
    {
      // Otherwise, take a vacated slot
      _floaters[index] = instance;
    }

    instance.transform.position = FloaterPosition.position;
    instance.transform.DeltaLocalY(45 * index);

    SpriteText label = instance.GetComponent<SpriteText>();
    label.Text = text;
    label.SetColor(c);
    
    // The target colour is the same colour with alpha 0, so the tween fades the label out.
    c.a = 0;

    HOTween.To(label, FloatTime * .95f, new TweenParms().Prop("Color", c).Ease(EaseType.EaseInCubic));

    Vector3 targetPos = instance.transform.position;
    targetPos.x += FloatDistance;

    var tween = HOTween.To(instance.transform, FloatTime, new TweenParms().Prop("position", targetPos).Ease(EaseType.Linear));

    // Waits for the movement tween before freeing the slot and destroying the floater.
    yield return StartCoroutine(tween.WaitForCompletion());

    // Free up an index before destroying the object
    if (_floaters.Count > index)
    {
      _floaters[index] = null;
    }

    GameObject.Destroy(instance);
  }
  
  public void Show()
  {
    if (!_open)
    {
      ToggleVisibility();
    }
  }

  public void Hide()
  {
    if (_open)
    {
      ToggleVisibility();
    }
  }

  public void StopCrafting()
  {
    _crafting = false;
  }

  private void ToggleVisibility()
  {
    // Every open or close also resets the idle timer at the end of this method.
    _open = !_open;
    if (_open)
    {
      Categories.Show();
      SoundManager.PlaySFX("Crafting_Menu_Open");
    }
    else
    {
      Categories.Hide();
      SoundManager.PlaySFX("Crafting_Menu_Close");
    }
    _timeInactive = 0f;
  }
  
  public void OnDrag(DragGesture gesture)
  {
    // Positions are treated as vectors from the screen origin. Vector2.Angle gives an unsigned
    // angle, and the sign of the cross product's z sets the direction. For example, moving from
    // (100,0) to (100,10) gives about 5.7 degrees, and z = 1000 > 0 keeps it positive.
    Vector2 prevGestPos = gesture.Position - gesture.DeltaMove;
    float angle = Vector2.Angle(prevGestPos, gesture.Position);
    Vector3 cross = Vector3.Cross(prevGestPos, gesture.Position);
    
    angle *= cross.z > 0 ? 1 : -1;
    Items.Rotate(angle);
    
    _timeInactive = 0f;
  }
  
  public bool ScreenPositionInsideRadialMenu(Vector2 screenPos)
  {
    // If crafting menu is closed or anything is shown over (greying out)
    // the game, then dragging the skills radial menu should take precedence.
    if (!_open || (DialogManager.Instance.CurrentView != null))
    {
      return false;
    }
    
    // Distance is measured from the screen origin. For example, (120,160) gives 40000, which
    // counts as inside when it lies between the squared radii.
    float distanceSqr = Vector2.SqrMagnitude(screenPos);

    return distanceSqr >= _radialMenuMinDistance && distanceSqr <= _radialMenuMaxDistance;
  }
}
