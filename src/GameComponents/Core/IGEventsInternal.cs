/*
 * Internal event-bus operations: typed invoke with result, scene close, coroutine-prepared async
 * events, unsubscribe by Guid list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public interface IGEventsInternal
{
    Result InvokeEvent<XEvent, Result>(XEvent param);
    void CloseScene();
    IEnumerator PrepareAsyncEvent<XEvent>(XEvent param, Action<XEvent> callback);
    void Unsubscribe(IList<Guid> entriesId);
}
