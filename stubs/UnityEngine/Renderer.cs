// Stand-in for the Unity engine: Renderer, MeshRenderer, LineRenderer (plain data, nothing is drawn).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;

        // Like Unity, a read makes this renderer its own copy of the material.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ReferenceEquals(sharedMaterial.owner, this))
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)", owner = this };
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        // World box of the local mesh bounds (a unit box when there is no mesh).
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Bounds local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                Vector3 c = local.center, e = local.extents;
                Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(transform.TransformPoint(c + corner));
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public float startWidth;
        public float endWidth;

        public void SetVertexCount(int count)
        {
            Array.Resize(ref positions, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    public partial class Component
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }

    public sealed partial class GameObject
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
}
