/*
 * Records which rooms border a wall and ignores duplicate assignments, so IsSharedWall is true
 * once two distinct rooms are assigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class Wall : BaseScript
{
    public event System.Action<Wall> Destroyed;

    public bool IsPlayerDestructible;
    public bool IsEnemyDestructible;

    private List<Room> _rooms;
    
    public bool IsSharedWall { get { return _rooms.Count > 1; } }
    public Room[] Rooms { get { return _rooms.ToArray(); } }

    public void Awake()
    {
        _rooms = new List<Room>();
    }

    public void AssignRoom(Room room)
    {
        if (!_rooms.Contains(room))
        {
            _rooms.Add(room);
        }
    }
}
