/*
 * Raises OnScreenIn once when the object's position first falls inside the main camera's pixel
 * rect, and then OnScreenOut once when it next leaves. Each event fires at most once per
 * component, and checks stop after both have fired.
 */
using UnityEngine;
using static GEvents;

[ComponentDescription(Name = "Screen In Out Component")]
public class CScreenPosition : ComponentBase
{
    private bool m_messageInSend = false;
    private bool m_messageOutSend = false;

    public EventPoint OnScreenIn = new EventPoint();
    public EventPoint OnScreenOut = new EventPoint();

    private void Update()
    {
        if (!m_messageInSend || !m_messageOutSend)
            CheckPosition();
    }

    private void CheckPosition()
    {
        Vector3 screenPosition = Camera.mainCamera.WorldToScreenPoint(transform.position);
        // Leaving is tested only after entering has fired, so an object that never comes on screen
        // never raises OnScreenOut.
        if (!m_messageInSend)
        {
            if (Camera.mainCamera.pixelRect.Contains(screenPosition))
            {
                m_messageInSend = true;
                OnScreenIn.Raise(gameObject);
            }
        }
        else if (!m_messageOutSend)
        {
            if (!Camera.mainCamera.pixelRect.Contains(screenPosition))
            {
                m_messageOutSend = true;
                OnScreenOut.Raise(gameObject);
            }
        }
    }
}
