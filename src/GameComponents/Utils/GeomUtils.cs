/*
 * Builds meshes in the XY plane centred on the origin: a quad returned as a finished Mesh, and a
 * disc returned as MeshData so its arrays can still be changed before MakeMesh turns them into a
 * Mesh.
 */
using UnityEngine;

public static class GeomUtils
{
    public class MeshData
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triIndices;

        public Mesh MakeMesh()
        {
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triIndices;
            return mesh;
        }
    }

    public static Mesh CreatePlaneMesh(float width, float height)
    {
        float x = width / 2.0f;
        float y = height / 2.0f;
        MeshData data = new MeshData();
        // Width 2 and height 4 give corners at (±1, ±2); the order bottom-left, top-left,
        // top-right runs clockwise seen from negative z, the side Unity renders.
        data.vertices = new Vector3[] { new Vector3(-x, -y, 0), new Vector3(-x, y, 0), new Vector3(x, y, 0), new Vector3(x, -y, 0) };
        data.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        data.triIndices = new int[] { 0, 1, 2, 0, 2, 3 };
        return data.MakeMesh();
    }

    // A fan around the centre, starting at the top and going clockwise.
    public static MeshData CreateDiscXYMeshData(float radius, int segments)
    {
        MeshData data = new MeshData();
        // The centre plus segments + 1 rim points: the last rim point repeats the first angle, so
        // the closing triangle has its own vertex. With segments 4 the rim sits at 90, 0, -90,
        // -180 and -270 degrees and the triangles are (0,1,2), (0,2,3), (0,3,4), (0,4,5).
        data.vertices = new Vector3[segments + 2];
        data.uv = new Vector2[segments + 2];
        data.triIndices = new int[segments * 3];
        // Vertex 0 is left at its default zero, the centre; the UVs map radius 1 to 0.5 around
        // (0.5, 0.5).
        data.uv[0] = new Vector2(0.5f, 0.5f);
        for (int i = 0; i <= segments; ++i)
        {
            float angle = Mathf.PI / 2.0f - 2.0f * Mathf.PI * i / segments;
            Vector2 dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            data.vertices[i + 1] = new Vector3(dir.x * radius, dir.y * radius, 0);
            data.uv[i + 1] = new Vector2(0.5f + dir.x * 0.5f, 0.5f + dir.y * 0.5f);
            if (i < segments)
            {
                data.triIndices[i * 3] = 0;
                data.triIndices[i * 3 + 1] = i + 1;
                data.triIndices[i * 3 + 2] = i + 2;
            }
        }
        return data;
    }
}
