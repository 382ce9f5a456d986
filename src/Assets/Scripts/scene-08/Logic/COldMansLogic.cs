/*
 * Raises the OldMans reaction to each action button. After the intro, the first ActionTouch while
 * idle is recorded and raises the matching state EventPoint. Further touches are ignored until
 * CActionButton sends ResetState. CActionButton also pushes the expected action through
 * SetCurrentTrueAction, which CheckCurrentAnswer compares with the recorded one.
 */
using System;
using static GEvents;
using UnityEngine;

[RequireComponent(typeof(AutoSubscriber))]
[ComponentDescription(Name="Old Mans Logic Component", WorkingScene="scene-08")]
public class COldMansLogic : ComponentBase 
{
    #region Go
    
    bool m_startGame = false;
    
    [EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        m_startGame = true;
    }
    
    #endregion
    
    #region CurrentState
    
    /// <summary>
    /// NONE means idle; any other value blocks new touches until ResetState.
    /// </summary>
    private CActionButton.ActionTouch.ActionType m_currentState = CActionButton.ActionTouch.ActionType.NONE;
    private CActionButton.ActionTouch.ActionType m_currentTrueAction = CActionButton.ActionTouch.ActionType.NONE;
    
    [EventHandler]
    void OnTouchActionButtons(CActionButton.ActionTouch ev)
    {
        if(!m_startGame)
            return;
        if(m_currentState != CActionButton.ActionTouch.ActionType.NONE) 
            return;
        
        // Recorded for every button type, including wrong choices that CActionButton neither
        // collapses nor hides, so each accepted press raises a state event.
        m_currentState = ev.TypeAction;
        
        PlayStateAnimation(m_currentState);
    }
    
    public bool CheckCurrentAnswer()
    {
        // True only when the recorded touch equals the expected action. While idle it is false,
        // unless the expected action is also NONE, as it is before SetCurrentTrueAction arrives.
        return m_currentTrueAction == m_currentState;
    }
    
    void SetCurrentTrueAction(CActionButton.ActionTouch.ActionType at)
    {
        m_currentTrueAction = at;
    }
    
    void ResetState()
    {
        m_currentState = CActionButton.ActionTouch.ActionType.NONE;
    }
    
    #endregion
    
    #region States
        
    public EventPoint OnWriteState = new EventPoint();
    public EventPoint OnPutState = new EventPoint();
    public EventPoint OnMarkaState = new EventPoint();
    public EventPoint OnCatState = new EventPoint();
    public EventPoint OnLampaState = new EventPoint();
    public EventPoint OnCalendarState = new EventPoint();
    
    void PlayStateAnimation(CActionButton.ActionTouch.ActionType state)
    {
        // NONE has no case, so nothing is raised for it.
        switch(state)
        {
            case CActionButton.ActionTouch.ActionType.WRITE:
                OnWriteState.Raise(gameObject);
                break;
            case CActionButton.ActionTouch.ActionType.PUT:
                OnPutState.Raise(gameObject);
                break;
            case CActionButton.ActionTouch.ActionType.MARKA:
                OnMarkaState.Raise(gameObject);
                break;
            case CActionButton.ActionTouch.ActionType.CALENDAR:
                OnCalendarState.Raise(gameObject);
                break;
            case CActionButton.ActionTouch.ActionType.CAT:
                OnCatState.Raise(gameObject);
                break;
            case CActionButton.ActionTouch.ActionType.LAMPA:
                OnLampaState.Raise(gameObject);
                break;
        }
    }
    
    #endregion
}
