using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Represents a resource collectable that is mined by enemies
/// </summary>
public class Resource : Item, IInteractable
{
    /// <summary>
    /// The type of resource
    /// </summary>
    public ResourceType Type;

    /// <summary>
    /// Reference to the t-shirt model prefab
    /// </summary>
    protected GameObject Model;

    /// <summary>
    /// The prefab of the effect that will play when the resource is collected
    /// </summary>
    public GameObject CollectEffectPrefab;

    /// <summary>
    /// How long before the resource will be destroyed automatically
    /// </summary>
    public float Lifetime = 30.0f;

    /// <summary>
    /// Loaded lazily on the first drop and then shared by every resource for the rest of the
    /// session.
    /// </summary>
    private static Dictionary<string, ResourceWeightedTable> _weightTables;

    /// <summary>
    /// Only the first resource that qualifies for the tutorial claims this slot, so the tutorial
    /// popup is shown for one resource only.
    /// </summary>
    private static Resource _tutorialResource;

    /// <summary>
    /// Generates one or more resource items from a resource drop table
    /// </summary>
    /// <param name="groupName">The name of the resource drop table the resources will come from</param>
    /// <param name="worldPos">The world position for all resources to be created at</param>
    /// <param name="minResources">The minimum number of resources to generate</param>
    /// <param name="maxResources">The maximum number of resources to generate</param>
    /// <returns>The set of all resources generated</returns>
    /// <exception cref="ArgumentException">Thrown if the group name is not present in the table</exception>
    public static List<Resource> GenerateDrop(string groupName, Vector3 worldPos, int minResources, int maxResources)
    {
        // load the weight table
        if (_weightTables == null)
        {
            _weightTables = StaticData.GetDataFile<Dictionary<string, ResourceWeightedTable>>("ResourceDrops", "Data", false);
        }
        // check if the group exists in the table, if not, throw an error
        if (!_weightTables.ContainsKey(groupName))
        {
            // A missing group is an error in the drop data rather than an empty drop, so this
            // throws instead of returning an empty list.
            throw new ArgumentException(string.Format("GroupName '{0}' not found", groupName), "groupName");
        }

        // A key may be present in the data file with a null value, so that case is checked
        // separately from a missing key.
        ResourceWeightedTable weightedTable = _weightTables[groupName];
        if (weightedTable == null)
        {
            throw new ArgumentException(string.Format("GroupName '{0}' is defined but has no data", groupName), "groupName");
        }

        List<Resource> resources = new List<Resource>();

        // generate resources based on the random range specified
        int quantity = UnityEngine.Random.Range(minResources, maxResources + 1);
        // Random.Range with ints excludes its upper bound, hence maxResources + 1 above; with min
        // 1 and max 3 the quantity is 1, 2 or 3.
        for (int i = 0; i < quantity; i++)
        {
            // Each resource draws its own type from the table, so one drop can mix several
            // resource types.
            resources.Add(GenerateResourceOfType(weightedTable.Select(), worldPos));
        }

        return resources;
    }

    /// <summary>
    /// Generates one resource item
    /// </summary>
    /// <param name="type">The type of resource to generate</param>
    /// <param name="worldPos">The world position to generate the resource at</param>
    /// <returns>The resource created</returns>
    public static Resource GenerateResourceOfType(ResourceType type, Vector3 worldPos)
    {
        Resource resource = null;
        // Health resources come from a separate "Health" prefab, while every other type shares the
        // "Resource" prefab.
        if (IsHealth(type))
        {
            resource = ObjMgr.Instance.Instantiate<Resource>("Health", null, worldPos);
        }
        else
        {
            resource = ObjMgr.Instance.Instantiate<Resource>("Resource", null, worldPos);
        }
        // Load attaches the model and a Dropper, so the layer has to be pushed down to the
        // children after it runs.
        resource.Load(type);

        // apply the resource's layer to all of its children
        resource.gameObject.SetLayerRecursively(resource.gameObject.layer);

        return resource;
    }

    /// <summary>
    /// Initialize the item
    /// </summary>
    protected override void Start()
    {
        /* run the prologue tutorial check before destruction check so that 
         * the tutorial step does not get stuck if the collector runs out of time */
        bool showTutorialStep = Tutorial.Instance.ShouldShow("resources");
        // The tutorial case applies only once the wave has no enemies left, so the tutorial
        // resource is not collected during combat.
        bool didTutorial = showTutorialStep && GameController.Mode == GameController.GameMode.TUTORIAL &&
            WaveManager.Instance.EnemiesRemaining == 0;

        // destroy the resource after lifetime elapses
        if (!didTutorial && Lifetime > 0.0f)
        {
            // The tutorial resource skips auto-destroy so it stays in the scene until the player
            // collects it.
            Invoke("Destroy", Lifetime);
        }

        if (didTutorial && _tutorialResource == null)
        {
            _tutorialResource = this;
            StartCoroutine(WaitForDrop());
        }
    }

    /// <summary>
    /// Coroutine that waits until the drop process is finished
    /// to show the resource information UI popup.
    /// </summary>
    /// <returns>Until the resource has been dropped</returns>
    private IEnumerator WaitForDrop()
    {
        // wait until the resource has finished dropping to continue
        while (Model == null || (gameObject.GetComponent<Dropper>() != null))
        {
            yield return null;
        }

        TutorialStep step = Tutorial.Instance.GetStep("resources");
        // The popup is started only after the drop loop ends, so it appears where the resource has
        // landed.
        StartCoroutine(TutorialRig.Instance.DisplayStepForWorldItem(step, gameObject, false, 7f, 2f));
    }

    /// <summary>
    /// Loads the t-shirt model for this resource type
    /// </summary>
    /// <param name="type">The type of resource this object represents</param>
    public void Load(ResourceType type)
    {
        // A previous model is removed first so calling Load again does not leave two models
        // stacked on the item.
        if (Model != null)
        {
            ObjMgr.Instance.Destroy(Model);
        }

        // The prefab is found by the enum name, so every ResourceType needs a prefab named exactly
        // after it.
        Model = ObjMgr.Instance.Instantiate(type.ToString(), this.transform, this.transform.position);
        this.Type = type;
        this.name = string.Format("Resource.{0}", type);

        // A new Dropper is added on every Load call; WaitForDrop watches for this component.
        gameObject.AddComponent<Dropper>();
    }

    /// <summary>
    /// Get the image associated with the resource
    /// </summary>
    /// <returns>The icon sprite for the resource type</returns>
    public Sprite GetIcon()
    {
        // The icon path depends on the enum name, so renaming a ResourceType also requires
        // renaming its sprite.
        return Resources.Load<Sprite>("Textures/ResourceIcons/" + Type.ToString());
    }

    /// <summary>
    /// Animates automatically moving this item towards another position
    /// </summary>
    /// <param name="position">The destination position</param>
    public virtual void AutoCollect(Vector3 position)
    {
        // The tween calls Collect when it completes, so auto-collected items go through the same
        // inventory, effect and sound steps as a tap.
        HOTween.To(this.transform, 0.25f, new TweenParms().Prop("position", position).Ease(EaseType.EaseInCubic).OnComplete(Collect));
    }

    /// <summary>
    /// Collects this item and puts it in the player's inventory
    /// </summary>
    public virtual bool OnTap(TapGesture tap)
    {
        this.Collect();
        return true;
    }

    private void Collect()
    {
        // The inventory turns a Resource into a stash count, so this component is not kept after
        // the object is destroyed below.
        Player.LocalPlayer.Inventory.Add(this);

        GameObject fx = ObjMgr.Instance.Instantiate(CollectEffectPrefab, null, transform.position);
        if (fx != null)
        {
            // The collect effect is rotated 90 degrees about X so it lies flat.
            fx.transform.rotation = Quaternion.Euler(90, 0, 0);
        }
        ObjMgr.Instance.Destroy(this.gameObject);

        // play sound
        SoundManager.PlaySFX("ResourcePickup");

        // put the player in a happy talking mood, except sometimes these are complainer heroes
        HeroBase hero = HeroManager.Instance.GetRandomHero(true);
        // GetRandomHero may return nothing, and not every hero has a HeroVO, so both are checked
        // before playing a line.
        if (hero)
        {
            HeroVO voc = hero.GetComponent<HeroVO>();
            if (voc)
            {
                voc.PlayTrigger(HeroVO.Trigger.ResourcePickup);
            }
        }
    }

    /// <summary>
    /// Determines if the resource is a health resource type
    /// </summary>
    /// <param name="type">The resource type to evaluate</param>
    /// <returns>True if the resource is a health type, false otherwise</returns>
    public static bool IsHealth(ResourceType type)
    {
        bool health = false;
        // Any type not listed here counts as a normal resource, so new health types have to be
        // added to this list.
        switch (type)
        {
            case ResourceType.Beer:
            case ResourceType.Whiskey:
            case ResourceType.Pizza:
            case ResourceType.FirstAidKit:
                health = true;
                break;
        }
        return health;
    }

    /// <summary>
    /// Defines a weighted table for use in dropping resources
    /// </summary>
    public class ResourceWeightedTable : WeightedSelectionTable<ResourceType>
    {
        /// <summary>
        /// Default constructor required by the JSON reader
        /// </summary>
        /// <param name="entries">The entries as defined in the data file</param>
        [JsonConstructor]
        public ResourceWeightedTable(Dictionary<ResourceType, int> entries) : base(entries) { }
    }
}
