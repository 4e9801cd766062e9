// Stands in for UnityEngine.Physics and RaycastHit: rays and sphere overlaps tested against the shapes
// of the active, enabled colliders (Collider.cs), and, each fixed step, the trigger and collision
// messages from plain overlap tests: a pair reports when one of the two moves (has a Rigidbody or is a
// CharacterController); OnTriggerEnter/Stay/Exit when either is a trigger, OnCollisionEnter when
// neither is and a non-kinematic Rigidbody is involved. Nothing falls or bounces.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>Every layer but "Ignore Raycast".</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        private static Dictionary<(Collider, Collider), bool> s_contacts = new Dictionary<(Collider, Collider), bool>(new PairComparer());

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(ray, out hit, maxDistance, layerMask);
        }

        /// <summary>The nearest collider the ray enters within maxDistance on the masked layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        /// <summary>Every collider the ray enters within maxDistance on the masked layers, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Colliders(layerMask))
            {
                float distance;
                if (collider.Intersect(ray, out distance) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { m_collider = collider, m_point = ray.GetPoint(distance), m_distance = distance });
                }
            }
            hits.Sort((a, b) => a.m_distance.CompareTo(b.m_distance));
            return hits.ToArray();
        }

        /// <summary>The colliders on the masked layers that reach into the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var found = new List<Collider>();
            foreach (var collider in Colliders(layerMask))
            {
                if ((collider.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    found.Add(collider);
                }
            }
            return found.ToArray();
        }

        private static List<Collider> Colliders(int layerMask)
        {
            var colliders = new List<Collider>();
            foreach (Collider collider in EngineLoop.FindAll(typeof(Collider)))
            {
                if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    colliders.Add(collider);
                }
            }
            return colliders;
        }

        /// <summary>The fixed step (after FixedUpdate): finds the overlapping pairs and sends their Enter, Stay and Exit messages.</summary>
        internal static void Step()
        {
            var colliders = Colliders(AllLayers);
            var bodies = new Dictionary<Collider, Rigidbody>();
            foreach (var collider in colliders)
            {
                bodies[collider] = collider.attachedRigidbody;
            }
            var contacts = new Dictionary<(Collider, Collider), bool>(new PairComparer());
            for (int i = 0; i < colliders.Count; i++)
            {
                var a = colliders[i];
                bool aMoves = !(bodies[a] is null) || a is CharacterController;
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var b = colliders[j];
                    bool bMoves = !(bodies[b] is null) || b is CharacterController;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!(aMoves || bMoves) || ReferenceEquals(a.gameObject, b.gameObject) || (!(bodies[a] is null) && ReferenceEquals(bodies[a], bodies[b])))
                    {
                        continue;
                    }
                    if (!trigger && !(!(bodies[a] is null) && !bodies[a].isKinematic) && !(!(bodies[b] is null) && !bodies[b].isKinematic))
                    {
                        continue;
                    }
                    if (Overlaps(a, b))
                    {
                        contacts[(a, b)] = trigger;
                    }
                }
            }
            var previous = s_contacts;
            s_contacts = contacts;
            foreach (var contact in contacts)
            {
                bool stays = previous.ContainsKey(contact.Key);
                if (contact.Value)
                {
                    SendPair(contact.Key, stays ? "OnTriggerStay" : "OnTriggerEnter", true);
                }
                else if (!stays)
                {
                    SendPair(contact.Key, "OnCollisionEnter", false);
                }
            }
            foreach (var contact in previous)
            {
                var pair = contact.Key;
                if (contact.Value && !contacts.ContainsKey(pair) && pair.Item1 && pair.Item2 && pair.Item1.enabled && pair.Item2.enabled
                    && pair.Item1.gameObject.activeInHierarchy && pair.Item2.gameObject.activeInHierarchy)
                {
                    SendPair(pair, "OnTriggerExit", true);
                }
            }
        }

        /// <summary>Sends the message to each collider's object (and its body's, when that is another object) about the other collider.</summary>
        private static void SendPair((Collider, Collider) pair, string message, bool trigger)
        {
            Send(pair.Item1, pair.Item2, message, trigger);
            Send(pair.Item2, pair.Item1, message, trigger);
        }

        private static void Send(Collider to, Collider other, string message, bool trigger)
        {
            if (!to || !other)
            {
                return;
            }
            object value = trigger ? (object)other : new Collision(other);
            to.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            var body = to.attachedRigidbody;
            if (!(body is null) && !ReferenceEquals(body.gameObject, to.gameObject))
            {
                body.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Whether two convex shapes share a point: after a bounds check, the nearest points of each
        /// on the other are taken in turn, which meet when the shapes overlap and settle apart when not.
        /// </summary>
        private static bool Overlaps(Collider a, Collider b)
        {
            var boundsA = a.bounds;
            var boundsB = b.bounds;
            if (boundsA.min.x > boundsB.max.x || boundsB.min.x > boundsA.max.x || boundsA.min.y > boundsB.max.y
                || boundsB.min.y > boundsA.max.y || boundsA.min.z > boundsB.max.z || boundsB.min.z > boundsA.max.z)
            {
                return false;
            }
            var point = boundsB.center;
            for (int i = 0; i < 32; i++)
            {
                var onA = a.ClosestPoint(point);
                var onB = b.ClosestPoint(onA);
                if ((onA - onB).sqrMagnitude < 1E-6f)
                {
                    return true;
                }
                if ((onB - point).sqrMagnitude < 1E-10f)
                {
                    return false;
                }
                point = onB;
            }
            return false;
        }

        internal static void Reset()
        {
            s_contacts.Clear();
        }

        /// <summary>Compares pairs by the colliders' identity, in either order.</summary>
        private sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y)
            {
                return (ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2)) || (ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1));
            }

            public int GetHashCode((Collider, Collider) pair)
            {
                return RuntimeHelpers.GetHashCode(pair.Item1) ^ RuntimeHelpers.GetHashCode(pair.Item2);
            }
        }
    }

    /// <summary>What a raycast hit: the collider, the point where the ray entered it and how far along the ray.</summary>
    public struct RaycastHit
    {
        internal Collider m_collider;
        internal Vector3 m_point;
        internal float m_distance;

        public Collider collider
        {
            get { return m_collider; }
        }

        public Vector3 point
        {
            get { return m_point; }
        }

        /// <summary>The transform of the hit collider's Rigidbody, or of the collider itself when it has none.</summary>
        public Transform transform
        {
            get
            {
                if (m_collider is null)
                {
                    return null;
                }
                var body = m_collider.attachedRigidbody;
                return body is null ? m_collider.transform : body.transform;
            }
        }
    }
}
