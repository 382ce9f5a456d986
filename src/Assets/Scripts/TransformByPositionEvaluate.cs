using UnityEngine;

public partial class TransformByPosition
{
    // Rotation and scale go from the start values to the target's as the object comes from its start position
    // to the target (in the XY plane); what isn't adjusted stays as it is.
    private void EvaluateForTarget(Transform target, out Quaternion rotation, out Vector3 scale)
    {
        Vector2 targetPos = MathUtils.V2FromV3(target.position);
        float startDist = (targetPos - MathUtils.V2FromV3(m_startPosition)).magnitude;
        float dist = (targetPos - MathUtils.V2FromV3(transform.position)).magnitude;
        float t = startDist > 0.0f ? Mathf.Clamp01(1.0f - dist / startDist) : 1.0f;

        rotation = AdjustRotation ? Quaternion.Slerp(m_startRotation, target.rotation, t) : transform.rotation;

        scale = transform.localScale;
        if (AdjustScaling)
        {
            Vector2 s = Vector2.Lerp(m_startScale, new Vector2(target.localScale.x, target.localScale.y), t);
            scale = new Vector3(s.x, s.y, scale.z);
        }
    }
}
