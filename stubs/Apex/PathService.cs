// Stands in for Apex Path's path requests and path service: a queued request is answered the next frame
// with a Complete result (the level has no navigation grid here, so every point counts as reachable).
using System;
using UnityEngine;

namespace Apex.PathFinding
{
    public enum PathingStatus
    {
        Complete
    }

    public enum RequestType
    {
        Normal,
        IntelOnly
    }

    public class PathResult
    {
        public PathingStatus status;
    }

    /// <summary>A request from one point to another whose result goes to the callback.</summary>
    public class CallbackPathRequest
    {
        public Vector3 from;
        public Vector3 to;
        public RequestType type;
        public float timeToLive;

        private readonly Action<PathResult> m_callback;

        public CallbackPathRequest(float timeToLive, Action<PathResult> callback)
        {
            this.timeToLive = timeToLive;
            m_callback = callback;
        }

        public void Complete(PathResult result)
        {
            m_callback(result);
        }
    }
}

namespace Apex.Services
{
    using Apex.PathFinding;

    public class PathService
    {
        public void QueueRequest(CallbackPathRequest request)
        {
            EngineLoop.Post(() => request.Complete(new PathResult { status = PathingStatus.Complete }));
        }
    }

    public static class GameServices
    {
        public static readonly PathService pathService = new PathService();
    }
}
