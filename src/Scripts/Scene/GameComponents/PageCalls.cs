/*
 * Action events that raise a page event by its uid or subscribe a string handler to one.
 */
using System;
using static GEvents;

public static class PageCalls
{
    public class RaiseEvent : ActionEvent<RaiseEvent>
    {
        public string EventUid;
    }

    public class SubscribeToEvent : ActionEvent<SubscribeToEvent>
    {
        public string EventUid;
        public Action<string> Handler;
    }
}
