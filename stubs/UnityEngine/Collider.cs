// Stands in for UnityEngine.Collider and its shapes (BoxCollider, SphereCollider, CharacterController)
// and for Rigidbody. A collider is a shape in world space, worked out from its
// transform each time it is asked; Physics tests rays and overlaps against it. Nothing is simulated:
// a Rigidbody only marks its object as one that moves (for trigger and collision messages), and
// CharacterController.Move moves the transform.
namespace UnityEngine
{
    public partial class Component
    {
        /// <summary>The first Collider on this object, or null.</summary>
        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }
    }

    public abstract class Collider : Component
    {
        private bool m_enabled = true;

        /// <summary>A trigger is passed through and only reports overlaps (OnTriggerEnter/Stay/Exit).</summary>
        public bool isTrigger;

        /// <summary>A disabled collider takes part in no ray, overlap or trigger test.</summary>
        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>The world-space box that holds the shape.</summary>
        public abstract Bounds bounds { get; }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            var box = bounds;
            var min = box.min;
            var max = box.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }

        /// <summary>The point of the shape (inside or on it) nearest to the given world point.</summary>
        internal abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>The distance along the ray to where it enters the shape; false when it misses or starts inside.</summary>
        internal abstract bool Intersect(Ray ray, out float distance);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var half = size * 0.5f;
                var result = new Bounds(transform.TransformPoint(center - half), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    var local = center + new Vector3((corner & 1) == 0 ? -half.x : half.x, (corner & 2) == 0 ? -half.y : half.y, (corner & 4) == 0 ? -half.z : half.z);
                    result.Encapsulate(new Bounds(transform.TransformPoint(local), Vector3.zero));
                }
                return result;
            }
        }

        internal override Vector3 ClosestPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            var half = size * 0.5f;
            local = new Vector3(
                Mathf.Clamp(local.x, center.x - Mathf.Abs(half.x), center.x + Mathf.Abs(half.x)),
                Mathf.Clamp(local.y, center.y - Mathf.Abs(half.y), center.y + Mathf.Abs(half.y)),
                Mathf.Clamp(local.z, center.z - Mathf.Abs(half.z), center.z + Mathf.Abs(half.z)));
            return transform.TransformPoint(local);
        }

        /// <summary>The slab test in the box's own space, where the ray keeps its distances along it.</summary>
        internal override bool Intersect(Ray ray, out float distance)
        {
            var origin = transform.InverseTransformPoint(ray.origin);
            var direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            var half = size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
                float c = axis == 0 ? center.x : axis == 1 ? center.y : center.z;
                float h = Mathf.Abs(axis == 0 ? half.x : axis == 1 ? half.y : half.z);
                if (Mathf.Abs(d) < 1E-9f)
                {
                    if (o < c - h || o > c + h)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (c - h - o) / d, t2 = (c + h - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            distance = near;
            return near >= 0f && near <= far;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        private float WorldRadius
        {
            get
            {
                var scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            }
        }

        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); }
        }

        internal override Vector3 ClosestPoint(Vector3 position)
        {
            return Capsule.ClosestPoint(position, transform.TransformPoint(center), transform.TransformPoint(center), WorldRadius);
        }

        internal override bool Intersect(Ray ray, out float distance)
        {
            var world = transform.TransformPoint(center);
            return Capsule.Intersect(ray, world, world, WorldRadius, out distance);
        }
    }

    /// <summary>An upright capsule that the game moves itself with Move.</summary>
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>Moves the transform by the motion (no sliding along walls here).</summary>
        public void Move(Vector3 motion)
        {
            transform.position += motion;
        }

        public override Bounds bounds
        {
            get { return Capsule.Of(this, center, radius, height).Bounds; }
        }

        internal override Vector3 ClosestPoint(Vector3 position)
        {
            var capsule = Capsule.Of(this, center, radius, height);
            return Capsule.ClosestPoint(position, capsule.A, capsule.B, capsule.Radius);
        }

        internal override bool Intersect(Ray ray, out float distance)
        {
            var capsule = Capsule.Of(this, center, radius, height);
            return Capsule.Intersect(ray, capsule.A, capsule.B, capsule.Radius, out distance);
        }
    }

    /// <summary>Marks an object as a moving body: overlaps with it send trigger messages, and OnCollisionEnter when it is not kinematic.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    /// <summary>What OnCollisionEnter gets: the other collider and its object.</summary>
    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; private set; }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }
    }

    /// <summary>A world-space capsule: the segment A-B swept by Radius (a sphere when A equals B).</summary>
    internal struct Capsule
    {
        public Vector3 A;
        public Vector3 B;
        public float Radius;

        /// <summary>An upright capsule: its height scales with the transform's y scale, its radius with the larger of x and z.</summary>
        public static Capsule Of(Component owner, Vector3 center, float radius, float height)
        {
            var transform = owner.transform;
            var scale = transform.lossyScale;
            var middle = transform.TransformPoint(center);
            var axis = transform.rotation * Vector3.up;
            float worldRadius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
            float half = Mathf.Max(height * Mathf.Abs(scale.y) * 0.5f - worldRadius, 0f);
            return new Capsule { A = middle - axis * half, B = middle + axis * half, Radius = worldRadius };
        }

        public Bounds Bounds
        {
            get
            {
                var result = new Bounds(A, Vector3.one * (2f * Radius));
                result.Encapsulate(new Bounds(B, Vector3.one * (2f * Radius)));
                return result;
            }
        }

        public static Vector3 ClosestPoint(Vector3 position, Vector3 a, Vector3 b, float radius)
        {
            var ab = b - a;
            float t = ab.sqrMagnitude < 1E-12f ? 0f : Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude);
            var onAxis = a + ab * t;
            var offset = position - onAxis;
            return offset.magnitude <= radius ? position : onAxis + offset.normalized * radius;
        }

        /// <summary>Where the ray enters the capsule: the side between the ends, else the nearer end's sphere.</summary>
        public static bool Intersect(Ray ray, Vector3 a, Vector3 b, float radius, out float distance)
        {
            distance = 0f;
            var origin = ray.origin;
            var direction = ray.direction;
            var ab = b - a;
            var ao = origin - a;
            float abab = Vector3.Dot(ab, ab), abd = Vector3.Dot(ab, direction), abao = Vector3.Dot(ab, ao);
            float dao = Vector3.Dot(direction, ao), aoao = Vector3.Dot(ao, ao);
            float y = abao;
            if (abab > 1E-12f)
            {
                float qa = abab - abd * abd, qb = abab * dao - abao * abd, qc = abab * aoao - abao * abao - radius * radius * abab;
                float h = qb * qb - qa * qc;
                if (h < 0f)
                {
                    return false;
                }
                if (qa > 1E-12f)
                {
                    float t = (-qb - Mathf.Sqrt(h)) / qa;
                    y = abao + t * abd;
                    if (y > 0f && y < abab)
                    {
                        distance = t;
                        return t >= 0f;
                    }
                }
            }
            var fromEnd = y <= 0f ? ao : origin - b;
            float sb = Vector3.Dot(direction, fromEnd), sc = Vector3.Dot(fromEnd, fromEnd) - radius * radius;
            float sh = sb * sb - sc;
            if (sh < 0f)
            {
                return false;
            }
            distance = -sb - Mathf.Sqrt(sh);
            return distance >= 0f;
        }
    }
}
