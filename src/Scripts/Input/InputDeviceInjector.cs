/*
 * Turns a single TouchMarker into device input. Each update forwards the marker's touch data and
 * remembers its last state and position. If the marker is released mid-touch, an Ended touch at
 * the last position is raised to close it.
 */
using UnityEngine;

/// <summary>
/// Custom touch input tracker, can handle single touch input.
/// <see cref="TouchMarker"/>
/// </summary>
public class InputDeviceInjector : TouchController.InputDevice
{ 
    public const int DefaultTouchUid = 1600;

    private TouchMarker m_touch0;
    private Vector2 m_lastPosition;
    private TouchState m_lastState = TouchState.Ended;

    /// <summary>
    /// Method called by TouchController each frame for active devices
    /// </summary>
    public override void UpdateState()
    {
        if (m_touch0 != null)
        {
            ((ITouchMarker)m_touch0).UpdateInput( (touchData) => 
                { 
                    RaiseInput( new [] { touchData, }); 

                    m_lastState = touchData.State;
                    m_lastPosition = touchData.Position;
                });
        }
        else if (m_lastState != TouchState.Ended)
        {
            m_lastState = TouchState.Ended;
            var t = new TouchData() 
                        { 
                            Position = m_lastPosition, 
                            State = TouchState.Ended,
                            DeltaPosition = Vector2.zero,
                            Uid = InputDeviceInjector.DefaultTouchUid, 
                        };
            RaiseInput( new [] { t, }); 
        }
    }

    public TouchMarker CreateTouchMarker()
    {
        TouchMarker ret = null;
        // Only one marker can exist at a time; a second request logs an error and returns null.
        if (m_touch0 != null)
        {
            Debug.LogError("Currently supported only single touch marker, release previous TouchMarker through calling TouchMarker.Release()");
        }
        else
        {
            // The release callback clears m_touch0. That lets a new marker be created and makes
            // UpdateState raise the closing Ended touch.
            m_touch0 = new TouchMarker( () => m_touch0 = null );
            ((ITouchMarker)m_touch0).SetTouchUid(DefaultTouchUid);
            ret = m_touch0;
        }
        return ret;
    }
}
