// Stands in for UnityEngine.Bounds: an axis-aligned box from its centre and size.
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 min
        {
            get { return center - extents; }
        }

        public Vector3 max
        {
            get { return center + extents; }
        }

        /// <summary>Grows the box to hold the other box.</summary>
        public void Encapsulate(Bounds bounds)
        {
            var low = min;
            var high = max;
            var otherLow = bounds.min;
            var otherHigh = bounds.max;
            low = new Vector3(Mathf.Min(low.x, otherLow.x), Mathf.Min(low.y, otherLow.y), Mathf.Min(low.z, otherLow.z));
            high = new Vector3(Mathf.Max(high.x, otherHigh.x), Mathf.Max(high.y, otherHigh.y), Mathf.Max(high.z, otherHigh.z));
            center = (low + high) * 0.5f;
            extents = (high - low) * 0.5f;
        }
    }
}
