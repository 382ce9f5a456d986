/*
 * Connects a VirtualPlane to touch input and to depth-based scaling. On each touch-began event,
 * the handler casts the touch onto the plane. When the hit lands inside the rectangle, it raises a
 * PlaneTouched event carrying the world point and the virtual depth. Each LateUpdate rescales
 * every registered transform from the scale recorded when it was registered, shrinking from
 * MaxScale at depth 0 to MinScale at depth 1. Adding transforms through AddAutoScale records that
 * initial scale.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using static GEvents;

[RequireComponent(typeof(AutoSubscriber))]
public class VirtualPlaneHelper : MonoBehaviour
{
    public VirtualPlane Plane;
    public float MinScale = 0.2f;
    public float MaxScale = 1f;
    public List<Transform> AutoScale = new List<Transform>();

    private Dictionary<Transform, Vector3> m_initialScale = new Dictionary<Transform, Vector3>();
    private VirtualPlane.TouchPlaneResult m_lastResult;

    private void Awake()
    {
        if (Plane == null)
        {
            // When no plane is assigned, any VirtualPlane in the scene is used; with none found,
            // this whole object is deactivated.
            Plane = (VirtualPlane)FindObjectOfType(typeof(VirtualPlane));
        }
           
        if (Plane == null)
        {
            gameObject.SetActiveRecursively(false);
        }

        AutoScale.ForEach((t) =>
        {
            // Duplicate entries in the list record the initial scale once only.
            if (m_initialScale.ContainsKey(t) == false)
            {
                m_initialScale.Add(t, t.localScale);
            }
        });
    }

    private void LateUpdate()
    {
        // Destroyed transforms compare equal to null in Unity, so they are pruned here.
        AutoScale.RemoveAll((t) => t == null);

        AutoScale.ForEach((t) =>
        {
            float parameter = Plane.GetVirtualDepth(t.transform.position);
            // Mathf.Lerp clamps its parameter, so off-plane depths use the end scales; depth 0.5
            // gives Lerp(1, 0.2, 0.5) = 0.6.
            float scale = Mathf.Lerp(MaxScale, MinScale, parameter);

            t.transform.localScale = m_initialScale[t] * scale;
        });
    }

    [EventHandler]
    private void HandleTouchBegan(InputEvents.TouchBegan ev)
    {
        m_lastResult = Plane.TouchPlane(ev.Position);

        if (m_lastResult.InRegion)
        {
            ActionEvent<PlaneTouched>.Call(new PlaneTouched
            {
                PlaneWorldPoint = m_lastResult.WorldPosition,
                VirtualDepth = m_lastResult.VirtualDepth
            });
        }

        // The result is kept only when the ray hit the plane, for the gizmo.
        if (m_lastResult.IsTouched == false)
        {
            m_lastResult = null;
        }
    }

    public void AddAutoScale(Transform t)
    {
        if (AutoScale.Contains(t) == false)
        {
            AutoScale.Add(t);
            m_initialScale.Add(t, t.localScale);
        }
    }

    public void RemoveAutoScale(Transform t)
    {
        if (AutoScale.Remove(t))
        {
            m_initialScale.Remove(t);
        }
    }

    private void OnDrawGizmos()
    {
        if (m_lastResult == null)
        {
            return;
        }

        float d = m_lastResult.VirtualDepth;
        // The radius shrinks with depth: depth 0.5 gives 0.7 × 50 = 35, while depth 0.2 or less,
        // including the -1 used outside the rectangle, gives the full 50.
        float r01 = Mathf.Clamp01(1f - d + 0.2f);
        float maxRad = 50f;

        Gizmos.color = m_lastResult.InRegion ? Color.green : Color.red;
        Gizmos.DrawWireSphere(m_lastResult.WorldPosition, r01 * maxRad);
    }

    [EventDescription(HandlerRequirement = HandlerRequirementType.NotRequired)]
    public class PlaneTouched : ActionEvent<PlaneTouched>
    {
        public Vector3 PlaneWorldPoint;
        public float VirtualDepth;
    }
}
