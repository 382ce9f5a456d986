/*
 * Raises a page-level RaiseEvent through GEvents carrying the configured EventUid; the sender
 * object is not used.
 */
using UnityEngine;

[ComponentDescription(Name = "Page Event")]
public class ActionPageEvent : ActionBase
{
    public string EventUid = string.Empty;
    protected override void DoActionImpl(GameObject sender)
    {
        GEvents.ActionEvent<PageCalls.RaiseEvent>.Call(new PageCalls.RaiseEvent
        {
            EventUid = EventUid
        });
    }
}
