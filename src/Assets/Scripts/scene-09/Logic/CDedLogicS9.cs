/*
 * Runs a phased touch sequence for this object. Its collider stays off until the teller finishes.
 * Touch raises the event for m_currentPhase when the green zone flag is set, and OnFail otherwise.
 * NextPhase advances the phase and turns the collider back on, and ChangeGvozdState swaps the
 * upper and lower object for the current phase.
 */
using System;
using UnityEngine;

// Управляет активацией-деактивацией Гвоздей и порогом успеха Быглха для удара ботинком по лезвию.

[ComponentDescriptionAttribute(Name = "Ded Logic", WorkingScene = "scene-09")]
public class CDedLogicS9 : ComponentBase
{

	public GameObject[] GvozdUpper;
	public GameObject[] GvozdLower;

    public EventPoint OnPhase1 = new EventPoint();
    public EventPoint OnPhase2 = new EventPoint();
    public EventPoint OnPhaseEnd = new EventPoint();
    public EventPoint OnFail = new EventPoint();
	
	private int m_currentPhase;
	private bool m_inGreenZone;

	void Start()
    {
		collider.enabled = false;
	}

    [GEvents.EventHandler]
    void OnMashaHided(Page.StartTellerIsDone ev)
    {
        collider.enabled = true;
    }

	private void SetGreenZone(int state)
    {
        // Any positive state means inside the green zone; zero or a negative value means outside.
        m_inGreenZone = (state > 0) ? true : false;
    }

    private void NextPhase()
    {
        m_currentPhase++;
		collider.enabled = true;
    }

	private void ChangeGvozdState()
    {
		// Both arrays need an element at index m_currentPhase.
		GvozdUpper[m_currentPhase].SetActiveRecursively(false);
		GvozdLower[m_currentPhase].SetActiveRecursively(true);
	}
		
    private void Touch()
    {
        if (m_inGreenZone)
        {
            // A phase of 4 or more raises nothing, even inside the green zone.
            switch (m_currentPhase)
            {
                case 0:
                    OnPhase1.Raise(gameObject);
                    break;
                case 1:
                    OnPhase2.Raise(gameObject);
                    break;

                // third phase is equals to first phase
                case 2:
                    OnPhase1.Raise(gameObject);
                    break;

                // last phase
                case 3:
                    OnPhaseEnd.Raise(gameObject);
                    break;
            }
        }
        else
        {
            OnFail.Raise(gameObject);
        }
    }
}
