// Stand-in for the Unity engine: Physics raycasts, RaycastHit, LayerMask and the per-frame trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Engine.FindComponents<Collider>())
            {
                RaycastHit hit;
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Hit(ray, distance, out hit))
                {
                    hits.Add(hit);
                }
            }
            // Hits come back sorted nearest first, whereas Unity's RaycastAll returns them in no
            // guaranteed order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }

    public struct LayerMask
    {
        internal static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        }
    }

    public static partial class Engine
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // The project's own layer names (Unity's tag manager), e.g. SetLayerName(8, "Gui 2D").
        public static void SetLayerName(int layer, string name)
        {
            LayerMask.names[layer] = name;
        }

        static bool Has(HashSet<(Collider, Collider)> pairs, Collider a, Collider b)
        {
            return pairs.Contains((a, b)) || pairs.Contains((b, a));
        }

        static void Send(string message, Collider a, Collider b)
        {
            if (!a.Live || !b.Live) return;
            a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
        }

        // Pairs of live colliders whose world bounds overlap, at least one of them a trigger; Stay every step, Enter first.
        static partial void PhysicsStep()
        {
            List<Collider> all = new List<Collider>();
            List<Bounds> boxes = new List<Bounds>();
            foreach (Collider c in FindComponents<Collider>())
            {
                if (c.Live)
                {
                    all.Add(c);
                    boxes.Add(c.bounds);
                }
            }
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
            {
                if (!all[i].isTrigger) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    if (j == i || (all[j].isTrigger && j < i) || all[j].gameObject == all[i].gameObject) continue;
                    // Overlap is tested on the world-space axis-aligned bounds only, and neither
                    // collider needs a Rigidbody, whereas Unity tests the real collider shapes and
                    // sends trigger messages only when one of the pair has a Rigidbody.
                    if (boxes[i].Intersects(boxes[j]))
                    {
                        now.Add((all[i], all[j]));
                    }
                }
            }
            HashSet<(Collider, Collider)> before = touching;
            touching = now;
            foreach ((Collider a, Collider b) in now)
            {
                if (!Has(before, a, b)) Send("OnTriggerEnter", a, b);
                Send("OnTriggerStay", a, b);
            }
            foreach ((Collider a, Collider b) in before)
            {
                if (!Has(now, a, b))
                {
                    Send("OnTriggerExit", a, b);
                }
            }
        }
    }
}
