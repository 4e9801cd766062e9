using System;
using Apex.PathFinding;
using Apex.Services;
using UnityEngine;

/// <summary>
/// Pathfinding questions that don't move anyone, answered later through a callback.
/// </summary>
public class PathfindingUtils
{
    private static readonly PathfindingUtils s_instance = new PathfindingUtils();

    public static PathfindingUtils Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// Tells the callback whether a complete path leads from one point to the other.
    /// </summary>
    public void CheckAccessibility(Vector3 from, Vector3 to, Action<bool> callback)
    {
        var request = new CallbackPathRequest(1f, result => callback(result.status == PathingStatus.Complete)) {
            from = from,
            to = to,
            type = RequestType.IntelOnly,
        };
        GameServices.pathService.QueueRequest(request);
    }
}
