/*
 * A door between one or more rooms, which register themselves through AssignToRoom. An Unavailable
 * room swaps the door's mesh for a blocked prefab and makes the door unopenable. A tap checks
 * whether the selected hero can path to a point 2 units in front of the door, then 2 units behind
 * it, and shows the unlock dialog if either is reachable; confirming orders the hero to unlock.
 * Open hides the door, raises Opened and removes any dynamic obstacle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Door : BaseScript, IInteractable
{
    public event System.Action<Door> Opened;

    private List<Room> _rooms;
    private bool _opened;
    private bool _unavailable;
    private GameObject _floater;
    private GameObject _highlight;
    /// <summary>
    /// True from an accepted tap until the reachability check fails or the dialog closes, so
    /// further taps are refused in between.
    /// </summary>
    private bool _showing;

    public bool IsOpen { get { return _opened; } }
    public bool IsShared { get { return _rooms.Count > 1; } }
    public Room[] Rooms { get { return _rooms.ToArray(); } }

    void Awake()
    {
        _rooms = new List<Room>();

        GameObject highlightPrefab = Resources.Load<GameObject>("Prefabs/UI/Door Highlight");
        // The highlight is a child raised slightly above the door and is destroyed if the door
        // becomes unavailable.
        _highlight = Instantiate(highlightPrefab) as GameObject;
        _highlight.transform.parent = transform;
        _highlight.transform.localPosition = new Vector3(0f, 0.1f, 0f);
        _highlight.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }
    
    void Start()
    {
        gameObject.layer = LayerMask.NameToLayer("Collision_Level");
    }

    public void AssignToRoom(Room room)
    {
        if (!_rooms.Contains(room))
        {
            _rooms.Add(room);
            // Only the first Unavailable room triggers the swap; _unavailable stops a second
            // blocked prefab from being added.
            if (!_unavailable && room.Type == Constants.RoomType.Unavailable)
            {
                _unavailable = true;
                MeshRenderer mr = GetComponent<MeshRenderer>();
                mr.enabled = false;
                GameObject prefab = Resources.Load<GameObject>("Prefabs/Items/Door/Door_Blocked");
                GameObject go = Instantiate(prefab) as GameObject;
                go.transform.parent = transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.Euler(Vector3.zero);
                Destroy(_highlight);
            }
        }
    }

    public bool OnTap(TapGesture gesture)
    {
        if (_showing || !CanBeOpened()) { return false; }
        _showing = true;
        // The tap is accepted at once, and the result arrives later through the callback chain.
        PathfindingUtils.Instance.CheckAccessibility(InputHandler.Instance.SelectedHero.transform.position, transform.position + (transform.forward * 2.0f), OnCanReachFront);
        return true;
    }

    private void OnCanReachFront(bool success)
    {
        if (success)
        {
            StartCoroutine(DisplayUnlockDialog());
        }
        else
        {
            // The front was unreachable, so the same check is made for the opposite side.
            PathfindingUtils.Instance.CheckAccessibility(InputHandler.Instance.SelectedHero.transform.position, transform.position + (transform.forward * -2.0f), OnCanReachBack);
        }
    }

    private void OnCanReachBack(bool success)
    {
        if (success)
        {
            StartCoroutine(DisplayUnlockDialog());
        }
        else
        {
            FloatingText.Instance.Display("hero_damage", "I can't get to that!", transform.position + transform.up * 10f, false);
            _showing = false;
        }
    }

    private IEnumerator DisplayUnlockDialog()
    {
        var dialog = DialogManager.Instance.Display<Door, bool>(DialogManagerViews.ROOM_UNLOCK_DIALOG, this);
        yield return dialog.Routine;

        if (dialog.Output)
        {
            InputHandler.Instance.SelectedHero.Order_UnlockDoor(this);
        }

        _showing = false;
    }

    private bool ShouldShowFloater()
    {
        if (!CanBeOpened()) { return false; }
        
        // A door with zero or one room qualifies; a shared door needs at least one Available room.
        bool show = _rooms.Count <= 1;
        if (_rooms.Count > 1)
        {
            foreach(Room r in _rooms)
            {
                if (r.Type == Constants.RoomType.Available)
                {
                    show = true;
                    break;
                }
            }
        }
        return show;
    }

    private bool CanBeOpened()
    {
        if (_opened || _unavailable) { return false; }

        return true;
    }

    private bool CanAfford()
    {
        return Player.LocalPlayer.Cash >= GetCost();
    }

    public int GetCost()
    {
        // The admin flag makes every unlock free. Otherwise the cost is the UnlockCost of the
        // first Locked room in assignment order, or 0 when no room is locked.
        if (AdminFlags.IsSet("freeRoomUnlocks")) { return 0; }

        foreach (Room room in _rooms)
        {
            if (room.Type == Constants.RoomType.Locked)
            {
                return room.UnlockCost;
            }
        }
        return 0;
    }

    private Room[] RoomsToUnlock()
    {
        List<Room> rooms = new List<Room>();
        foreach (Room room in _rooms)
        {
            if (room.Type == Constants.RoomType.Locked)
            {
                rooms.Add(room);
            }
        }

        return rooms.ToArray();
    }

    public void Open()
    {
        if (_opened) { return; }

        _opened = true;
        collider.enabled = false;
        // Scale zero hides the door and the disabled collider stops physics contacts, while the
        // object itself stays.
        transform.localScale = Vector3.zero;
        if (Opened != null)
        {
            Opened(this);
        }

        SoundManagerProxy.PlaySFX("Door_Opening");
        
        // Removing the DynamicObstacle component matters for Apex pathfinding around the open
        // door.
        Apex.WorldGeometry.DynamicObstacle obstacle = gameObject.GetComponent<Apex.WorldGeometry.DynamicObstacle>();
        if (obstacle)
        {
            Destroy(obstacle);
        }
    }
}
