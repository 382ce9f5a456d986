/*
 * Moves the cat: touching a Respawn-tagged trigger makes it hop up to JumpTarget and back down to
 * the last stored resting point, while Acceleration pushes it forward along x and then checks that
 * it is still on screen. iTween completion callbacks chain the steps, and the three flags keep a
 * jump and a push from overlapping. A push cut short by a jump is remembered and restarted after
 * landing. A restart event clears everything and puts the cat back where Start found it.
 */
using System;
using static GEvents;
using UnityEngine;

[ComponentDescription( Name = "Cat Logic", WorkingScene = "scene-05")]
[UserComponent("ПАРАМЕТРЫ ЛОГИКИ КОТА")]
public class KotLogic : ComponentBase 
{
    public Transform JumpTarget;
    [UserProperty("Время достижения верхней точки прыжка")]
    public float JumpTime;
    [UserProperty("Дистанция на которую будет перемещаться кот при ускорении")]
    public float AccelerationDistance;
    [UserProperty("Скорость движения вперед при ускорении")]
    public float AccelerationSpeed;
    
    private bool m_jumping = false;
    private bool m_delayedAccel = false;
    private bool m_acceleration = false;
    
    public EventPoint OnFailGame = new EventPoint();
    public EventPoint OnJump = new EventPoint();
    public EventPoint OnLanding = new EventPoint();
    public EventPoint OnRestart = new EventPoint();
    
    /// <summary>
    /// This is the landing point of each jump. It moves only when a push finishes, so a jump that
    /// cuts a push short lands back where that push began.
    /// </summary>
    private Vector3 m_storePosition = Vector3.zero;
    private Vector3 m_initialPosition = Vector3.zero;

    // Use this for initialization
    void Start () 
    {
        m_storePosition = m_initialPosition = transform.position;
    }

    void OnTriggerEnter( Collider colliderInfo )
    {
        if(m_jumping) 
            return;
            
        if(colliderInfo.gameObject.tag == "Respawn")
        {
            iTween.Stop(gameObject);
            // Stopping the tween also kills an ongoing push. Its state is carried over so
            // OnJumpDownComplete can restart it from the landing point with the full
            // AccelerationDistance.
            m_delayedAccel = m_acceleration;
            m_acceleration = false;
            
            m_jumping = true;
            iTween.MoveTo(gameObject, Utils.Hash("position", JumpTarget.position, "time", JumpTime, 
                                           "easetype", iTween.EaseType.easeOutQuad, "oncomplete", "OnJumpUpperComplete", "oncompletetarget", gameObject));
            OnJump.Raise(gameObject);
        }
    }
    
    void OnJumpUpperComplete()
    {
        iTween.MoveTo(gameObject, Utils.Hash("position", m_storePosition, "time", JumpTime, 
                                           "easetype", iTween.EaseType.easeInQuad, "oncomplete", "OnJumpDownComplete", "oncompletetarget", gameObject));
    }
    
    void OnJumpDownComplete()
    {
        m_jumping = false;
        OnLanding.Raise(gameObject);
        
        if(m_delayedAccel)
        {
            m_delayedAccel = false;
            Acceleration();
        }
    }
    
    void Acceleration()
    {
        if(!m_jumping)
        {
            Vector3 acceleration = transform.position;
            acceleration.x += AccelerationDistance;

            // The speed is AccelerationSpeed scaled by 1050, in iTween units per second; for
            // example, AccelerationSpeed 2 gives 2100, so a distance of 700 takes about a third of
            // a second.
            iTween.MoveTo(gameObject, Utils.Hash("position", acceleration, "speed", AccelerationSpeed * 1050f, 
                                           "easetype", iTween.EaseType.linear, "oncomplete", "OnAccelerationComplete", "oncompletetarget", gameObject));

            m_acceleration = true;
        }
        else
            m_delayedAccel = true;
    }
    
    void OnAccelerationComplete()
    {
        m_acceleration = false;
        m_storePosition = transform.position;
        
        if(!CheckPosition())
        {
            OnFailGame.Raise(gameObject);
        }
    }
    
    bool CheckPosition()
    {
        Vector3 pos = Camera.mainCamera.WorldToScreenPoint(transform.position);
        if(!Camera.mainCamera.pixelRect.Contains(pos))
            return false;
        
        return true;
    }
    
    [EventHandler]
    void OnRestartGame( ActionRestartGame.RestartGame ev )
    {
        m_acceleration = false;
        m_jumping = false;
        m_delayedAccel = false;
        iTween.Stop(gameObject);
        transform.position = m_initialPosition;
        m_storePosition = m_initialPosition;
        OnRestart.Raise(gameObject);
    }
}
