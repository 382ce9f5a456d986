/*
 * Ties a set of service objects to this component's lifetime. PrepareServices auto-subscribes each
 * one, and OnDisable unsubscribes them, disposes the IDisposable ones, then resets the hub's
 * initialized flag, so PrepareServices must run before the component is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class GEventsComponent : MonoBehaviour
{
    List<object> m_services = null;
    List<GEvents.ISubscriber> m_subscribers = null;

    public void PrepareServices(List<object> services)
    {
        m_services = services;
        m_subscribers = new List<GEvents.ISubscriber>(m_services.Count);
        m_services.ForEach(s => m_subscribers.Add(GEvents.I.AutoSubscribe(s)));
    }

	void OnDisable()
    {
        m_subscribers.ForEach(subscriber => subscriber.Unsubscribe());
        m_services.ForEach(service => { 
            if (service is IDisposable) 
            {
                (service as IDisposable).Dispose();
            }
        });
        ((IGEventsInternal)GEvents.I).CloseScene();
    }
}
