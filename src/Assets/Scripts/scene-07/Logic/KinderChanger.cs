/*
 * Splits the two kinder groups between the throwing and catching controllers and swaps their roles
 * on ExchangeKinder.
 */
using System;
using static GEvents;
using UnityEngine;
using System.Collections.Generic;

[ComponentDescription(Name="Kinder Changer", WorkingScene="scene-07")]
public class KinderChanger : ComponentBase 
{
    [SerializeField]
    public List<GameObject> KinderLeft = null;
    [SerializeField]
    public List<GameObject> KinderRight = null;
    
    public ThrowingKinderController TKC = null;
    public CatchKinderController CKC = null;
    
    private int m_currentSetup = 0;

    public EventPoint OnExchangeKinder = new EventPoint();
    
	void Start () {
        // Rounding a float in [0, 1] gives 0 or 1. Setup 0 gives the left group to throwing, and
        // setup 1 gives it to catching.
        m_currentSetup = Mathf.RoundToInt(UnityEngine.Random.Range(0f, 1f));
        switch(m_currentSetup)
        {
            case (0):
                TKC.SetKinders( KinderLeft );
                CKC.SetKinders( KinderRight );
                break;
            case (1):
                CKC.SetKinders( KinderLeft );
                TKC.SetKinders( KinderRight );
                break;
        }
	}
    
    /// <summary>
    /// Flips the setup and reassigns both lists. The throwing controller keeps its current ball
    /// holder, because its SetKinders picks one only on the first call.
    /// </summary>
    void ExchangeKinder()
    {
        switch(m_currentSetup)
        {
            case (0):
                m_currentSetup = 1;
                CKC.SetKinders( KinderLeft );
                TKC.SetKinders( KinderRight );
                break;
            case (1):
                m_currentSetup = 0;
                TKC.SetKinders( KinderLeft );
                CKC.SetKinders( KinderRight );
                break;
        }
        OnExchangeKinder.Raise(gameObject);
    }
}
