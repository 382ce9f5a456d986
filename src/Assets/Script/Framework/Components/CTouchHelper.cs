/*
 * Forwards touch began, update and end events to the ITouchHelper component on
 * TouchInterfaceObject. The component is looked up again on every event, so the target can change
 * at runtime. TouchInterfaceObject must be set and carry such a component whenever a touch
 * arrives.
 */
using UnityEngine;
using static GEvents;

[ComponentDescription(Name = "Touch Helper Component")]
[RequireComponent(typeof(AutoSubscriber))]
public class CTouchHelper : ComponentBase
{
    public GameObject TouchInterfaceObject;

    [EventHandler]
    private void OnTouchBegan(InputEvents.TouchBegan ev)
    {
        ((ITouchHelper)TouchInterfaceObject.GetComponent(typeof(ITouchHelper))).OnTouchBegan(ev);
    }

    [EventHandler]
    private void OnTouchUpdate(InputEvents.TouchUpdated ev)
    {
        ((ITouchHelper)TouchInterfaceObject.GetComponent(typeof(ITouchHelper))).OnTouchUpdate(ev);
    }

    [EventHandler]
    private void OnTouchEnd(InputEvents.TouchEnded ev)
    {
        ((ITouchHelper)TouchInterfaceObject.GetComponent(typeof(ITouchHelper))).OnTouchEnd(ev);
    }
}
