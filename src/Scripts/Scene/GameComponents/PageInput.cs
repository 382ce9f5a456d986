/*
 * Turns touch and mouse events into messages, drag-and-drop and hover calls on picked scene
 * objects. When a touch starts, the picked object is sent Touched. If no drag is running, its
 * IDragSource components are then asked in order for something to drag, and only that touch moves
 * it, at its starting screen depth and grab offset. When that touch ends, the first
 * IDragDestination under the finger that accepts the drag performs it; otherwise the drag is
 * rejected or stopped. With no touch down, mouse moves change the hovered object. EnablePageInput
 * with false limits picking to objects that have an AcquireInputEvents component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static GEvents;

[RequireComponent(typeof(AutoSubscriber))]
public class PageInput : MonoBehaviour
{
    [EventDescription(HandlerRequirement = HandlerRequirementType.NotRequired)]
    public class EnablePageInput : ActionEvent<EnablePageInput>
    {
        public bool Enable;
    }

    bool m_inputEnabled = true;
    /// <summary>
    /// Counts touches that are down; hover only updates at zero, and touch ends never take the
    /// count below zero.
    /// </summary>
    int m_touchesCount;

    IDragSource m_dragSource;
    int m_dragTouchUid;
    float m_dragDepth;
    Vector3 m_dragOffset;

    GameObject m_hovered;
    Vector2 m_mousePosition = new Vector2(-1, -1);

    [EventHandler]
    void HandleEnablePageInput(EnablePageInput ev)
    {
        m_inputEnabled = ev.Enable;
    }

    static IEnumerable<T> Components<T>(GameObject go) where T : class
    {
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is T)
            {
                yield return c as T;
            }
        }
    }

    static bool AcquiresInput(GameObject go)
    {
        foreach (Component c in Components<Component>(go))
        {
            if (c.GetType().IsDefined(typeof(Page.AcquireInputEventsAttribute), true))
            {
                return true;
            }
        }
        return false;
    }

    GameObject Pick(Vector2 position, GameObject ignore)
    {
        return FuncEvent<PickingHelper.PickAtScreen, GameObject>.Call(new PickingHelper.PickAtScreen
        {
            PickAt = position,
            Ignore = ignore == null ? null : new[] { ignore },
            Filter = m_inputEnabled ? null : (Predicate<GameObject>)AcquiresInput
        });
    }

    Vector3 TouchWorldPoint(Vector2 position)
    {
        // Uses the drag depth as the screen-space z, so the point stays on the plane the object
        // started on.
        return Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, m_dragDepth));
    }

    static GameObject SourceObject(IDragSource source)
    {
        // Assumes every drag source is a Component; any other kind raises InvalidCastException.
        return ((Component)source).gameObject;
    }

    [EventHandler]
    void HandleTouchBegan(InputEvents.TouchBegan ev)
    {
        // Counted before picking, so a touch on empty space still pauses hover.
        ++m_touchesCount;

        GameObject touched = Pick(ev.Position, null);
        if (touched == null)
        {
            return;
        }

        touched.SendMessage("Touched", SendMessageOptions.DontRequireReceiver);

        // Only one drag runs at a time; other touches were still sent Touched above.
        if (m_dragSource != null)
        {
            return;
        }

        foreach (IDragSource source in Components<IDragSource>(touched))
        {
            // StartDrag may return a source other than itself; null declines, and the next
            // component is asked.
            if ((m_dragSource = source.StartDrag()) != null)
            {
                break;
            }
        }

        if (m_dragSource != null)
        {
            Transform dragged = SourceObject(m_dragSource).transform;
            m_dragTouchUid = ev.TouchUid;
            m_dragDepth = Camera.main.WorldToScreenPoint(dragged.position).z;
            // An object at (2, 0, 5) grabbed at world point (1.5, 0, 5) keeps an offset of (0.5,
            // 0, 0), so it does not jump to the finger.
            m_dragOffset = dragged.position - TouchWorldPoint(ev.Position);

            SourceObject(m_dragSource).SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
            ActionEvent<InputEvents.DragStarted>.Call(new InputEvents.DragStarted { Position = ev.Position });
        }
    }

    [EventHandler]
    void HandleTouchUpdated(InputEvents.TouchUpdated ev)
    {
        if (m_dragSource != null && ev.TouchUid == m_dragTouchUid)
        {
            SourceObject(m_dragSource).transform.position = TouchWorldPoint(ev.Position) + m_dragOffset;
            ActionEvent<InputEvents.DragUpdated>.Call(new InputEvents.DragUpdated { Position = ev.Position, Delta = ev.Delta });
        }
    }

    [EventHandler]
    void HandleTouchEnded(InputEvents.TouchEnded ev)
    {
        m_touchesCount = Mathf.Max(0, m_touchesCount - 1);

        if (m_dragSource == null || ev.TouchUid != m_dragTouchUid)
        {
            return;
        }

        // Cleared before the drop is resolved, so the callbacks below already see no drag running.
        IDragSource source = m_dragSource;
        m_dragSource = null;
        GameObject sourceObject = SourceObject(source);

        IDragDestination destination = null;
        // The source is ignored here because it now lies under the finger and would be picked
        // itself.
        GameObject target = Pick(ev.Position, sourceObject);
        if (target != null)
        {
            foreach (IDragDestination d in Components<IDragDestination>(target))
            {
                if (d.AcceptDrag(source))
                {
                    destination = d;
                    break;
                }
            }
        }

        // A failed PerformDrag ends the same way as having no destination; DragRejected reaches
        // only IDragSource2 sources whose drop was accepted and then failed.
        if (destination != null && destination.PerformDrag(source))
        {
            source.DragPerformed(destination);
            sourceObject.SendMessage("OnDragPerform", destination, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            if (destination != null && source is IDragSource2)
            {
                ((IDragSource2)source).DragRejected();
            }
            source.DragStoped();
            sourceObject.SendMessage("OnDragStop", SendMessageOptions.DontRequireReceiver);
        }

        ActionEvent<InputEvents.DragFinished>.Call(new InputEvents.DragFinished { Position = ev.Position });
    }

    void SetHovered(GameObject hovered)
    {
        if (hovered == m_hovered)
        {
            return;
        }

        if (m_hovered != null)
        {
            foreach (IScreenMouseInteraction mi in Components<IScreenMouseInteraction>(m_hovered))
            {
                mi.HandleMouseLeave();
            }
        }

        m_hovered = hovered;

        if (m_hovered != null)
        {
            foreach (IScreenMouseInteraction mi in Components<IScreenMouseInteraction>(m_hovered))
            {
                mi.HandleMouseEnter();
            }
        }
    }

    void Update()
    {
        Vector2 mousePosition = Input.mousePosition;
        // A still mouse never picks again, even if objects move under it.
        if (m_touchesCount == 0 && mousePosition != m_mousePosition)
        {
            m_mousePosition = mousePosition;
            SetHovered(Pick(mousePosition, null));
        }
    }
}
