// Stand-in for the Unity engine: Collider and its shapes (world bounds as an axis-aligned box, no physics engine).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        internal bool Live { get { return this != null && enabled && gameObject.activeInHierarchy; } }

        internal Vector3 ToWorld(Vector3 local)
        {
            Vector3 s = transform.lossyScale;
            return transform.position + transform.rotation * new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
        }

        internal Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            Bounds b = new Bounds(ToWorld(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(ToWorld(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }

        internal float MaxScale(int skipAxis)
        {
            Vector3 s = transform.lossyScale;
            float m = 0;
            if (skipAxis != 0) m = Math.Max(m, Math.Abs(s.x));
            if (skipAxis != 1) m = Math.Max(m, Math.Abs(s.y));
            if (skipAxis != 2) m = Math.Max(m, Math.Abs(s.z));
            return m;
        }

        static float Axis(Vector3 v, int i)
        {
            return i == 0 ? v.x : i == 1 ? v.y : v.z;
        }

        // Slab test of the ray against the world bounds; a ray starting inside the collider does not hit it.
        internal bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // Tests against the axis-aligned world bounds, so a rotated box or a capsule is hit
            // anywhere inside its enclosing box, unlike Unity's exact shape test.
            Bounds b = bounds;
            Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = Axis(o, i), di = Axis(d, i), lo = Axis(min, i), hi = Axis(max, i);
                if (di == 0)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > near) { near = t1; axis = i; }
                far = Math.Min(far, t2);
            }
            if (near > far || near < 0 || near > maxDistance) return false;
            float sign = Axis(d, axis) > 0 ? -1 : 1;
            hit = new RaycastHit
            {
                collider = this,
                distance = near,
                point = o + d * near,
                normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0)
            };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds()
        {
            return WorldBox(center, size);
        }
    }

    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// Read-only here and always zero, whereas Unity lets center be set.
        /// </summary>
        public Vector3 center { get; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;

        internal override Bounds WorldBounds()
        {
            float half = Math.Max(0, height * 0.5f - radius);
            Vector3 a = new Vector3(direction == 0 ? half : 0, direction == 1 ? half : 0, direction == 2 ? half : 0);
            Vector3 s = Vector3.one * (2 * radius * MaxScale(direction));
            Bounds b = new Bounds(ToWorld(center + a), s);
            b.Encapsulate(new Bounds(ToWorld(center - a), s));
            return b;
        }
    }

    public partial class Component
    {
        public Collider collider { get { return GetComponent<Collider>(); } }
    }

    public sealed partial class GameObject
    {
        public Collider collider { get { return GetComponent<Collider>(); } }
    }
}
