/*
 * While its object is enabled, hands every component on the object to the global event hub so
 * their tagged handler methods get registered. On disable, it unsubscribes all of them;
 * re-enabling registers them again.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutoSubscriber : MonoBehaviour
{
    List<GEvents.ISubscriber> m_subscribers = null;


	void OnEnable()
    {
        m_subscribers = new List<GEvents.ISubscriber>();
        foreach (var c in GetComponents<Component>())
        {
            var subscriber = GEvents.I.AutoSubscribe(c);
            if (subscriber != null)
            {
                m_subscribers.Add(subscriber);
            }
        }        
    }

    void OnDisable()
    {
        if (m_subscribers != null)
        {
            m_subscribers.ForEach(s => s.Unsubscribe());
            m_subscribers.Clear();
            m_subscribers = null;
        }
    }
}
