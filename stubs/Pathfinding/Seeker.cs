// Stands in for the A* Pathfinding Project's Seeker and Path: a path request is answered the next frame
// with a straight path from the start to the end (the level has no navigation graph here).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>A found path: its points, whether the search failed, and who holds it (Claim/Release).</summary>
    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;

        private readonly List<object> m_claims = new List<object>();

        public void Claim(object o)
        {
            m_claims.Add(o);
        }

        public void Release(object o)
        {
            m_claims.Remove(o);
        }
    }

    /// <summary>The component that searches paths for its object; a new request replaces one not yet answered.</summary>
    public class Seeker : MonoBehaviour
    {
        private Path m_pending;
        private OnPathDelegate m_callback;
        private int m_frame;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            m_pending = new Path();
            m_pending.vectorPath.Add(start);
            m_pending.vectorPath.Add(end);
            m_callback = callback;
            m_frame = Time.frameCount;
            return m_pending;
        }

        private void Update()
        {
            if (m_pending == null || m_frame == Time.frameCount)
            {
                return;
            }
            var path = m_pending;
            var callback = m_callback;
            m_pending = null;
            m_callback = null;
            if (callback != null)
            {
                callback(path);
            }
        }
    }
}
