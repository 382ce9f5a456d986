/*
 * Takes a touch uid, and on update passes touch data to a callback.
 */
using System;

public interface ITouchMarker
{
    void SetTouchUid(int uid);
    void UpdateInput(Action<TouchData> callback);
}
