/*
 * Drives the snow girl's jumps: once Page.StartTellerIsDone arrives, each touch sends her up to
 * JumpTarget and back down to her starting point through two chained iTween moves. Hitting a
 * Respawn-tagged trigger while on the ground spins her one full turn and blocks touches until the
 * spin ends. After EndGame turns on auto-jump, the same trigger makes her jump on her own instead.
 * A restart event undoes rotation, position and flags but leaves the game started.
 */
using System;
using static GEvents;
using UnityEngine;

[ComponentDescription(Name = "Snow Girl Logic", WorkingScene = "scene-05")]
[UserComponent("ПАРАМЕТРЫ ЛОГИКИ СНЕГУРОЧКИ")]
public class SnowGirlLogicS5 : ComponentBase
{
    public Transform JumpTarget;
    [UserProperty("Время достижения верхней точки прыжка")]
    public float JumpTime;
    [UserProperty("Время поворота вокруг оси при столкновении")]
    public float CollisionTime;
    
    private bool m_jumping = false;
    private bool m_collision = false;
    private bool m_autoJump = false;
    private bool m_startGame = false;
    
    public EventPoint OnCollision = new EventPoint();
    public EventPoint OnJump = new EventPoint();
    public EventPoint OnLanding = new EventPoint();
    public EventPoint OnRestart = new EventPoint();
    
    /// <summary>
    /// Set once in Start and never updated, so every jump lands on the same spot and a restart
    /// returns her there.
    /// </summary>
    private Vector3 m_storePosition = Vector3.zero;

    // Use this for initialization
    void Start () 
    {
        m_storePosition = transform.position;
    }
    
    [EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        m_startGame = true;
    }
    
    [EventHandler]
    void Touch(InputEvents.TouchBegan ev)
    {
        if(m_jumping || m_collision || !m_startGame) 
            return;
        
        m_jumping = true;
        iTween.MoveTo(gameObject, Utils.Hash("position", JumpTarget.position, "time", JumpTime, 
                                           "easetype", iTween.EaseType.easeOutQuad, "oncomplete", "OnJumpUpperComplete", "oncompletetarget", gameObject));
        OnJump.Raise(gameObject);
    }

    void OnTriggerEnter( Collider colliderInfo )
    {
        if(m_jumping || m_collision) 
            return;
            
        if(colliderInfo.gameObject.tag == "Respawn")
        {
            if(!m_autoJump)
            {
                // iTween scales RotateBy amounts by 360, so -Vector3.forward is one full negative
                // turn about z lasting CollisionTime.
                iTween.RotateBy(gameObject, Utils.Hash("amount", -Vector3.forward, "time", CollisionTime, 
                                           "easetype", iTween.EaseType.linear, "oncomplete", "OnCollisionComplete", "oncompletetarget", gameObject));
                OnCollision.Raise(gameObject);
                m_collision = true;
            }
            else
            {
                m_jumping = true;
                iTween.MoveTo(gameObject, Utils.Hash("position", JumpTarget.position, "time", JumpTime, 
                                           "easetype", iTween.EaseType.easeOutQuad, "oncomplete", "OnJumpUpperComplete", "oncompletetarget", gameObject));
                OnJump.Raise(gameObject);
            }
        }
    }
    
    void OnCollisionComplete()
    {
        m_collision = false;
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
    }
    
    void EndGame()
    {
        // From here on, Respawn triggers start a jump instead of a spin.
        m_autoJump = true;
    }
    
    [EventHandler]
    void OnRestartGame( ActionRestartGame.RestartGame ev )
    {
        // Stopping tweens first keeps a pending completion callback from changing flags or moving
        // her after the reset.
        iTween.Stop(gameObject);
        transform.rotation = Quaternion.identity;
        transform.position = m_storePosition;
        m_collision = false;
        m_jumping = false;
        m_autoJump = false;
    }
}
