/*
 * Enlarges an object by ScaleModulator while the pointer is over it and shrinks it back when the
 * pointer leaves. Before scaling, it sends BeforeMouseInteraction with a callback, so other
 * components on the object can cancel the effect by passing false.
 */
using UnityEngine;

public class DefaultMouseInteraction : MonoBehaviour, IScreenMouseInteraction
{
    public float ScaleModulator = 1.2f;
    public float ScaleTime = 0.2f;
    public bool IsEnabled = true;

    Vector3 m_initialScale;

    bool m_isInteracted = false;

    void IScreenMouseInteraction.HandleMouseEnter()
    {
        if (IsEnabled == false)
        {
            m_isInteracted = false;
            return;
        }

        m_isInteracted = true;
        System.Action<bool> callback = (val) => { m_isInteracted = val; };

        // SendMessage runs receivers before it returns, so a receiver can call the callback
        // synchronously to change m_isInteracted. With no receiver, the hover stays accepted.
        SendMessage("BeforeMouseInteraction", callback, SendMessageOptions.DontRequireReceiver);

        if (m_isInteracted) 
        {
            // A zero vector means the scale has not been captured yet. Capturing it only once
            // stops a leave during a grow tween from inflating the base scale.
            if (m_initialScale == Vector3.zero)
                m_initialScale = transform.localScale;
            Vector3 scale = new Vector3(m_initialScale.x * ScaleModulator, m_initialScale.y * ScaleModulator, 1);
            iTween.ScaleTo(gameObject, scale, ScaleTime);
        }
    }

    void IScreenMouseInteraction.HandleMouseLeave()
    {
        // Reverts only if the enter actually started a scale-up.
        if (m_isInteracted)
        {
            iTween.ScaleTo (gameObject, this.m_initialScale, ScaleTime);
        }
    }
}
