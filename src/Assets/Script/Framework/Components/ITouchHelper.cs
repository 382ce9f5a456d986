/// <summary>
/// Receives the begin, update and end events of a touch.
/// </summary>
public interface ITouchHelper
{
    void OnTouchBegan(InputEvents.TouchBegan ev);
    void OnTouchUpdate(InputEvents.TouchUpdated ev);
    void OnTouchEnd(InputEvents.TouchEnded ev);
}
