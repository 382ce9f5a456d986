/*
 * Per-step move settings read by CSimplePath; a value of zero or less means no override.
 */
using UnityEngine;
using static GEvents;

public class CSimplePathStep : MonoBehaviour
{
    public float OverrideMoveSpeed = -1.0f;
    public float OverrideMoveTime = -1.0f;
}
