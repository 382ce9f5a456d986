/*
 * Moves Runner back and forth between LowerBoard and UpperBoard with linear iTween moves, each leg
 * lasting TimeCicle seconds. It reports when the runner crosses into or out of the band between
 * GreenZoneLower and GreenZoneUpper. The two completion callbacks start each other's leg, so the
 * loop runs until the tween is stopped or paused. OnUpdate runs on every tween update but raises
 * an event only when the zone changes, not on every frame. IncreaseSpeed shortens the cycle and
 * restarts from the bottom.
 */
using UnityEngine;

[ComponentDescriptionAttribute(Name = "Runner Indicator Logic", WorkingScene = "scene-09")]
[UserComponent("ПАРАМЕТРЫ БЕГУНКА")]
public class CRunnerIndicatorLogic : ComponentBase {

    public GameObject Runner;
	public GameObject GreenZone;

	public Transform UpperBoard;
	public Transform LowerBoard;

	public Transform GreenZoneUpper;
	public Transform GreenZoneLower;
	
	[UserProperty("Скорость движения в секундах, время прохождения от низа до верха")]
	public float TimeCicle;
	[UserProperty("Инкрементация скорости, после успешного удара")]
	public float TimeCicleIncrease;
	
	public EventPoint OnGreenZone = new EventPoint();
	public EventPoint OnRedZone = new EventPoint();
    public EventPoint OnShowHelp = new EventPoint();
	
	/// <summary>
	/// The two flags flip together. The runner starts counted as red, so its first entry into the
	/// band raises OnGreenZone.
	/// </summary>
	private bool m_greenZone;
	private bool m_redZone = true;
	
	/// <summary>
	/// Counts help prompts; help is raised only on the first two entries into the green band.
	/// </summary>
	private int m_showHelpCount;

	void Start()
    {
        // set start position
		Runner.transform.position = LowerBoard.position;
	}

    [GEvents.EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        // start animation of movement
        iTween.MoveTo(Runner, Utils.Hash("position", UpperBoard.position, 
                                                          "time", TimeCicle, "easetype", iTween.EaseType.linear,
                                                          "oncomplete", "OnUpperComplete", "force_ignore_physics", true,
                                                          "oncompletetarget", gameObject, 
                                                          "onupdate", "OnUpdate",
                                                          "onupdatetarget", gameObject));
    }
	
	private void StopRunner()
    {
		// Pausing keeps the tween's progress, so ResumeRunner continues the same leg.
		iTween.Pause(Runner);
	}

    private void ResumeRunner()
    {
        iTween.Resume(Runner);
    }

    private void IncreaseSpeed()
    {
        // Stopping the running leg drops its completion callback, leaving only the new loop.
        iTween.Stop(Runner);

        // Divides the leg time: TimeCicle 2 with TimeCicleIncrease 1.25 becomes 1.6, then 1.28 on
        // the next call. A factor above 1 speeds the runner up.
        TimeCicle = TimeCicle / TimeCicleIncrease;
        Runner.transform.position = LowerBoard.position;

        iTween.MoveTo(Runner, Utils.Hash("position", UpperBoard.position,
                                                          "time", TimeCicle, "easetype", iTween.EaseType.linear,
                                                          "oncomplete", "OnUpperComplete", "force_ignore_physics", true,
                                                          "oncompletetarget", gameObject,
                                                          "onupdate", "OnUpdate",
                                                          "onupdatetarget", gameObject));
    }

	private void OnUpdate()
    {
        // Inclusive band check on y only.
        if (Runner.transform.position.y >= GreenZoneLower.position.y && Runner.transform.position.y <= GreenZoneUpper.position.y)
        {
            if (m_redZone && !m_greenZone)
            {
                OnGreenZone.Raise(gameObject);
                m_greenZone = true;
                m_redZone = false;

                if (m_showHelpCount < 2)
                {
                    OnShowHelp.Raise(gameObject);
                    m_showHelpCount++;
                }
            }
        }
        else
        {
            if (!m_redZone && m_greenZone)
            {
                OnRedZone.Raise(gameObject);
                m_greenZone = false;
                m_redZone = true;
            }
        }
	}

	private void OnUpperComplete()
    {
		iTween.MoveTo(Runner, Utils.Hash("position", LowerBoard.position,
                                                          "time", TimeCicle, "easetype", iTween.EaseType.linear,
                                                          "oncomplete", "OnLowerComplete", "force_ignore_physics", true,
                                                          "oncompletetarget", gameObject, 
                                                          "onupdate", "OnUpdate",
                                                          "onupdatetarget", gameObject));
	}

	private void OnLowerComplete()
    {
		iTween.MoveTo(Runner, Utils.Hash("position", UpperBoard.position,
                                                          "time", TimeCicle, "easetype", iTween.EaseType.linear,
                                                          "oncomplete", "OnUpperComplete", "force_ignore_physics", true,
                                                          "oncompletetarget", gameObject, 
                                                          "onupdate", "OnUpdate",
                                                          "onupdatetarget", gameObject));
	}
}
