/*
 * The per-kinder component for the ball game: it turns touches into throw-preparation events and
 * reacts to messages from the two controllers. CatchKinderController sends ReadyToCatch and
 * NoCatch. ThrowingKinderController sends TakeBall, ThrowBall, CatchBall and Fail, and reads the
 * two target points. Most messages simply raise an EventPoint so the scene can react.
 */
using System;
using static GEvents;
using UnityEngine;

[ComponentDescription(Name="Kinder Logic", WorkingScene="scene-07")]
public class KinderLogic : ComponentBase 
{
    public Transform BallInitPosition = null;
    public Transform TrueTargetBallPoint = null;
    public Transform FalseTargetBallPoint = null;
    public Transform RootForBall = null;
    public GameObject CKC = null;
    
    private bool m_readyToCatchBall = false;
    
    public EventPoint OnIdle = new EventPoint();
	public EventPoint OnThrowBall = new EventPoint();
    public EventPoint OnDoMoveBall = new EventPoint();
    public EventPoint OnReadyToCatch = new EventPoint();
    public EventPoint OnPrepareToTargetThrow = new EventPoint();
    public EventPoint OnPrepareToMissThrow = new EventPoint();
    public EventPoint OnFail = new EventPoint();
    public EventPoint OnCatch = new EventPoint();
    
	void Start () 
    {
        // Expects a CTouchable on this object. Each touch then sends Touch to this kinder and
        // KinderTouched, with an object parameter, to CKC.
        CTouchable ct = gameObject.GetComponent<CTouchable>();
        
        ActionUnityMessage aum = gameObject.AddComponent<ActionUnityMessage>();
        aum.MethodName = "Touch";
        aum.Options = SendMessageOptions.RequireReceiver;
        ct.OnTouch.AttachedActions.Add(aum);
        
        aum = gameObject.AddComponent<ActionUnityMessage>();
        aum.TargetObject = CKC;
        aum.MethodName = "KinderTouched";
        aum.Options = SendMessageOptions.RequireReceiver;
        aum.ParamType = ActionUnityMessage.ParameterType.Object;
        ct.OnTouch.AttachedActions.Add(aum);
	}
    
    public Vector3 GetTrueTargetBallPoint()
    {
        return TrueTargetBallPoint.position;
    }
    
    public Vector3 GetFalseTargetBallPoint()
    {
        return FalseTargetBallPoint.position;
    }
    
    void ReadyToCatch()
    {
        m_readyToCatchBall = true;
        OnReadyToCatch.Raise(gameObject);
    }
    
    void NoCatch()
    {
        m_readyToCatchBall = false;
        OnIdle.Raise(gameObject);
    }
    
    void TakeBall( GameObject ball )
    {
        // The position is set before parenting, and assigning the parent keeps the world position,
        // so the ball ends up at BallInitPosition under RootForBall.
        ball.transform.position = BallInitPosition.position;
        ball.transform.parent = RootForBall;
    }
    
    void CatchBall()
    {
        OnCatch.Raise(gameObject);
    }
    
    void Fail()
    {
        OnFail.Raise(gameObject);
    }
    
    void ThrowBall()
    {
        OnThrowBall.Raise(gameObject);
    }
    
    void DoMoveBall()
    {
        OnDoMoveBall.Raise(gameObject);
    }
    
    void Touch()
    {
        if( m_readyToCatchBall )
        {
            OnPrepareToTargetThrow.Raise(gameObject);
        } else 
        {
            OnPrepareToMissThrow.Raise(gameObject);
        }
        // Cleared after any touch, so a second touch on the same kinder within one ready window
        // counts as a miss.
        m_readyToCatchBall = false;
    }
}
