using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The inventory mediates between the database
/// and the in-game databindable view of inventory. It also
/// provides operations like equip/delete to manipulate the
/// data.
/// </summary>
public class Inventory : MonoBehaviour
{
    /// <summary>
    /// Reference to the player class that handles inventory requests
    /// </summary>
    public Player Player;

    /// <summary>
    /// Items Current being stored in the inventory
    /// </summary>
    public List<Item> Items;

    /// <summary>
    /// Resources currently being stored in the inventory
    /// </summary>
    public Dictionary<ResourceType, int> Stash;

    public void Awake()
    {
        Items = new List<Item>();
        Stash = new Dictionary<ResourceType, int>();
        // Every ResourceType except UNKNOWN starts at zero, so the other methods can count on
        // those keys being present.
        foreach (ResourceType type in System.Enum.GetValues(typeof(ResourceType)))
        {
            if (type == ResourceType.UNKNOWN)
                continue;

            Stash.Add(type, 0);
        }

        if(Player == null)
        {
            // Falls back to the scene's local player when no owner is assigned.
            Player = Player.LocalPlayer;
        }
    }

    /// <summary>
    /// Adds an item to the inventory and invokes event
    /// </summary>
    /// <param name="item">The item to add</param>
    public Item Add(Item item)
    {
        // Resources only raise a stash count; the Resource object itself is not stored.
        if (item is Resource)
        {
            AddResource(((Resource)item).Type, 1);
            return item;
        }

        item.transform.parent = this.transform;
        Items.Add(item);
        // Stored items are parented to the inventory and turned off until they are equipped.
        item.gameObject.SetActive(false);
        Messenger.Broadcast("ItemAdded", this, item);
        return item;
    }

    /// <summary>
    /// Gets an item from the inventory
    /// </summary>
    /// <param name="index">The index of the item to get (index starts with 0)</param>
    /// <returns>Returns null if index out of range, otherwise a reference to the item being requested</returns>
    public Item Get(int index)
    {
        // Negative indexes are not checked here, so only indexes past the end return null.
        if (index >= Items.Count)
        {
            return null;
        }

        return Items[index];
    }

    /// <summary>
    /// Removes an item from the attached list
    /// should only be called when item is destroyed
    /// or sold back, after collecting it.
    /// </summary>
    /// <param name="item">The item to remove</param>
    public void Remove(Item item)
    {
        this.Items.Remove(item);
        item.transform.parent = null; // Inventory might not be standalone..
        Messenger.Broadcast("ItemRemoved", this, item);
    }

    /// <summary>
    /// Adds a resource to the player's stash.
    /// </summary>
    /// <param name="type">The resource type to add</param>
    /// <param name="quantity">The quantity of resources to add</param>
    public void AddResource(ResourceType type, int quantity)
    {
        // Types missing from the stash, such as UNKNOWN, are ignored without any notice.
        if (!Stash.ContainsKey(type))
        {
            return;
        }
        Stash[type] += quantity;
        Messenger.Broadcast("ResourceAdded", this, type, quantity);

        // Determine the minimum resource we have
        int minimumResource = int.MaxValue;
        // The lowest count across all types goes to the achievement; it stays at zero until every
        // type has been collected at least once.
        foreach (int amount in Stash.Values)
        {
            if (amount < minimumResource)
            {
                minimumResource = amount;
            }
        }

        // For the minimum print achievement
        AchievementTracker.Record("min_resource", minimumResource);
    }

    /// <summary>
    /// Gets the resource count for a particular resource type
    /// </summary>
    /// <param name="type">The type of resource to retrieve the count of</param>
    /// <returns>The resource count for the specified type</returns>
    public int GetResourceCount(ResourceType type)
    {
        int amount;
        if (Stash.TryGetValue(type, out amount))
        {
            return amount;
        }
        return 0;
    }
    
    /// <summary>
    /// Removes a resource from the stash and invokes the appropriate event
    /// </summary>
    /// <param name="type">The resource to remove</param>
    /// <param name="quantity">How many to remove</param>
    public void RemoveResource(ResourceType type, int quantity)
    {
        // dont remove if freeResources is set to true (Admin)
        if (!Stash.ContainsKey(type) || AdminFlags.IsSet("freeResources"))
        {
            return;
        }
        int amount = Stash[type];
        // Asking for more than is held throws rather than going negative.
        if (quantity > amount)
        {
            throw new System.ApplicationException(string.Format("The player's stash does not contain {0} of {1}", quantity, type));
        }
        Stash[type] -= quantity;
        Messenger.Broadcast("ResourceRemoved", this, type, quantity);
    }


    /// <summary>
    /// Used by merchandise to determine if the player has
    /// enough resources to complete a transaction.
    /// </summary>
    /// <param name="list">
    /// The resource costs to check against the stash
    /// </param>
    /// <returns>
    /// Whether or not the player has enough.
    /// </returns>
    public bool HasResources(ResourceCost[] list)
    {
        bool hasResource = true;
        foreach (ResourceCost cost in list)
        {
            // The indexer throws for a type missing from the stash, such as UNKNOWN.
            if (Stash[cost.Type] < cost.Quantity)
            {
                hasResource = false;
                break;
            }
        }
        return hasResource;
    }
}
