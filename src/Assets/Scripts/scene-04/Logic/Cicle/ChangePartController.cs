/*
 * Moves an arrow between the PartPositions transforms with PartUp and PartDown, wrapping from one
 * end to the other, and shows the matching TaskHeaders entry in upper case as the task text. A
 * move within range tweens the arrow for 0.25 s, and on arrival tells ElementController the new
 * index and raises OnChanged. A wrap only changes the index and raises OnCicleChange with the
 * arrow, which stays put until SetCiclePos places it.
 */
using UnityEngine;

[ComponentDescription(Name = "Change Body Part Controller", WorkingScene = "scene-04")]
public class ChangePartController : ComponentBase
{
	public GameObject						HorizontalArrow;
	public Transform[]						PartPositions;
	public string[]							TaskHeaders;
	public GameObject						ElementController;

	public EventPoint						OnCicleChange				= new EventPoint();
    public EventPoint                       OnChanged                   = new EventPoint();

	/// <summary>
	/// Indexes both PartPositions and TaskHeaders, so TaskHeaders needs at least as many entries as
	/// there are positions.
	/// </summary>
	private int								m_currentPosition			= 0;

	[GEvents.EventHandler]
	private void OnMashaHided(Page.StartTellerIsDone ev)
	{
		GEvents.ActionEvent<ServiceText.SetTaskText>.Call(new ServiceText.SetTaskText { Text = TaskHeaders[m_currentPosition].ToUpper() });
	}

	private void PartUp()
	{
		int moveToPosition = m_currentPosition - 1;

		if (moveToPosition >= 0)
		{
			iTween.MoveTo
			(
				HorizontalArrow,
				Utils.Hash
				(
					"position", 							PartPositions[moveToPosition].position,
					"time",									0.25f,
					"easetype", 							iTween.EaseType.easeOutQuad,
					"oncomplete", 							"OnMoveComplete",
					"oncompletetarget", 					gameObject
				)
			);

			m_currentPosition = moveToPosition;
		}
		else
		{
			// Example: with 5 positions, PartUp at index 0 sets index 4 without tweening, so
			// ChangeCurrentPart is not sent on a wrap.
			m_currentPosition = PartPositions.Length - 1;

			OnCicleChange.Raise(HorizontalArrow);
		}

		GEvents.ActionEvent<ServiceText.SetTaskText>.Call(new ServiceText.SetTaskText { Text = TaskHeaders[m_currentPosition].ToUpper() });
	}

	private void PartDown()
	{
		int moveToPosition = m_currentPosition + 1;

		if (moveToPosition < PartPositions.Length)
		{
			iTween.MoveTo
			(
				HorizontalArrow,
				Utils.Hash
				(
					"position", 							PartPositions[moveToPosition].position,
					"time",									0.25f,
					"easetype", 							iTween.EaseType.easeOutQuad,
					"oncomplete", 							"OnMoveComplete",
					"oncompletetarget", 					gameObject
				)
			);

			m_currentPosition = moveToPosition;
		}
		else
		{
			m_currentPosition = 0;

			OnCicleChange.Raise(HorizontalArrow);
		}

		GEvents.ActionEvent<ServiceText.SetTaskText>.Call(new ServiceText.SetTaskText { Text = TaskHeaders[m_currentPosition].ToUpper() });
	}

	private void SetCiclePos()
	{
		HorizontalArrow.transform.position = PartPositions[m_currentPosition].position;
	}

	private void OnMoveComplete()
	{
		// ElementController receives the index only after the arrow arrives.
		ElementController.SendMessage("ChangeCurrentPart", m_currentPosition);
        OnChanged.Raise(gameObject);
	}
}
