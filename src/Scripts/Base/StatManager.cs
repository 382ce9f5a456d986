/*
 * Persistent singleton that formats analytics event ids, logs each one, then passes it to
 * GA.API.Design.NewEvent. SimpleEvent("Play", "page", "3") sends "Play:page:3", and RateEvent
 * sends "Rate:" plus the enum name.
 */
using UnityEngine;

[PersistentSingleton]
public class StatManager : Singleton<StatManager>
{
    public void SimpleEvent(string eventName)
    {
        Send(eventName);
    }

    public void SimpleEvent(string eventName, string key, string value)
    {
        Send(Logs.Fmt("{0}:{1}:{2}", eventName, key, value));
    }

    public void RateEvent(GameInfo.AppRateState state)
    {
        Send(Logs.Fmt("Rate:{0}", state));
    }

    public void OtherGamesPanelOpenedEvent()
    {
        Send("OtherGamesPanelOpened");
    }

    public void OtherGameTapEvent(string title)
    {
        Send(Logs.Fmt("OtherGameTap:{0}", title));
    }

    void Send(string eventId)
    {
        Debug.Log(Logs.Fmt("Stat: {0}", eventId));
        GA.API.Design.NewEvent(eventId);
    }
}
