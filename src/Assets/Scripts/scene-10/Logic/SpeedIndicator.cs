/*
 * Models a falling speed as three bands, Green, Yellow and Red, each shown by this object's y
 * scale running from 1 down to 0. Once the teller finishes, the bar drains band by band.
 * Accelerate pushes it back up and can spill into the band above, and after a pause it drains
 * again. Every tweened bar change goes through OnSpeedUpdate, which moves the area speed, the
 * progress step time and the engine pitch by the same fraction. Update counts progress steps at
 * the current step time until ProgressSteps is reached.
 */
using UnityEngine;
using System.Collections;

// Управляет скоростью бэка.

[UserComponent("ПАРАМЕТРЫ КОНТРОЛЛЕРА СКОРОСТИ")]
[ComponentDescriptionAttribute(Name = "Speed Indicator", WorkingScene = "scene-10")]
public class SpeedIndicator : ComponentBase
{
	public float SpeedDecrease;
	public float AccelerateSpeed;
	public float AccelerateValue;
	public float PauseBeforeDecreaseSpeed;
	
    public GameObject AreaObject;
    public AudioSource EngineAudio;
	
	[UserProperty("Количество шагов прогресса")]
	public int ProgressSteps;
	[UserProperty("Минимальный временной шаг отсчета прогресса")]
	public float ProgressStepTimeMin;
	[UserProperty("Максимальный временной шаг отсчета прогресса")]
	public float ProgressStepTimeMax;

    [UserProperty("Минимальная скорость движения бэка")]
    public float AreaSpeedMin;
    [UserProperty("Максимальная скорость движения бэка")]
    public float AreaSpeedMax;

    public float PitchMax;
    public float PitchMin;

	public EventPoint OnGreen = new EventPoint();
	public EventPoint OnYellow = new EventPoint();
    public EventPoint OnRed = new EventPoint();
	public EventPoint OnProgress = new EventPoint();
    public EventPoint OnShowHelp = new EventPoint();
	
	/// <summary>
	/// Bands in order from fastest to slowest; full speed is the top of Green.
	/// </summary>
	private enum CurrentSpeedState
	{
		Green,
        Yellow,
        Red
	}
	
	private CurrentSpeedState m_currentSpeedState;
	/// <summary>
	/// The part of an acceleration that overflowed the current band, to be applied in the band
	/// above.
	/// </summary>
	private float m_remainderAccelerate;
	
	private float m_timer;
	private bool m_startGame;
	private int m_progressStepCount;
	/// <summary>
	/// Seconds per progress step. It starts at ProgressStepTimeMin, which is full speed, and grows
	/// as speed falls.
	/// </summary>
	private float m_currentProgressTime;

    private float m_currentAreaSpeed;

    private bool m_showHelp = true;

	void Start()
    {
        // Assigns and sends in one step, so the stored speed and the area object agree from the
        // start.
        AreaObject.SendMessage("SetSpeed", m_currentAreaSpeed = AreaSpeedMax);
	}
	
	[GEvents.EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
		DecreaseSpeed();
		m_currentProgressTime = ProgressStepTimeMin;
		GEvents.ActionEvent<ProgressTextHelper.ProgressReset>.Call(new ProgressTextHelper.ProgressReset(ProgressSteps));
		m_startGame = true;

        if (m_showHelp)
        {
            OnShowHelp.Raise(gameObject);
            m_showHelp = false;
        }
	}

    void Update()
    {
		// progress control
		if (m_startGame)
        {
			m_timer += Time.deltaTime;
			// The timer restarts at 0 instead of carrying the overshoot, so each step takes at
			// least m_currentProgressTime.
			if (m_timer >= m_currentProgressTime)
            {
				OnProgress.Raise(gameObject);
				m_timer = 0;
				m_progressStepCount++;
				
				// Counting stops after exactly ProgressSteps steps, and OnProgress is not raised
				// again until a restart.
				if (m_progressStepCount == ProgressSteps)
                {
					m_startGame = false;
				}
			}
		}
	}
    
	private void StopGame()
    {
		m_startGame = false;
		iTween.Stop(gameObject);
		StopAllCoroutines();
	}

	private void DecreaseSpeed()
    {
        // Drains the current band from 1 to 0 at rate SpeedDecrease; OnDecreaseSpeedComplete then
        // drops to the next band.
        iTween.ValueTo(gameObject, Utils.Hash("from", 1f, "to", 0f,
                                        "speed", SpeedDecrease, "easetype", iTween.EaseType.linear,
                                        "oncomplete", "OnDecreaseSpeedComplete", "force_ignore_physics", true,
                                        "oncompletetarget", gameObject,
                                        "onupdate", "OnSpeedUpdate",
                                        "onupdatetarget", gameObject));

	}

    private void OnSpeedUpdate(float value)
    {
		// Delta is measured against the bar before it is rewritten below, so the scale has to be
		// updated after this read.
		var delta = value - transform.localScale.y;
		
		// One band is a third of the full range, so losing a whole band (delta -1) adds a third of
		// the step time range. With Min 0.5 and Max 1.1, the time goes 0.5, 0.7, 0.9, 1.1 across
		// Green, Yellow and Red. Rising speed subtracts instead.
		m_currentProgressTime -= (delta / 3.0f) * (ProgressStepTimeMax - ProgressStepTimeMin);
		if (m_currentProgressTime < ProgressStepTimeMin)
        {
			m_currentProgressTime = ProgressStepTimeMin;
		}
		if (m_currentProgressTime > ProgressStepTimeMax)
        {
			m_currentProgressTime = ProgressStepTimeMax;
		}

        // The area speed uses the same third per band: with AreaSpeedMin 2 and AreaSpeedMax 8, it
        // falls 8, 6, 4, 2 as the three bands drain.
        m_currentAreaSpeed += (delta / 3.0f) * (AreaSpeedMax - AreaSpeedMin);
        if (m_currentAreaSpeed < AreaSpeedMin)
        {
            m_currentAreaSpeed = AreaSpeedMin;
        }
        if (m_currentAreaSpeed > AreaSpeedMax)
        {
            m_currentAreaSpeed = AreaSpeedMax;
        }
        AreaObject.SendMessage("SetSpeed", m_currentAreaSpeed);

        Vector3 scale = transform.localScale;
		scale.y = value;
		transform.localScale = scale;

        EngineAudio.pitch +=  (delta / 3.0f) * (PitchMax - PitchMin);
    }

    private void OnDecreaseSpeedComplete()
    {
        switch (m_currentSpeedState)
        {
            case CurrentSpeedState.Green:
                // The scale jumps back to 1 directly rather than through OnSpeedUpdate, so
                // refilling the bar does not count as regained speed.
                var scale = transform.localScale;
                scale.y = 1;
                transform.localScale = scale;
                OnYellow.Raise(gameObject);
                m_currentSpeedState = CurrentSpeedState.Yellow;
				DecreaseSpeed();
				break;
				
			case CurrentSpeedState.Yellow:
                var scale1 = transform.localScale;
                scale1.y = 1;
                transform.localScale = scale1;
				OnRed.Raise(gameObject);
				m_currentSpeedState = CurrentSpeedState.Red;
				DecreaseSpeed();
				break;
			
			// Red at 0 is the floor; nothing more happens until Accelerate runs.
			case CurrentSpeedState.Red:
				break;
        }
	}

	private void Accelerate()
    {
		// Cancels any running drain or pending pause, so only the acceleration tween drives the
		// bar.
		iTween.Stop(gameObject);
		StopAllCoroutines();

		m_remainderAccelerate = 0f;
        float val = transform.localScale.y + AccelerateValue;
		if (val > 1f)
        {
			// Example of overflow: Yellow at 0.7 with AccelerateValue 0.5 targets 1.2, which is
			// capped to 1, leaving 0.5 - 0.3 = 0.2 for the band above.
			m_remainderAccelerate = AccelerateValue - (1f - transform.localScale.y);
			val = 1f;
		}
		
        iTween.ValueTo(gameObject, Utils.Hash("from", transform.localScale.y, "to", val,
                                        "speed", AccelerateSpeed, "easetype", iTween.EaseType.easeOutCirc,
                                        "oncomplete", "OnAccelerateSpeedComplete", "force_ignore_physics", true,
                                        "oncompletetarget", gameObject,
                                        "onupdate", "OnSpeedUpdate",
                                        "onupdatetarget", gameObject));

	}

    private void OnAccelerateSpeedComplete()
    {
        switch (m_currentSpeedState)
        {
            // Green has no band above, so any overflow is dropped and the pause before draining
            // starts.
            case CurrentSpeedState.Green:
                StartCoroutine(WaitForPauseBeforeDecrease());
                break;
			
			case CurrentSpeedState.Yellow:
				// Only an overflow promotes the band; reaching exactly 1 stays in the same band.
				if (m_remainderAccelerate > 0f) {
					OnGreen.Raise(gameObject);
					m_currentSpeedState = CurrentSpeedState.Green;
				}
				AccelerateAction();
				break;
			
			case CurrentSpeedState.Red:
				if (m_remainderAccelerate > 0f) {
					OnYellow.Raise(gameObject);
					m_currentSpeedState = CurrentSpeedState.Yellow;
				}
				AccelerateAction();
				break;
        }
	}

	private void AccelerateAction()
    {
		if (m_remainderAccelerate > 0f)
        {
            var scale = transform.localScale;
            // Setting the new band to 0 directly keeps the band change out of OnSpeedUpdate; the
            // tween up to the remainder then counts as speed gained.
            scale.y = 0f;
            transform.localScale = scale;
            iTween.ValueTo(gameObject, Utils.Hash("from", 0f, "to", m_remainderAccelerate,
                                        "speed", AccelerateSpeed, "easetype", iTween.EaseType.easeOutCirc,
                                        "oncomplete", "OnAccelerateSpeedComplete", "force_ignore_physics", true,
                                        "oncompletetarget", gameObject,
                                        "onupdate", "OnSpeedUpdate",
                                        "onupdatetarget", gameObject));
			// Cleared so that the next completion in this band takes the pause branch.
			m_remainderAccelerate = 0f;
		}
		else
        {
			StartCoroutine(WaitForPauseBeforeDecrease());
		}
	}

	private IEnumerator WaitForPauseBeforeDecrease()
    {
		yield return new WaitForSeconds(PauseBeforeDecreaseSpeed);

        // Drains from wherever the bar is now rather than from 1, since an acceleration may have
        // left it part way.
        iTween.ValueTo(gameObject, Utils.Hash("from", transform.localScale.y, "to", 0f,
                                        "speed", SpeedDecrease, "easetype", iTween.EaseType.linear,
                                        "oncomplete", "OnDecreaseSpeedComplete", "force_ignore_physics", true,
                                        "oncompletetarget", gameObject,
                                        "onupdate", "OnSpeedUpdate",
                                        "onupdatetarget", gameObject));
	}
	
	
	[GEvents.EventHandler]
    void OnRestartGame(ActionRestartGame.RestartGame ev)
    {
		// Resets fully to the top of Green at maximum area speed and pitch; draining starts after
		// the usual pause.
		m_currentSpeedState = CurrentSpeedState.Green;
		m_remainderAccelerate = 0f;
		
		m_timer = 0;
		m_progressStepCount = 0;
		m_currentProgressTime = ProgressStepTimeMin;

        AreaObject.SendMessage("SetSpeed", m_currentAreaSpeed = AreaSpeedMax);
        EngineAudio.pitch = PitchMax;

        var scale = transform.localScale;
        scale.y = 1;
        transform.localScale = scale;

        StartCoroutine(WaitForPauseBeforeDecrease());

		m_startGame = true;
    }
}
