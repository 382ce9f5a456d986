/*
 * Turns the left mouse button into one touch with the fixed uid 10000. A press yields a touch with
 * no State set, a release yields an Ended touch, and a held button yields an Updated touch
 * carrying the move since the last frame. m_isDown drops a second press or a release that has no
 * press before it.
 */
using UnityEngine;

/// <summary>
/// Generate single touch input events (unity editor debug)
/// </summary>
public class InputDeviceMouse : TouchController.InputDevice
{
    private bool m_isDown;
    private Vector2 m_mousePosition = Vector2.zero;
    /// <summary>
    /// Method called by TouchController each frame for active devices
    /// </summary>
    public override void UpdateState()
    {
        var mp = (Vector2)Input.mousePosition;
        var delta = mp - m_mousePosition;

        TouchData tc = null;

        if (Input.GetMouseButtonDown(0))
        {
            if (!m_isDown)
            {
                tc = new TouchData() 
                    { 
                        Position = mp, 
                        DeltaPosition = Vector2.zero, 
                        Uid = 10000, 
                    };
            }
            else
            {
                Debug.LogWarning("Unity input send mouse down twice - without up! - ignoring");
            }

            m_isDown = true;

        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (m_isDown)
            {
                tc = new TouchData() 
                    { 
                        Position = mp, 
                        DeltaPosition = Vector2.zero, 
                        Uid = 10000,
                        State = TouchState.Ended,
                    };
            }
            else
            {
                Debug.LogWarning("Unity input send mouse up without down ! - ignoring");
            }
            m_isDown = false;

        }
        else if (Input.GetMouseButton(0) && m_isDown)
        { // move => changed position
            // Sent on every frame the button stays down, with a zero delta when the mouse is
            // still.
            tc = new TouchData()
                { 
                    Position = mp,
                    Uid = 10000,
                    State = TouchState.Updated,
                    DeltaPosition = delta,
                }; 
        }

        // Stored on every frame, pressed or not, so each delta spans just one frame.
        m_mousePosition = mp;

        // Tracking runs while the device is disabled too, so enabling it mid-press resumes with
        // Updated and Ended touches and no opening touch.
        if (tc != null && IsEnabled) 
        {
            RaiseInput(new [] { tc });
        }
    }
}
