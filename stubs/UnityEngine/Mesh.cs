// Stand-in for the Unity engine: Mesh and MeshFilter (mesh data only).

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];

        /// <summary>
        /// These are plain fields, so editing an array read from them changes the mesh, whereas
        /// Unity's getters return copies. Triangle indices are not checked against the vertex
        /// count.
        /// </summary>
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;
        internal Object owner;

        public Mesh()
        {
            name = "";
        }

        public int vertexCount { get { return m_vertices.Length; } }

        // Setting the vertices recomputes the bounds, as in Unity.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        // Unity 4's old name of the second UV set.
        public Vector2[] uv1 { get { return uv2; } }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
            normals = new Vector3[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.name = name + " Instance";
            m.m_vertices = (Vector3[])m_vertices.Clone();
            m.triangles = (int[])triangles.Clone();
            m.uv = (Vector2[])uv.Clone();
            m.uv2 = (Vector2[])uv2.Clone();
            m.colors = (Color[])colors.Clone();
            m.normals = (Vector3[])normals.Clone();
            m.bounds = bounds;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;

        // Like Unity: a read makes the filter its own copy of the mesh (an empty one when there is none).
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null || !ReferenceEquals(sharedMesh.owner, this))
                {
                    sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
                    sharedMesh.owner = this;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
