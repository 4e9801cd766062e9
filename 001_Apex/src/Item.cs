/*
 * Base class for world items: it holds their spec, health, owner, pickup state and death. Items
 * spawned at runtime come from Instantiate, which loads a random prefab from the spec and sets its
 * health. Items already in the level when it loads look up their spec by prefab name once static
 * data is ready. Damage clamps health at zero, raises ItemDied once on the hit that kills the
 * item, and destroys it when AutoDestroy is set or it is a Defense.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public abstract class Item : BaseScript 
{
    public ItemSpec Spec;
    public bool AutoDestroy;
    public GameObject DestroyEffect;
    public Vector3 OnGroundRotation;
    public float OnGroundHeight;

    /// <summary>
    /// Read and cleared by trap subclasses to stop triggering and updates.
    /// </summary>
    protected bool isAlive = true;

    Entity _owner;

    /// <summary>
    /// Starts with an empty handler, so raising the event never meets a null delegate.
    /// </summary>
    public event Action<Item> ItemDied = delegate {};

    public Entity Owner 
    { 
        get { return _owner; } 
        set 
        {
            _owner = value;
            // The hook runs on every assignment, including null and the same owner again.
            OnOwnerSet(_owner);
        }
    }

    public float Health { get; protected set; }

    public bool IsInvincible;
    
    public GameObject pickupEffectObj;
    public bool pickupMode = true;
    
    public static Item Instantiate(ItemSpec spec, Transform parent, Vector3 worldPos)
    {
        // Builds "Prefabs/Items/<Category>/<prefab>"; the integer Range excludes its upper bound,
        // so any entry of spec.Prefabs can be picked.
        string prefabPath = "Prefabs/Items/" + spec.Category + "/" + spec.Prefabs[UnityEngine.Random.Range(0, spec.Prefabs.Length)];
        GameObject prefab = Resources.Load<GameObject>(prefabPath);
        GameObject go = (GameObject) Instantiate(prefab);
        go.transform.position = worldPos;
        go.transform.parent = parent;

        Item item = go.GetComponent<Item>();
        item.Spec = spec;
        item.Health = spec.Health;

        return item;
    }

    public void Destroy()
    {
        if(DestroyEffect != null)
        {
            ObjMgr.Instance.Instantiate(DestroyEffect, null, transform.position);          
        }
        ObjMgr.Instance.Destroy(gameObject);
    }

    protected virtual void Start () 
    {
        if(pickupMode && collider)
        {
            collider.isTrigger = true;
        }

        if(pickupEffectObj)
        {
            pickupEffectObj.SetActive(pickupMode);
        }

        //another way this could be invoked is through OnLevelWasLoaded but that does not support our async initialization
		if (Time.timeSinceLevelLoad < 1)
        {
            // An item started within one second of level load is taken to be part of the level.
            OnLoadedWithLevel();
        }
	}

	protected virtual void OnLoadedWithLevel()
    {
        StartCoroutine(FindSpec());
    }

    IEnumerator FindSpec()
    {
        // Polls once per frame until static data has loaded.
        while(!StaticData.HasData)
        {
            yield return null;
        }

        // fallback for prefabs and copies, etc
        string baseName = name.Replace("(Clone)", String.Empty);

        // The first spec whose prefab list holds the name wins; if none matches, Spec and Health
        // stay as they were.
        var specs = StaticData.GetAllItemSpecs();
        foreach(var spec in specs)
        {
            if(spec.Prefabs.Contains(baseName))
            {
                Spec = spec;
                Health = spec.Health;
                break;
            }
        }
    }

    public virtual void OnOwnerSet(Entity owner) {}

    public virtual void Damage(float amount)
    {
        if(IsInvincible) return;

        float oldHealth = Health;
        // Clamped at zero with no upper bound: health 10 hit for 15 becomes 0.
        Health = Mathf.Clamp(Health - amount, 0, Mathf.Infinity);
        // Fires only on the hit that crosses to zero, so later hits on a dead item raise nothing.
        if(Health <= 0 && oldHealth > 0)
        {
            if(ItemDied!=null)ItemDied(this);
            // Defenses are always destroyed at zero health, whether or not AutoDestroy is set.
            if(AutoDestroy || this is Defense)
            {
                Destroy();
            }
        }
    }

    public virtual void Pickup() 
    {
        // Subclasses that override Pickup should call this so the item stops being collectable.
        pickupMode = false; // turns off the trigger so it is no longer interactable
        if(pickupEffectObj)
            pickupEffectObj.SetActive(false);
    } 

    public void Drop() {}

    public bool IsPickupMode()
    {
        return pickupMode;
    }
}
