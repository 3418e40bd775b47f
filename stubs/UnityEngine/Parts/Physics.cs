// Stand-in for Unity's physics: the Collider, BoxCollider, SphereCollider and Rigidbody components and Physics.CheckSphere (overlap tests only; no solver).
namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Cube = 3 }

    public abstract class Collider : Component
    {
        private bool _enabled = true;
        public bool enabled { get { return _enabled; } }

        /// <summary>Whether the world-space sphere overlaps this collider (touching counts).</summary>
        internal abstract bool Overlaps(Vector3 position, float radius);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; } = new Vector3(0f, 0f, 0f);
        public Vector3 size { get; } = new Vector3(1f, 1f, 1f);

        internal override bool Overlaps(Vector3 position, float radius)
        {
            // The closest point of the box to the sphere centre, found in the box's local space
            // and measured in world units.
            var t = transform;
            var p = t.InverseTransformPoint(position);
            var c = center;
            var h = size * 0.5f;
            var q = new Vector3(Mathf.Clamp(p.x, c.x - Mathf.Abs(h.x), c.x + Mathf.Abs(h.x)),
                                Mathf.Clamp(p.y, c.y - Mathf.Abs(h.y), c.y + Mathf.Abs(h.y)),
                                Mathf.Clamp(p.z, c.z - Mathf.Abs(h.z), c.z + Mathf.Abs(h.z)));
            return (t.TransformPoint(q) - position).sqrMagnitude <= radius * radius;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; } = new Vector3(0f, 0f, 0f);
        public float radius { get; } = 0.5f;

        internal override bool Overlaps(Vector3 position, float radius)
        {
            var t = transform;
            var s = t.lossyScale;
            float r = this.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            float d = r + radius;
            return (t.TransformPoint(center) - position).sqrMagnitude <= d * d;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>True when the sphere overlaps an enabled box or sphere collider of an active
        /// object whose layer is in layerMask.</summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Overlaps(position, radius)) return true;
            }
            return false;
        }
    }
}
