/*
 * Each frame sets this object's rotation and local scale from a target transform, using
 * EvaluateForTarget. When only one target is listed, that target is used. When several are listed,
 * the target nearest to this object in the XY plane is used. Start records the object's initial
 * position, scale and rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class TransformByPosition : MonoBehaviour
{
    public bool AdjustRotation = true;
    public bool AdjustScaling = true;
    public List<Transform> Targets;

    private Vector3 m_startPosition;
    private Vector2 m_startScale;
    private Quaternion m_startRotation;
    private Transform m_currentTarget;

    private void Start()
    {
        m_startPosition = transform.position;
        m_startScale = new Vector2(transform.localScale.x, transform.localScale.y);
        m_startRotation = transform.rotation;
    }

    private Transform GetNearestTarget()
    {
        // Null targets score float.MaxValue, so any non-null target wins over them; squared length
        // keeps the same ordering without a square root.
        Func<Transform, float> calcDist = (t) =>
        {
            if (t == null)
            {
                return float.MaxValue;
            }

            Vector2 d = MathUtils.V2FromV3(t.position) - MathUtils.V2FromV3(transform.position);

            return d.sqrMagnitude;
        };

        // If every target is null, Targets[0] (null) is returned, and Update returns early on it.
        Transform nearest = Targets[0];
        float minLength = calcDist(nearest);

        for (int i = 1; i < Targets.Count; ++i)
        {
            Transform target = Targets[i];
            float d = calcDist(target);

            // A strict comparison means that on equal distances the earlier target in the list is
            // kept.
            if (d < minLength)
            {
                minLength = d;
                nearest = target;
            }
        }

        return nearest;
    }

    private void Update()
    {
        if (Targets == null || Targets.Count == 0)
        {
            return;
        }

        Quaternion rotation;
        Vector3 scale;

        // A single target skips the distance search entirely.
        if (Targets.Count == 1)
        {
            if (Targets[0] == null)
            {
                return;
            }

            EvaluateForTarget(Targets[0], out rotation, out scale);

            transform.rotation = rotation;
            transform.localScale = scale;
        }
        else
        {
            Transform nearest = GetNearestTarget();
            m_currentTarget = nearest;

            if (m_currentTarget == null)
            {
                return;
            }

            EvaluateForTarget(m_currentTarget, out rotation, out scale);

            transform.rotation = rotation;
            transform.localScale = scale;
        }
    }
}
