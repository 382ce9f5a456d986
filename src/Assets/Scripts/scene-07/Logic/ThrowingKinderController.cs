/*
 * Runs the throwing side: one kinder of its group holds the ball. When a ThrowBall event arrives,
 * it asks that kinder to throw, then flies the ball along a three-point arc to either the target
 * kinder's catch point or its miss point. A successful arc hands the ball to the target, which
 * becomes the new holder; a miss leaves the holder unchanged so RepeatThrow can give the ball
 * back. Kinders in this group get their colliders turned off, so only catchers respond to touches.
 */
using System;
using static GEvents;
using UnityEngine;
using System.Collections.Generic;

[ComponentDescription(Name = "Throwing Kinder Controller", WorkingScene = "scene-07")]
[UserComponent("ПАРАМЕТРЫ УПРАВЛЕНИЯ ДЕТЬМИ ДЛЯ БРОСАНИЯ")]
public class ThrowingKinderController : BaseController, IKinderController 
{
    public GameObject Ball = null;
    public Transform UpperPointBall = null;
    [UserProperty("Скорость полета мяча")]
    public float BallMoveSpeed;
    [UserProperty("Время поворота вокруг оси при движении")]
    public float RotationTime;
    
    private GameObject m_currentKinder = null;
    /// <summary>
    /// Holds the last ThrowBall event, which DoMoveBall reads, so a throw must be prepared before
    /// the ball is moved.
    /// </summary>
    private ActionThrowBall.ThrowBall m_throwBall;

    public EventPoint OnTargetBall = new EventPoint();
    public EventPoint OnMissBall = new EventPoint();
    public EventPoint OnBallFly = new EventPoint();

    private bool m_firstRun = true;

    public void SetKinders( List<GameObject> kinders )
    {
        m_kinders = kinders;
        foreach(GameObject go in m_kinders)
        {
            go.collider.enabled = false;
        }
    
        if(m_firstRun)
        {
            m_currentKinder = m_kinders[UnityEngine.Random.Range(0, m_kinders.Count)];
            m_currentKinder.SendMessage("TakeBall", Ball);
            m_firstRun = false;
        }
    }

    [EventHandler]
    void OnPrepareThrowBall(ActionThrowBall.ThrowBall ev)
    {
        m_throwBall = ev;
        m_currentKinder.SendMessage("ThrowBall");
    }
    
    void DoMoveBall()
    {
        Ball.transform.parent = null;
    
        Vector3 upperPoint = UpperPointBall.transform.position;
        Vector3 ballPosition = Ball.transform.position;
        ballPosition.z = upperPoint.z;
    
        if(m_throwBall.State)
        {
            Vector3 targetBallPosition = m_throwBall.Target.GetComponent<KinderLogic>().GetTrueTargetBallPoint();
            // The apex x is halfway between the ball and the target; for example, a ball at x 2
            // and a target at x 10 put the apex at x 6. The apex height comes from UpperPointBall.
            upperPoint.x = Ball.transform.position.x + (targetBallPosition.x - Ball.transform.position.x) / 2;
            
            Vector3[] path = { Ball.transform.position, upperPoint, targetBallPosition };
            iTween.MoveTo(Ball, Utils.Hash("path", path, "movetopath", false, "speed", BallMoveSpeed * 1050f, "easetype", iTween.EaseType.linear, 
                                "oncomplete", "OnTrueBallMoveComplete", "force_ignore_physics", true, "oncompletetarget", gameObject, "oncompleteparams", m_throwBall.Target));
            // Spins the ball one full turn every RotationTime seconds, looping until the arc
            // completes. The spin is positive about z when the target lies to the left and
            // negative when it lies to the right.
            iTween.RotateBy(Ball, Utils.Hash("amount", Vector3.forward * (ballPosition.x > targetBallPosition.x ? 1 : -1), 
                                "time", RotationTime, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear));
        } else {
            Vector3 falseBallPosition = m_throwBall.Target.GetComponent<KinderLogic>().GetFalseTargetBallPoint();
            upperPoint.x = Ball.transform.position.x + (falseBallPosition.x - Ball.transform.position.x) / 2;
            
            Vector3[] path = { Ball.transform.position, upperPoint, falseBallPosition };
            iTween.MoveTo(Ball, Utils.Hash("path", path, "movetopath", false, "speed", BallMoveSpeed * 1050f, "easetype", iTween.EaseType.linear, 
                                "oncomplete", "OnFalseBallMoveComplete", "force_ignore_physics", true, "oncompletetarget", gameObject, "oncompleteparams", m_throwBall.Target));
            iTween.RotateBy(Ball, Utils.Hash("amount", Vector3.forward * (ballPosition.x > falseBallPosition.x ? 1 : -1), 
                                "time", RotationTime, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear));
        }
        OnBallFly.Raise(gameObject);
    }
    
    void RepeatThrow()
    {
        m_currentKinder.SendMessage("TakeBall", Ball);   
    }
    
    void OnTrueBallMoveComplete( GameObject target )
    {
        // Stopping the ball also ends the looping spin before the ball is reparented to the
        // catching kinder.
        iTween.Stop(Ball);
        target.SendMessage("TakeBall", Ball);
        target.SendMessage("CatchBall");
        m_currentKinder = target;
        OnTargetBall.Raise(gameObject);
    }
    
    void OnFalseBallMoveComplete( GameObject target )
    {
        // The ball stays at the miss point, and m_currentKinder is not changed.
        iTween.Stop(Ball);
        target.SendMessage("Fail");
        OnMissBall.Raise(gameObject);
    }
}
