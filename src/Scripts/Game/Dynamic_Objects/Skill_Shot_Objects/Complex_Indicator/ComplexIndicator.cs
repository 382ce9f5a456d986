/*
 * Runs a fill-the-bar check: a radial progress indicator rides along an active-zone bar, and the
 * progress fills while the externally set TargetPosition lies inside the zone and drains while it
 * does not. Awake builds both indicators and binds the bar's controlled transform to the progress
 * indicator's object. Start places the target and seeds the in-zone flag. Update runs the fill and
 * drain, a looping sound and the one-shot ProgressDone event. Awake must run first, since Start
 * and Update dereference the indicators it creates.
 */
using System;
using UnityEngine;

//! Implements complex indicator over FSM component
[ComponentDescriptionAttribute(Name = "Complex Indicator")]
public class ComplexIndicator: ComponentBase
{
    // Indicator's look
    public ComplexIndicatorLook IndicatorLook;

    //! Indicator settings
    public ActiveZoneIndicator.IndicatorSettings ZoneIndicatorSettings = new ActiveZoneIndicator.IndicatorSettings();

    //! Target zone filling time
    public float TargetTime = 3.0f;

    //! Progress (points) reset time if target is not in zone
    public float ResetTargetTime = 0.5f;

    //! Event to be raised when indicator is filled and maximum progress points reached
    public EventPoint ProgressDone = new EventPoint();

    void Awake()
    {
        // Sound setup has its own guard ahead of the null check below; the clip loops and starts
        // only when the target enters the zone.
        if (IndicatorLook != null && IndicatorLook.RadialIndicatorLook.ProgressStepSound != null)
        {
            AudioSource audio = ObjectUtils.GetOrAddComponent<AudioSource>(gameObject);
            audio.clip = IndicatorLook.RadialIndicatorLook.ProgressStepSound;
            audio.loop = true;
            audio.playOnAwake = false;
            audio.Stop();
        }

        if (IndicatorLook == null)
        {
            Logs.LogW("Indicator Look not specified for [{0}]", gameObject.name);
            // Deactivating the object keeps Start and Update from running with null indicators.
            gameObject.SetActiveRecursively(false);
            return;
        }

        // Create indicators
        m_progressIndicator = RadialProgressIndicator.CreateInstance(gameObject, IndicatorLook.RadialIndicatorLook);
        m_targetIndicator = ActiveZoneIndicator.CreateInstance(gameObject, ZoneIndicatorSettings, IndicatorLook.ZoneIndicatorLook);
        m_targetIndicator.ControlledTransform = m_progressIndicator.GetGameObject().transform;
        m_progressIndicator.Progress = 0;
    }

    void Start()
    {
        // Setup initial settings for target indicator
        if (ZoneIndicatorSettings.ActiveZoneMin > 0.1f)
        {
            // Starting at 0.1 keeps the target out of a zone that begins above 0.1; otherwise it
            // stays at 0.
            m_targetIndicator.Position = 0.1f;
        }

        // Initialize flag for target zone participation
        float activeZoneMin = m_targetIndicator.ActiveZone.x;
        float activeZoneMax = m_targetIndicator.ActiveZone.y;
        // Seeding the flag from the start position means a target that begins inside the zone is
        // not treated as an entry on the first frame, so the sound does not start then.
        m_wasInTargetZone = activeZoneMin <= m_targetIndicator.Position && m_targetIndicator.Position <= activeZoneMax;
    }

    void Update()
    {
        // Check if target within target zone
        float activeZoneMin = m_targetIndicator.ActiveZone.x;
        float activeZoneMax = m_targetIndicator.ActiveZone.y;
        bool inTargetZone = activeZoneMin <= m_targetIndicator.Position && m_targetIndicator.Position <= activeZoneMax;
        // wasInTargetZone is true only on the frame the target enters, and outOfTargetZone only on
        // the frame it leaves.
        bool wasInTargetZone = inTargetZone && !m_wasInTargetZone;
        bool outOfTargetZone = !inTargetZone && m_wasInTargetZone;
        m_wasInTargetZone = inTargetZone;
        
        // Juggle sounds
        if (wasInTargetZone)
        {
            ObjectUtils.SafeAccessComponentNw<AudioSource>(gameObject, objFrom => {
                objFrom.Play();
            });
        }
        if (outOfTargetZone)
        {
            ObjectUtils.SafeAccessComponentNw<AudioSource>(gameObject, objFrom => { 
                objFrom.Stop();
            });
        }
        
        // Update indicator
        if (inTargetZone)
        {
            // Fill rate is 1/TargetTime per second: with TargetTime 3 at 60 frames per second,
            // each frame adds 1/180, reaching 1 after about 3 seconds. Done fires only when
            // Progress reads exactly 1, and m_isDone limits it to one event until progress drops
            // below 1.
            m_progressIndicator.Progress += Time.deltaTime * (1 / TargetTime);
            if (m_progressIndicator.Progress == 1 && !m_isDone)
            {
                ObjectUtils.SafeAccessComponentNw<AudioSource>(gameObject, objFrom => {
                    objFrom.Stop();
                });
                m_isDone = true;
                ProgressDone.Raise(gameObject);
            }
        }
        else if (m_progressIndicator.Progress > 0)
        {
            ObjectUtils.SafeAccessComponentNw<AudioSource>(gameObject, objFrom => {
                if (objFrom.isPlaying) { objFrom.Stop(); }
            });
            
            // Drains at 1/ResetTargetTime per second, so with 0.5 a full bar empties in half a
            // second.
            m_progressIndicator.Progress -= Time.deltaTime * (1 / ResetTargetTime);
        }

        // Clearing the flag here re-arms ProgressDone once the bar is no longer full.
        if (m_progressIndicator.Progress < 1)
        {
            m_isDone = false;
        }
    }

    //! Target position for external control
    public float TargetPosition
    {
        get { return m_targetIndicator.Position; }
        set { m_targetIndicator.Position = value; }
    }

    void OnDrawGizmosSelected()
    {
        // Draws only outside play mode and with a look assigned, since both draw calls read the
        // look settings.
        if (Application.isPlaying || IndicatorLook == null)
        {
            return;
        }

        ActiveZoneIndicator.DrawGizmos(gameObject, ZoneIndicatorSettings, IndicatorLook.ZoneIndicatorLook);
        RadialProgressIndicator.DrawGizmos(gameObject, IndicatorLook.RadialIndicatorLook);
    }

    private RadialProgressIndicator.IRadialProgressIndicator m_progressIndicator;
    private ActiveZoneIndicator.IActiveZoneIndicator m_targetIndicator;
    private bool m_isDone = false;
    private bool m_wasInTargetZone = false;
}
