/*
 * Moves a transform along a list of waypoint transforms with iTween, optionally turning it to face
 * its direction of travel and calling back when the walk completes. StartWalk builds the iTween
 * parameter table and names this object as the target of the update and completion messages. When
 * orientation is on, UpdateWalk runs every tween step, compares the walker's XY position with the
 * last recorded one, and aligns the chosen axis with that motion. Start records the initial
 * position before the first walk, so the first step measures from the real starting point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathWalker : MonoBehaviour
{
    public enum OrientType { ByRight, ByUp }

    public Transform Walker;
    public Color PathColor = Color.green;
    public Color PointColor = Color.red;
    public bool DrawInEditor = true;
    public float Speed = 1;
    public OrientType OrientBy = OrientType.ByRight;
    public bool MoveToPath;
    public bool OrientToPath = true;
    public bool WalkOnStart = true;
    public List<Transform> WayPoints = new List<Transform>();
    public iTween.LoopType LoopType = iTween.LoopType.loop;

    private Vector2 m_oldPosition;
    private System.Action m_doneCallback;

    private void Awake()
    {
        if (Walker == null)
        {
            // Falls back to this object's own transform when no walker is assigned.
            Walker = transform;
        }
    }

    private void Start()
    {
        m_oldPosition = new Vector2(Walker.position.x, Walker.position.y);

        if (WalkOnStart)
        {
            StartWalk(null);
        }
    }

    public void StartWalk(System.Action doneCallback)
    {
        m_doneCallback = doneCallback;

        // iTween calls the update and completion methods by name on this object, so the strings
        // "UpdateWalk" and "DoneWalk" below must match those method names.
        Hashtable iTweenParams = Utils.Hash
        (
            "path", WayPoints.ToArray(),
            "speed", Speed,
            "easetype", "linear",
            "looptype", LoopType,
            "movetopath", MoveToPath
        );

        if (OrientToPath)
        {
            iTweenParams.Add("onupdate", "UpdateWalk");
            iTweenParams.Add("onupdatetarget", gameObject);
        }

        if (doneCallback != null)
        {
            iTweenParams.Add("oncomplete", "DoneWalk");
            iTweenParams.Add("oncompletetarget", gameObject);
        }

        iTween.MoveTo(Walker.gameObject, iTweenParams);
    }

    private void UpdateWalk()
    {
        Vector2 newPosition = new Vector2(Walker.position.x, Walker.position.y);
        Vector2 dir = newPosition - m_oldPosition;

        // A zero step is skipped, so a paused walker keeps its last orientation instead of being
        // aligned to a zero vector.
        if (dir.magnitude > 0)
        {
            m_oldPosition = newPosition;

            switch (OrientBy)
            {
                case OrientType.ByRight: Walker.right = dir; break;
                case OrientType.ByUp: Walker.up = dir; break;
            }
        }
    }

    private void DoneWalk()
    {
        if (m_doneCallback != null)
        {
            // The field is cleared before the call, so a callback that starts a new walk keeps the
            // callback it stores.
            System.Action callback = m_doneCallback;
            m_doneCallback = null;

            callback();
        }
    }

    private void OnDrawGizmos()
    {
        if (WayPoints.Count < 2 || DrawInEditor == false)
        {
            return;
        }

        // A single null waypoint suppresses all drawing, because both the path gizmo and
        // wp.position need every entry.
        foreach (Transform wp in WayPoints)
        {
            if (wp == null)
            {
                return;
            }
        }

        iTween.DrawPathGizmos(WayPoints.ToArray(), PathColor);

        Gizmos.color = PointColor;
        // Each waypoint gets a wire sphere of radius 20 world units.
        WayPoints.ForEach((wp) => Gizmos.DrawWireSphere(wp.position, 20));
    }
}
