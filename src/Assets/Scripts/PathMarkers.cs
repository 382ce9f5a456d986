/*
 * Draws an editor gizmo of the WayPoints path with a sphere at each point; nothing is drawn when
 * DrawInEditor is off, there are fewer than two points, or any point is unassigned.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathMarkers : MonoBehaviour
{
    public Color PathColor = Color.green;
    public Color PointColor = Color.red;

    public bool DrawInEditor = true;

    public List<Transform> WayPoints = new List<Transform>();

    void OnDrawGizmos()
    {
        if (WayPoints.Count < 2 || DrawInEditor == false)
            return;

        foreach (var point in WayPoints)
        {
            // One null point cancels the whole drawing, not just that point.
            if (point == null)
                return;
        }

        iTween.DrawPathGizmos(WayPoints.ToArray(), PathColor);

        Gizmos.color = PointColor;
        WayPoints.ForEach(wp => Gizmos.DrawWireSphere(wp.position, 20));
    }
}
