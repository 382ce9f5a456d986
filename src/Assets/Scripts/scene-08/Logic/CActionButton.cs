/*
 * Runs the button puzzle: buttons are shuffled on screen, and after the intro the player must
 * press WRITE, PUT and MARKA in that order, while CALENDAR, CAT and LAMPA never count as correct.
 * A touch dims and disables every button, raises a <NAME>_HIDE event by name and slides the
 * remaining buttons together. AnimationComplete then judges the choice, advances the expected
 * action or re-enables the buttons, and sends OldMans the next expected action and a reset.
 * Touches are ignored while m_currentAction holds a correct action awaiting AnimationComplete.
 */
using System;
using static GEvents;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(AutoSubscriber))]
[ComponentDescription(Name="Action Button Logic Component", WorkingScene="scene-08")]
public class CActionButton : ComponentBase 
{
    [SerializeField]
    public List<GameObject> ActionButtons = null;
    public GameObject OldMans = null;
    
    private ActionTouch.ActionType m_currentTrueAction = ActionTouch.ActionType.WRITE;
    private ActionTouch.ActionType m_currentAction = ActionTouch.ActionType.NONE;
    
    /// <summary>
    /// Holds the buttons in on-screen slot order; CollapseActionButton removes entries as buttons
    /// are hidden.
    /// </summary>
    private List<GameObject> m_currentActionButtonPosition = null;
    
    public EventPoint OnGoodAction = new EventPoint();
    public EventPoint OnBadAction = new EventPoint();
    public EventPoint OnFinish = new EventPoint();
	
	void Start () 
	{
        m_currentActionButtonPosition = Randomizer.PermutateList(ActionButtons);
        List<Vector3> positions = new List<Vector3>();
        // Positions are read in ActionButtons order, so button i of the returned list takes the
        // slot that entry i of ActionButtons had.
        foreach(GameObject go in ActionButtons)
        {
            positions.Add(go.transform.position);
        }
        
        for(int i = 0; i < m_currentActionButtonPosition.Count; i++)
        {
            m_currentActionButtonPosition[i].transform.position = positions[i];
        }
    }
    
    #region Go
    
    bool m_startGame = false;
    
    [EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        // OldMans needs the first expected action before any touch can be judged.
        OldMans.SendMessage("SetCurrentTrueAction", m_currentTrueAction);
        m_startGame = true;
    }
    
    #endregion
    
    #region ActionTouch
    
    [EventDescription(HandlerRequirement = HandlerRequirementType.Required)]
    public class ActionTouch : ActionEvent<ActionTouch>
    {
        public enum ActionType
        {
            WRITE = 0,
            MARKA = 1,
            PUT = 2,
            CAT = 3,
            CALENDAR = 4,
            LAMPA = 5,
            NONE = 6
        }
        
        public ActionType TypeAction = ActionType.WRITE;
        public GameObject Sender = null;
    }
    
    [EventHandler]
    void OnTouchActionButtons(ActionTouch ev)
    {
        if(!m_startGame)
            return;

        if(m_currentAction != ActionTouch.ActionType.NONE) 
            return;
        
        SetActionButtonState(false);
        
        switch(ev.TypeAction)
        {
            case ActionTouch.ActionType.LAMPA:
                Page.I.RaiseEventByName(ev.TypeAction.ToString() + "_HIDE");
                CollapseActionButton(ev.Sender);
                break;
            case ActionTouch.ActionType.CALENDAR:
                Page.I.RaiseEventByName(ev.TypeAction.ToString() + "_HIDE");
                CollapseActionButton(ev.Sender);
                break;
            case ActionTouch.ActionType.CAT:
                Page.I.RaiseEventByName(ev.TypeAction.ToString() + "_HIDE");
                CollapseActionButton(ev.Sender);
                break;
            case ActionTouch.ActionType.WRITE:
            case ActionTouch.ActionType.MARKA:
            case ActionTouch.ActionType.PUT:
                // A wrong choice among WRITE, PUT and MARKA is neither collapsed nor hidden, and
                // the buttons stay dimmed until AnimationComplete.
                if(m_currentTrueAction == ev.TypeAction)
                {
                    m_currentAction = ev.TypeAction;
                    CollapseActionButton(ev.Sender);
                    Page.I.RaiseEventByName(m_currentAction.ToString() + "_HIDE");
                }
                break;
        }
    }
    
    void AnimationComplete()
    {
        // A wrong choice leaves m_currentAction at NONE, which never equals the expected action,
        // so the else branch re-enables the buttons.
        if(m_currentTrueAction == m_currentAction)
        {
            switch(m_currentTrueAction)
            {
                case ActionTouch.ActionType.WRITE:
                    m_currentTrueAction = ActionTouch.ActionType.PUT;
                    m_currentAction = ActionTouch.ActionType.NONE;
                    OldMans.SendMessage("SetCurrentTrueAction", m_currentTrueAction);
                    SetActionButtonState(true);
                    break;
                case ActionTouch.ActionType.PUT:
                    m_currentTrueAction = ActionTouch.ActionType.MARKA;
                    m_currentAction = ActionTouch.ActionType.NONE;
                    OldMans.SendMessage("SetCurrentTrueAction", m_currentTrueAction);
                    SetActionButtonState(true);
                    break;
                case ActionTouch.ActionType.MARKA:
                    // On the last step, OnFinish is raised before OnGoodAction.
                    DisableAllButtons();
                    OnFinish.Raise(gameObject);
                    break;
            }
            OnGoodAction.Raise(gameObject);
        }else 
        { 
            SetActionButtonState(true);
            OnBadAction.Raise(gameObject);
        }
        OldMans.SendMessage("ResetState");
    }
    
    void CollapseActionButton( GameObject hiddedObject )
    {
        // Buttons before the hidden one each slide into the next slot, and buttons after it stay
        // put. For example, order A, B, C, D with C hidden moves A to B's spot and B to C's spot,
        // leaving A, B, D. Index 0 moves nothing, and a button not in the list (index -1) leaves
        // every button in place.
        int indexHiddedObject = m_currentActionButtonPosition.IndexOf(hiddedObject);
        Dictionary<int,Vector3> positions = new Dictionary<int, Vector3>();
        if(indexHiddedObject != 0)
        {
            for(int i = 0; i < m_currentActionButtonPosition.Count; i++)
            {
                if(i > indexHiddedObject)
                {
                    positions.Add(i, m_currentActionButtonPosition[i].transform.position);
                } else if(i < indexHiddedObject )
                {
                    positions.Add(i, m_currentActionButtonPosition[i+1].transform.position);
                }
            }
        }
        foreach(int key in positions.Keys)
        {
            iTween.MoveTo(m_currentActionButtonPosition[key], 
                            Utils.Hash("position", positions[key], "time", 1f, "easetype", iTween.EaseType.easeOutQuad, "force_ignore_physics", true));
        }
        m_currentActionButtonPosition.Remove(hiddedObject);
    }
    
    void SetActionButtonState( bool state )
    {
        foreach(GameObject go in ActionButtons)
        {
            if(go == null) continue;
            exSprite sprite = go.GetComponent<exSprite>();
            Color c = sprite.color;
            // Half alpha marks a button as disabled; every non-null entry needs an exSprite and a
            // collider.
            c.a = state ? 1f : 0.5f; 
            sprite.color = c;
            go.collider.enabled = state;
        }
    }
    
    void DisableAllButtons()
    {
        foreach(GameObject go in ActionButtons)
        {
            go.SetActiveRecursively(false);
        }
    }
    
    #endregion
}
