/*
 * Marks a 2D point offset from this transform in world x and y, which CSimplePath uses as a step's
 * target. When selected, it draws the point as a circled cross in the editor. It also outlines a
 * parent's box collider in green and can draw every other offset under that parent.
 */
using UnityEngine;

public class LocalOffset : MonoBehaviour
{
    public Vector2 WorldPosition
    {
        get
        {
            // E.g. a transform at (100, 50, 3) with Offset (10, -5) gives (110, 45); z is dropped.
            return new Vector2(transform.position.x, transform.position.y) + Offset;
        }
    }

    public bool DisplayAllOffsetsOnParent = false;
    public Vector2 Offset = Vector2.zero;
    public Color GizmoColor = Color.white;

    static void DrawGizmo(LocalOffset offset)
    {
        Vector2 worldPos = offset.WorldPosition;

        Gizmos.color = offset.GizmoColor;
        Gizmos.DrawWireSphere(worldPos, 10);

        float size = 15;
        // Arms reach 15 units each way at the transform's own z, because WorldPosition carries no
        // z.
        Gizmos.DrawLine(new Vector3(worldPos.x - size, worldPos.y, offset.transform.position.z), new Vector3(worldPos.x + size, worldPos.y, offset.transform.position.z));
        Gizmos.DrawLine(new Vector3(worldPos.x, worldPos.y - size, offset.transform.position.z), new Vector3(worldPos.x, worldPos.y + size, offset.transform.position.z));
    }

    void OnDrawGizmosSelected()
    {
        DrawGizmo(this);

        Transform parent = transform.parent;
        if (parent != null)
        {
            Gizmos.color = Color.green;
            if (parent.collider != null)
            {
                BoxCollider box = parent.collider as BoxCollider;
                if (box != null)
                {
                    // The matrix is reset afterwards so later gizmos are not drawn in the box's
                    // frame.
                    Gizmos.matrix = Matrix4x4.TRS(box.bounds.center, parent.rotation, Vector3.one);
                    Gizmos.DrawWireCube(Vector3.one, box.size);
                    Gizmos.matrix = Matrix4x4.identity;
                }
            }

            if (DisplayAllOffsetsOnParent)
            {
                // GetComponentsInChildren also returns deeper descendants, not only direct
                // children of the parent.
                foreach (LocalOffset o in parent.gameObject.GetComponentsInChildren<LocalOffset>())
                {
                    if (o != this)
                        DrawGizmo(o);
                }
            }
        }
    }
}
