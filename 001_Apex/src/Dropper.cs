/*
 * Drops an item onto the floor with an animation when the component is added to it. Start picks a
 * landing point up to Distance away in a random horizontal direction. It falls back to the floor
 * right below when level geometry blocks that direction or no floor is found there. Update then
 * eases the item to the landing point over DropTime, snaps it there, clears the item's owner and
 * removes the component.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core.Easing;

/// <summary>
/// Attached to an Item, moves it with an animation drop to a random floor position.
/// Then removes itself.
/// </summary>
public class Dropper : MonoBehaviour
{
    public float DropTime = 1f;
    public float Distance = 5f;

    private float _start;
    private Vector3 _startPos;
    private Vector3 _posDiff;
    private Transform _transform;

    public void Start()
    {
        _transform = transform;
        _start = Time.time;
        _startPos = _transform.position;
        // The target is worked out from the world position before reparenting, so the change of
        // parent does not affect it.
        _posDiff = GetRandomFloorPosition() - _startPos;

        _transform.parent = ObjMgr.Instance.DynamicObjects;

        var item = GetComponent<Item>();
        if (item != null)
        {
            // Lifts the landing point by the item's resting height and gives the item its resting
            // rotation.
            _posDiff = _posDiff + new Vector3(0, item.OnGroundHeight, 0);
            _transform.localEulerAngles = item.OnGroundRotation;
        }
    }

    bool IsDirectionOpen(Vector2 dir)
    {
        // Casts horizontally for the full offset length (dir.magnitude, which is Distance), so a
        // wall anywhere between the item and the random point blocks that direction.
        var hit = Physics.Raycast(_transform.position, new Vector3(dir.x, 0, dir.y), dir.magnitude, LayerMask.GetMask("Collision_Level"));
        return !hit;
    }

    Vector3 GetRandomFloorPosition()
    {
        // With Distance 5 and an angle of 0 this gives (5, 0), used as a world offset of (5, 0,
        // 0).
        var random = RandomOnUnitCirle() * Distance;
        if (!IsDirectionOpen(random))
            random = Vector2.zero;
            
        Vector3 floorPos = Vector3.zero;
        var randomPos = _transform.position + new Vector3(random.x, 0, random.y);
        if (random != Vector2.zero)
        {
            floorPos = GetFloorPosition(randomPos);
            // Getting the raised origin back (within 0.5) means no floor was hit under the random
            // point, so it falls back to the floor beneath.
            if (Vector3.Distance(floorPos, randomPos + new Vector3(0, 5, 0)) < 0.5f)
                floorPos = GetFloorPosition(_transform.position);
        }
        else
            floorPos = GetFloorPosition(_transform.position);

        return floorPos;
    }

    Vector3 GetFloorPosition(Vector3 origin)
    {
        // a little up is needed if the origin is already on the floor
        origin.y += 5;

        // If nothing is hit the raised origin is returned unchanged, which GetRandomFloorPosition
        // detects as "no floor".
        var floorPos = origin;
        RaycastHit hit;
        if (Physics.Raycast(origin, Vector3.down, out hit, float.PositiveInfinity, LayerMask.GetMask("Collision_Level")))
        {
            floorPos = hit.point;
        }
        else
        {
            Debug.Log("No floor hit");
        }

        return floorPos;
    }

    void Update()
    {
        var passed = Time.time - _start;
        if (passed >= DropTime)
        {
            // Snaps to the exact end point, since the last eased frame stops short of DropTime.
            transform.position = _startPos + _posDiff;
            var item = GetComponent<Item>();
            if(item != null)
            {
                // Setting Owner also calls the item's OnOwnerSet hook with null.
                item.Owner = null;
            }
            // Only this component is removed; the item stays where it landed.
            MonoBehaviour.Destroy(this);
        }
        else
        {
            // Arguments are elapsed time, start, total change and duration; x and z glide smoothly
            // while y uses a bounce curve.
            var x = Sine.EaseOut(passed, _startPos.x, _posDiff.x, DropTime, 0, 0);
            var y = Bounce.EaseOut(passed, _startPos.y, _posDiff.y, DropTime, 0, 0);
            var z = Sine.EaseOut(passed, _startPos.z, _posDiff.z, DropTime, 0, 0);
            transform.position = new Vector3(x, y, z);
        }
    }

    static Vector2 RandomOnUnitCirle()
    {
        // Uniform angle in radians from 0 to 2π, turned into a unit direction.
        float randomAngle = Random.Range(0, Mathf.PI * 2);
        return new Vector2(Mathf.Cos(randomAngle), Mathf.Sin(randomAngle));
    }
}
