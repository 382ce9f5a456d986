/*
 * Runs the turn order between two kids. The StartTellerIsDone event makes the current kid build a
 * figure, and finishing the build puts the other kid into shoot mode. ShootComplete then arms the
 * wait for the jump. When the jump completes, the kid index swaps and the next build starts after
 * PauseBeforeNextFigure. After StopGame, the next jump completion ends the game instead.
 */
using UnityEngine;
using System.Collections;

[ComponentDescription(Name = "Judge Kid Logic", WorkingScene = "scene-02")]
[UserComponent("ПАРАМЕТРЫ СУДЬИ")]
public class JudgeKidLogic : ComponentBase
{
	[UserProperty("Задержка(пауза) перед показом следующей фигуры")]
	public float PauseBeforeNextFigure;

	/// <summary>
	/// 0 selects the left kid and 1 the right one; no other value raises anything.
	/// </summary>
	private int m_currentKid;
	private bool m_waitJumpComplete;
	private bool m_stopGame;

	public EventPoint OnLeftKidBuilding = new EventPoint();
	public EventPoint OnRightKidBuilding = new EventPoint();
	public EventPoint OnLeftKidShootMode = new EventPoint();
	public EventPoint OnRightKidShootMode = new EventPoint();
	public EventPoint OnIdle = new EventPoint();
	public EventPoint OnProgress = new EventPoint();
	public EventPoint OnCompleteGame = new EventPoint();
	public EventPoint OnShowHelp = new EventPoint();
	public EventPoint OnHit = new EventPoint();

	private bool m_showHelp = true;

	[GEvents.EventHandlerAttribute]
	private void OnMashaHided(Page.StartTellerIsDone ev)
	{
		KidBuildFigure();
	}

	private void BuildingComplete()
	{
		KidShootMode();
	}

	private void ShootComplete()
	{
		m_waitJumpComplete = true;
		OnProgress.Raise(gameObject);
	}

	private void ShowHelp()
	{
		// The help is raised at most once.
		if (m_showHelp)
		{
			m_showHelp = false;
			OnShowHelp.Raise(gameObject);
		}
	}

	private void KidBuildFigure()
	{
		switch (m_currentKid)
		{
		case 0:
			OnLeftKidBuilding.Raise(gameObject);
			break;
		case 1:
			OnRightKidBuilding.Raise(gameObject);
			break;
		}
	}

	private void KidShootMode()
	{
		switch (m_currentKid)
		{
		case 0:
			OnRightKidShootMode.Raise(gameObject);
			break;
		case 1:
			OnLeftKidShootMode.Raise(gameObject);
			break;
		}
	}

	private void JumpComplete()
	{
		// A stop ends the game on the next jump, even if no shot is pending.
		if (m_stopGame)
		{
			OnIdle.Raise(gameObject);
			OnCompleteGame.Raise(gameObject);
			return;
		}

		// A jump completion without a ShootComplete before it is ignored.
		if (m_waitJumpComplete)
		{
			OnIdle.Raise(gameObject);
			m_waitJumpComplete = false;
			switch (m_currentKid)
			{
			case 0:
				m_currentKid = 1;
				break;
			case 1:
				m_currentKid = 0;
				break;
			}
			StartCoroutine(WaitForPause());
		}
	}

	private IEnumerator WaitForPause()
	{
		yield return new WaitForSeconds(PauseBeforeNextFigure);
		KidBuildFigure();
	}

	private void StopGame()
	{
		m_stopGame = true;
	}
}
