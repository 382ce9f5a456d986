using System;
using UnityEngine;

/// <summary>
/// Custom touch input object. Create by demand manager UI helper.
/// 
/// <see cref="InputDeviceInjector.CreateTouchMarker"/> 
/// </summary>
public class TouchMarker : ITouchMarker
{
    private Action m_releaseCallback;

    public TouchMarker(Action releaseCallback)
    {
        m_releaseCallback = releaseCallback;
    }

    /// <summary>
    /// Touch position. Don't forget that touch coords is in screen coordinate
    /// system - not same as world coords.
    /// </summary>
    public Vector2 Position 
    { 
        get { return m_position; }
        set { m_position = value; }
    }

    /// <summary>
    /// You have world coords? assing it to TouchMarker.WorldPosition, it will
    /// be transformed to scren coords automaticaly.
    /// </summary>
    public Vector3 WorldPosition 
    { 
        set 
        { 
            // Only x and y of the world point are used, with depth taken from the near clip plane.
            // Camera.main must exist.
            m_position = MathUtils.V2FromV3( Camera.main.WorldToScreenPoint( new Vector3(value.x, value.y, Camera.main.nearClipPlane) ) ); 
        }
    }

    /// <summary>
    /// Begins touch. Only one Begin() action could be applyed in time - until End() not called, attempt to call Begin()
    /// while touch is not ended will be ignored.
    /// </summary>
    public void Begin()
    {
        if (!m_isTouched)
        {
            m_isTouched = true;
            m_state = TouchState.Began;
            // Matching the previous position makes the Began frame's delta zero.
            m_previousPosition = m_position;
        }
        else
        {
            Debug.Log("TouchMarker [{0}]: start new touch without calling TouchMarker.End()");
        }
    }

    /// <summary>
    /// End call. Touch end HAS TO BE called.
    /// </summary>
    public void End()
    {
        if (m_isTouched)
        {
            // End overwrites the phase. Calling it before an update has reported Began replaces
            // Began with Ended.
            m_state = TouchState.Ended;
            m_previousPosition = m_position;
        }
        else
        {
            Debug.Log("TouchMarker [{0}]: attempt to end touch without calling TouchMarker.Begin()");
        }
    }

    /// <summary>
    /// Release touch input tracker. After release call TouchMarker start can't be used, but
    /// you are clear to get new one. 
    /// </summary>
    public void Release()
    {
        // The injector's callback only empties its slot. A touch still in progress is ended by the
        // injector on its next update.
        if (m_releaseCallback != null)
        {
            m_releaseCallback();
        }
    }

    private Vector2 m_position;
    private Vector2 m_previousPosition = Vector2.zero;
    private TouchState m_state;
    private bool m_isTouched;
    /// <summary>
    /// This stays -1 until the injector assigns the uid.
    /// </summary>
    private int m_touchUid = -1;

    public int TouchUid { get { return m_touchUid; } }

    void ITouchMarker.SetTouchUid(int uid)
    {
        m_touchUid = uid;
    }

    void ITouchMarker.UpdateInput(Action<TouchData> callback)
    {
        // Nothing is reported while not touched.
        if (m_isTouched)
        {
            var tc = new TouchData() 
                { 
                    Position = m_position, 
                    DeltaPosition = m_position - m_previousPosition, 
                    State = m_state, 
                    Uid = m_touchUid,
                };
            // The delta is measured from the last reported frame, not from the last Position
            // assignment.
            m_previousPosition = m_position;

            callback(tc);

            // state update
            switch (m_state) 
            {
                case TouchState.Began:
                { // on next frame it will be update unless ended
                    // m_isTouched is always true inside this branch, so Began always becomes
                    // Updated.
                    m_state = m_isTouched ? TouchState.Updated : TouchState.Ended;
                }
                break;
                case TouchState.Ended:
                { // end is visible one frame only.
                    // After the Ended frame the marker stays silent until the next Begin.
                    m_isTouched = false;
                }
                break;
            }
        }
    } 
}
