/*
 * Counts SarafanProgress calls and raises OnShowClock, then OnHideSarafan, on the call that makes
 * the count equal SarafanSteps. Later calls never match again, and with SarafanSteps at zero or
 * below neither event fires.
 */
using UnityEngine;
using static GEvents;

[ComponentDescription(Name="Game Controller", WorkingScene="scene-06")]
public class GameControllerS6 : ComponentBase 
{
	public int SarafanSteps = 0;
	private int m_currentSarafanProgress = 0;
    public EventPoint OnShowClock = new EventPoint();
    public EventPoint OnHideSarafan = new EventPoint();
    
    void SarafanProgress()
    {
        m_currentSarafanProgress++;
        if(m_currentSarafanProgress == SarafanSteps)
        {
            OnShowClock.Raise(gameObject);
            OnHideSarafan.Raise(gameObject);
        }
    }
}
