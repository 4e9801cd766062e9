/*
 * Holds a room's type, spawn points and loot settings. Init sets the type and registers the room
 * with its doors. Opening any of the room's doors unlocks it if it is Locked: it becomes
 * Available, its props appear, its ceiling hides, its doors open where every room on them is
 * Available, and Unlocked is raised. The doors' Opened events reach each room on them, and those
 * handlers act only if that room is Locked.
 */
using UnityEngine;
using System.Collections.Generic;

public class Room : BaseScript
{
    public event System.Action<Room> Unlocked;

    public string Name;
    public string Description;
    public int UnlockCost;
    public GameObject Ceiling;
    public Door[] Doors;
    [Range(0f, 1f)]
    public float ChanceForHeroToSpawn;
    public Transform HeroSpawnPoint;
    public Transform TeleportSpawnPoints;
    public Transform RoomUnlockEnemySpawnPoints;
    public string LootTable;
    public int MinLootDrops; //Min number of loot drops in a room when a baddie is killed
    public int MaxLootDrops; //Max number of loot drops in a room when a baddie is killed
    public Transform LootDropPosition;
    public GameObject PropsContainer;
    public int Weight = 1;  // This is the chance of this room getting chosen as a loot gen room

    private GameObject[] _props;
    
    private Constants.RoomType _type;
    private int _waveAvailable;

    public Constants.RoomType Type { get { return _type; } }
    public int WaveAvailable { get { return _waveAvailable; } }

    /// <summary>
    /// Must run before the doors are tapped, since it fills their room lists. waveAvailable
    /// defaults to -1.
    /// </summary>
    public void Init(Constants.RoomType type, int waveAvailable = -1)
    {
        _type = type;
        _waveAvailable = waveAvailable;

        foreach (Door door in Doors)
        {
            door.AssignToRoom(this);
            door.Opened += new System.Action<Door>(OnDoorOpened);
        }

        if (Ceiling)
        {
            // The ceiling stays visible for every type except Available.
            Ceiling.SetActive(type != Constants.RoomType.Available);
        }

        if (type == Constants.RoomType.Unavailable)
        {

        }
        else if (type == Constants.RoomType.Locked)
        {

        }

        // Loot falls back to the hero spawn point when no drop position is set.
        if (!LootDropPosition)
        {
            LootDropPosition = HeroSpawnPoint;
        }
    }

    public Transform[] GetTeleportLocations()
    {
        List<Transform> locations = new List<Transform>();
        // Enumerating a Transform yields its direct children in order.
        foreach (Transform t in TeleportSpawnPoints)
        {
            if (t != TeleportSpawnPoints)
            {
                locations.Add(t);
            }
        }

        return locations.ToArray();
    }
    
    public Transform[] GetEnemySpawnLocations()
    {
        List<Transform> locations = new List<Transform>();
        // A missing spawn point container gives an empty array.
        if (RoomUnlockEnemySpawnPoints != null)
        {
            foreach (Transform t in RoomUnlockEnemySpawnPoints)
            {
                if (t != RoomUnlockEnemySpawnPoints)
                {
                    locations.Add(t);
                }
            }
        }

        return locations.ToArray();
    }

    private void OnDoorOpened(Door door)
    {
        if (_type == Constants.RoomType.Locked)
        {
            // The type is changed before any door opens. When a door's Opened event comes back
            // into this handler, the room is no longer Locked, so the handler does nothing.
            _type = Constants.RoomType.Available;
            if (PropsContainer)
            {
                PropsContainer.SetActive(true);
            }
            if (Ceiling)
            {
                Ceiling.SetActive(false);
            }
            foreach (Door d in Doors)
            {
                if (!d.IsOpen)
                {
                    // An unshared door belongs only to this room and opens unconditionally; a
                    // shared door opens only once every room on it is Available.
                    if (!d.IsShared)
                    {
                        d.Open();
                    }
                    else
                    {
                        bool shouldOpen = true;
                        foreach (Room r in d.Rooms)
                        {
                            if (r.Type != Constants.RoomType.Available)
                            {
                                shouldOpen = false;
                                break;
                            }
                        }
                        if (shouldOpen)
                        {
                            d.Open();
                        }
                    }
                }
            }

            if (Unlocked != null)
            { 
                Unlocked(this); 
            }
        }
    }
}
