/*
 * Runs the catching side of the ball game: it picks a random kinder to be ready, gives the player
 * CatchBallTime seconds to touch it, then pauses for PauseBeforeNewCatch and picks again. The
 * coroutines form the loop KinderReadyCatchBall, WaitForCatchBallTime, NewCatch,
 * WaitForPauseBeforeNewCatch. KinderTouched breaks the loop by stopping coroutines, and
 * m_failedTouch keeps the timer from restarting it after a wrong touch.
 */
using System;
using static GEvents;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ComponentDescription(Name = "Catch Kinder Controller", WorkingScene = "scene-07")]
[UserComponent("ПАРАМЕТРЫ УПРАВЛЕНИЯ ДЕТЬМИ ДЛЯ ЛОВЛИ")]
public class CatchKinderController : BaseController, IKinderController 
{
    [UserProperty("Время ожидания поимки")]
    public float CatchBallTime;
    [UserProperty("Время паузы перед следующим заходом")]
    public float PauseBeforeNewCatch;
    
    public GameObject Hand = null;
    
    private GameObject m_currentKinder = null;
    /// <summary>
    /// Set by a touch on a kinder other than the ready one; NewCatch clears it.
    /// </summary>
    private bool m_failedTouch = false;
    private bool m_catching = false;

    public EventPoint OnShowHelp = new EventPoint();
    private bool m_showHelp = true;

    public void SetKinders( List<GameObject> kinders )
    {
        m_kinders = kinders;
        foreach(GameObject go in m_kinders)
        {
            go.collider.enabled = true;
        }
    }
    
    [EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        KinderReadyCatchBall();
    }
    
    void NewCatch()
    {
        m_failedTouch = false;
        foreach(GameObject go in m_kinders)
        {
            go.collider.enabled = true;
        }
        StartCoroutine(WaitForPauseBeforeNewCatch());
    }
    
    void KinderTouched(GameObject kinder)
    {
        foreach(GameObject go in m_kinders)
        {
            go.collider.enabled = false;
        }
        if(m_currentKinder == kinder)
        {
            // Stopping the timer here means the ready kinder gets no NoCatch message and this
            // class schedules no new round.
            StopAllCoroutines();
        }
        else
        {
            if(!m_catching) StopAllCoroutines();
            m_failedTouch = true;
        }
    }
    
    IEnumerator WaitForCatchBallTime()
    {
        yield return new WaitForSeconds(CatchBallTime);
        m_currentKinder.SendMessage("NoCatch");
        m_catching = false;
        if(!m_failedTouch) NewCatch();
    }
    
    IEnumerator WaitForPauseBeforeNewCatch()
    {
        yield return new WaitForSeconds(PauseBeforeNewCatch);
        KinderReadyCatchBall();
    }
    
    void KinderReadyCatchBall()
    {
        // Integer Random.Range excludes the upper bound, so the index runs from 0 to Count - 1,
        // and the list must not be empty.
        m_currentKinder = m_kinders[UnityEngine.Random.Range(0, m_kinders.Count)];
        m_currentKinder.SendMessage("ReadyToCatch");
        m_catching = true;
        
        if(m_showHelp)
        {
            Vector3 p = m_currentKinder.transform.position;
            p.z = Hand.transform.position.z;
            Hand.transform.position = p;
            OnShowHelp.Raise(gameObject);
            m_showHelp = false;
        }
        
        StartCoroutine(WaitForCatchBallTime());
    }
}
