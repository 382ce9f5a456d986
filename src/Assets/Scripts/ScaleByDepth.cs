/*
 * Each frame shrinks the listed transforms in X and Y as their world z rises from MinZ to MaxZ,
 * leaving z scale at 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScaleByDepth : MonoBehaviour
{
    public List<Transform> ControlledTransform;
    public float MinScale = 0.25f;
    public float MaxScale = 1f;
    public float MinZ;
    public float MaxZ = 100f;

    private void Update()
    {
        ControlledTransform.ForEach((t) =>
        {
            float parameter = Mathf.Clamp01((t.transform.position.z - MinZ) / (MaxZ - MinZ));
            // The parameter is inverted so nearer means larger; with MinZ 0, MaxZ 100 and z 50,
            // the parameter is 0.5 and the scale is Lerp(0.25, 1, 0.5) = 0.625.
            float scale = Mathf.Lerp(MinScale, MaxScale, 1f - parameter);

            t.localScale = new Vector3(scale, scale, 1f);
        });
    }
}
