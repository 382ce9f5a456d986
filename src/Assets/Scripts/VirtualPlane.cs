/*
 * Defines a rectangular plane through this object's position, with local up as its normal,
 * PlaneWidth along local x and PlaneLength along local z. It converts between screen touches,
 * world points and normalized plane coordinates, where x runs 0..1 across the width and y runs
 * 0..1 along the length. That length coordinate is also reported as the virtual depth. TouchPlane
 * casts a ray from the camera's near plane along world +z, ProjectTransform drops a transform onto
 * the plane along an axis, and the editor grid is drawn in the plane's rotated frame.
 */
using UnityEngine;

public class VirtualPlane : MonoBehaviour
{
    [System.Serializable]
    public class EditorSettigs
    {
        public bool Draw = true;
        public Color Color = Color.white;
        public float CellSize = 25;
    }

    public class TouchPlaneResult
    {
        public bool IsTouched;
        public bool InRegion;
        public Vector3 WorldPosition;
        public Vector2 NormalizedPosition;
        public Ray TouchRay;
        public float VirtualDepth;
    }

    public EditorSettigs EditorSetup = new EditorSettigs();
    public float PlaneWidth = 1000f;
    public float PlaneLength = 1000f;

    public Plane TouchingPlane
    {
        get
        {
            // A new Plane is made on each access, so it always follows the current transform.
            return new Plane(transform.up, transform.position);
        }
    }

    public TouchPlaneResult TouchPlane(Vector2 screenPos)
    {
        Camera cam = Camera.main;
        Vector3 touchPos = screenPos;
        // The z value is the distance from the camera that ScreenToWorldPoint uses, which places
        // the point on the near clip plane.
        touchPos.z = cam.nearClipPlane;

        Vector3 touchWorldPos = cam.ScreenToWorldPoint(touchPos);
        // The ray always points along world +z, whatever the camera's orientation.
        Vector3 v = Vector3.forward;

        Ray ray = new Ray(touchWorldPos, v);
        TouchPlaneResult result = new TouchPlaneResult
        {
            TouchRay = ray,
            VirtualDepth = -1f
        };

        float dist;
        // Raycast fails when the ray is parallel to the plane or the plane lies behind the ray's
        // origin; IsTouched then stays false and VirtualDepth keeps its initial -1.
        result.IsTouched = TouchingPlane.Raycast(ray, out dist);

        if (result.IsTouched)
        {
            result.WorldPosition = touchWorldPos + v * dist;

            Vector3 localPosition = transform.worldToLocalMatrix.MultiplyPoint(result.WorldPosition);

            // The check uses the local position, which is the plane's centre at the origin; each
            // half size bounds one axis, and local y is ignored.
            result.InRegion = Mathf.Abs(localPosition.x) <= PlaneWidth / 2f && Mathf.Abs(localPosition.z) <= PlaneLength / 2f;
            if (result.InRegion)
            {
                // With PlaneLength 1000, a local z of -500 gives depth 0, 0 gives 0.5 and 500
                // gives 1.
                result.VirtualDepth = (localPosition.z + PlaneLength / 2f) / (PlaneLength);
                result.NormalizedPosition = new Vector2
                (
                    (localPosition.x + PlaneWidth / 2f) / PlaneWidth,
                    result.VirtualDepth
                );
            }
            else
            {
                // A value of -1 marks a hit outside the rectangle.
                result.VirtualDepth = -1;
                result.NormalizedPosition = new Vector2(-1f, -1f);
            }
        }

        return result;
    }

    public Vector3 NormalizedToWorldPoint(Vector2 point)
    {
        // This reduces to point - 0.5, mapping 0..1 onto -0.5..0.5; for example (1, 0) becomes
        // local (+width/2, 0, -length/2), which is the inverse of WorldToNormalizedPoint.
        Vector2 p = (point * 2f - Vector2.one) * 0.5f;
        Vector3 localVector = new Vector3(p.x * PlaneWidth, 0f, p.y * PlaneLength);

        return transform.localToWorldMatrix.MultiplyPoint(localVector);
    }

    public Vector2 WorldToNormalizedPoint(Vector3 worldPoint)
    {
        Vector3 localPoint = transform.worldToLocalMatrix.MultiplyPoint(worldPoint);

        // Here u is the length axis (local z) and v is the width axis (local x), so the result's x
        // comes from v.
        float u = localPoint.z;
        float v = localPoint.x;

        float halfLength = PlaneLength / 2f;
        float halfWidth = PlaneWidth / 2f;

        return new Vector2((v + halfWidth) / PlaneWidth, (u + halfLength) / PlaneLength);
    }

    public float GetVirtualDepth(Vector3 planeWorldPoint)
    {
        Vector3 localPoint = transform.worldToLocalMatrix.MultiplyPoint(planeWorldPoint);

        float u = localPoint.z;
        float halfLength = PlaneLength / 2f;

        // The result is not clamped, so points beyond the plane's ends give values below 0 or
        // above 1.
        return (u + halfLength) / PlaneLength;
    }

    public bool ProjectTransformXY(Transform t, out Vector3 pointOnPlane)
    {
        // The XY variant projects along the transform's forward axis, and the XZ variant along its
        // up axis.
        return ProjectTransform(t, t.forward, out pointOnPlane);
    }

    public bool ProjectTransformXZ(Transform t, out Vector3 pointOnPlane)
    {
        return ProjectTransform(t, t.up, out pointOnPlane);
    }

    public bool ProjectTransform(Transform t, Vector3 vec, out Vector3 pointOnPlane)
    {
        pointOnPlane = Vector3.zero;

        Plane touchPlane = TouchingPlane;

        Vector3 pos = t.position;
        Vector3 v1 = vec;
        Vector3 v2 = -vec;

        float d1 = 0;
        float d2 = 0;
        // Plane.Raycast only reports hits in front of the ray, so both directions are tried.
        bool b1 = touchPlane.Raycast(new Ray(pos, v1), out d1);
        bool b2 = touchPlane.Raycast(new Ray(pos, v2), out d2);

        if (b1 == false && b2 == false)
        {
            return false;
        }

        float d = 0;
        Vector3 v;

        if (b2 == false)
        {
            d = d1;
            v = v1;
        }
        else if (b1 == false)
        {
            d = d2;
            v = v2;
        }
        else
        {
            // The nearer hit wins; on equal distances the -vec direction is used.
            if (d1 < d2)
            {
                d = d1;
                v = v1;
            }
            else
            {
                d = d2;
                v = v2;
            }
        }

        pointOnPlane = pos + v * d;

        return true;
    }

    public static void DrawPlaneGrid(VirtualPlane plane, System.Action<Vector3, Vector3> drawLine)
    {
        VirtualPlane.EditorSettigs settings = plane.EditorSetup;

        // CeilToInt makes the grid cover the whole plane; width 1010 with cell 25 gives 41 cells,
        // so the last line at x = 520 lies past the edge at 505.
        int k = Mathf.CeilToInt(plane.PlaneWidth / settings.CellSize);
        int n = Mathf.CeilToInt(plane.PlaneLength / settings.CellSize);
        float minX = -plane.PlaneWidth / 2f;
        float maxX = plane.PlaneWidth / 2f;
        float minZ = -plane.PlaneLength / 2f;
        float maxZ = plane.PlaneLength / 2f;

        float z = minZ;
        for (int i = 0; i <= n; i++)
        {
            drawLine(
                new Vector3(minX, 0, z),
                new Vector3(maxX, 0, z)
            );

            z += settings.CellSize;
        }

        float x = minX;
        for (int i = 0; i <= k; i++)
        {
            drawLine(
                new Vector3(x, 0, minZ),
                new Vector3(x, 0, maxZ)
            );

            x += settings.CellSize;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = EditorSetup.Color;
        // The matrix has unit scale, so the grid is drawn in unscaled local units.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        DrawPlaneGrid(this, (p1, p2) => { Gizmos.DrawLine(p1, p2); });
    }
}
