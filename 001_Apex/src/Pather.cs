/*
 * Moves a CharacterController along paths found by the Pathfinding library's Seeker. PathTo starts
 * an asynchronous search and sets IsFindingPath. OnPathComplete keeps the result, claims it and
 * starts at waypoint 0. Each FixedUpdate turns the entity to face the current waypoint, moves it
 * forward at MovementSpeedMax times every speed modifier, and advances to the next waypoint once
 * it is within NextWaypointDistance. After the last waypoint, the entity snaps to the final point
 * and the path is released. Claim and Release are paired: each path that is kept is released once,
 * when it is replaced, forgotten or finished.
 */
#region

using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

#endregion

[RequireComponent(typeof (Equipper))]
[RequireComponent(typeof (Seeker))]
[RequireComponent(typeof (EntityAnimator))]
public class Pather : BaseScript
{
    private CharacterController _controller;
    private Seeker _seeker;
    private EntityAnimator _animator;

    private Path _path;
    /// <summary>
    /// Index into _path.vectorPath of the waypoint being steered toward.
    /// </summary>
    private int _currentWaypoint;
    private bool _paused;

    private float _movementSpeed;
    /// <summary>
    /// All coefficients are multiplied together. Keys let callers replace or remove their own
    /// modifier.
    /// </summary>
    private Dictionary<string, float> _movementSpeedModifiers;
    public float NextWaypointDistance = 3;
    public float MovementAcceleration = 100f;
    public float MovementDeceleration = 250f;
    public float MovementSpeedMax = 250f;
    public float RotationSmoothing = 0.2f;

    public bool IsPathing
    {
        // True while a search is pending, even before any path exists.
        get { return _path != null || IsFindingPath; }
    }

    public bool IsFindingPath { get; private set; }

    public bool IsPaused
    {
        get { return _paused; }
    }

    public Vector3 Destination
    {
        // Last point of the path, or the current position when there is no path.
        get { return _path != null ? _path.vectorPath[_path.vectorPath.Count - 1] : transform.position; }
    }

    public Path Path
    {
        get { return _path; }
    }

    public void Awake()
    {
        _controller = GetComponent<CharacterController>();
        _seeker = GetComponent<Seeker>();
        _animator = GetComponent<EntityAnimator>();
        _movementSpeed = 0;
        _paused = false;
        _movementSpeedModifiers = new Dictionary<string, float>();
    }

    public void AddSpeedModifier(string key, float coeff)
    {
        // Reusing a key replaces its coefficient instead of stacking it.
        _movementSpeedModifiers[key] = coeff;
    }

    public void RemoveSpeedModifier(string key)
    {
        if (_movementSpeedModifiers.ContainsKey(key))
        {
            _movementSpeedModifiers.Remove(key);
        }
    }

    public bool PathTo(Vector3 position, bool force = false)
    {
        // A pending search blocks new requests unless force is set.
        if (IsFindingPath && !force)
        {
            return false;
        }

        _seeker.StartPath(transform.position, position, OnPathComplete);
        IsFindingPath = true;
        return true;
    }

    public void Pause()
    {
        // Pause takes effect only while a path exists or a search is pending.
        if (IsPathing)
        {
            _paused = true;
        }
    }

    public void Resume()
    {
        _paused = false;
    }

    public void Forget()
    {
        if (_path != null)
        {
            _path.Release(this);
            _path = null;
        }
        // A search still pending is dropped too; OnPathComplete ignores its answer.
        IsFindingPath = false;
        _paused = false;
    }

    public void FaceDirection(Vector3 dir, bool instant = false)
    {
        if (dir == Vector3.zero)
        {
            return;
        }

        // set facing to direction
        Quaternion newRotation = transform.rotation;
        Quaternion desiredRotation = Quaternion.LookRotation(dir);
        if (!instant)
        {
            // Turns RotationSmoothing × fixedDeltaTime of the way per call; 0.2 × 0.02 is 0.004 of
            // the remaining angle.
            newRotation = Quaternion.Slerp(newRotation, desiredRotation, RotationSmoothing*Time.fixedDeltaTime);
        }
        else
        {
            newRotation = desiredRotation;
        }
        // Only the yaw is kept, so pitch and roll are always zeroed.
        Vector3 rot = Vector3.zero;
        rot.y = newRotation.eulerAngles.y;
        newRotation = Quaternion.Euler(rot);
        transform.rotation = newRotation;
    }

    public void FaceEntity(Transform t, bool instant = false)
    {
        Vector3 origin = Vector3.zero;
        Vector3 targetDirection = (t.position - transform.position).normalized;
        // Subtracting the zero origin does not change the direction.
        FaceDirection((targetDirection - origin).normalized, instant);
    }

    private void OnPathComplete(Path path)
    {
        // A failed search ends the request with no path, so a later PathTo is taken again. An
        // answer that Forget dropped is ignored.
        if (path.error || !IsFindingPath)
        {
            IsFindingPath = false;
            return;
        }

        if (_path != null)
        {
            // Releases the previous path so each Claim is matched before the reference is
            // replaced.
            _path.Release(this);
        }

        _path = path;
        _path.Claim(this);
        IsFindingPath = false;
        _currentWaypoint = 0;
    }

    private void FixedUpdate()
    {
        // still pausing from prior update
        if (_paused)
        {
            return;
        }

        // determine waypoints to visit in this frame
        if (_path != null && _currentWaypoint >= _path.vectorPath.Count)
        {
            if (_path.vectorPath.Count > 0)
            {
                transform.position = _path.vectorPath[_path.vectorPath.Count - 1];
            }
            _path.Release(this);
            _path = null;
            _paused = false;
        }

        if (_path != null)
        {
            // determine next new facing direction
            Vector3 dir = _path.vectorPath[_currentWaypoint] - transform.position;
            dir = dir.normalized;
            // Y is zeroed after normalising, so turning is horizontal only.
            dir.y = 0f;
            FaceDirection(dir, true);

            // determine final move direction
            _movementSpeed = MovementSpeedMax;
            foreach (float modifier in _movementSpeedModifiers.Values)
            {
                _movementSpeed *= modifier;
            }
            Vector3 move = transform.forward*_movementSpeed*Time.fixedDeltaTime;

            _controller.Move(move);

            // update animations
            _animator.Speed = _movementSpeed;

            // determine next waypoint if close enough
            if (Vector3.Distance(transform.position, _path.vectorPath[_currentWaypoint]) < NextWaypointDistance)
            {
                _currentWaypoint++;
            }
        }
        else
        {
            _controller.Move(Vector3.zero);

            // stop movement naturally
            _movementSpeed = Mathf.Clamp(_movementSpeed - MovementDeceleration*Time.fixedDeltaTime, 0, MovementSpeedMax);

            // update animations
            _animator.Speed = 0;
        }
    }
}
