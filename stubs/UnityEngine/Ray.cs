// Stands in for UnityEngine.Ray: an origin and a normalized direction.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_origin;
        private Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin
        {
            get { return m_origin; }
        }

        /// <summary>
        /// Read-only here. In Unity, direction can also be set, and it is normalized.
        /// </summary>
        public Vector3 direction
        {
            get { return m_direction; }
        }

        public Vector3 GetPoint(float distance)
        {
            return m_origin + m_direction * distance;
        }
    }
}
