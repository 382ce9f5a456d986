/*
 * Drives a character's lifting pose by holding the MoveSnowBall clip frozen and scrubbing its
 * normalized time, with 0 as the resting pose and 1 as fully raised. Touch reparents the snowball,
 * tweens the pose up and sends SnowBallUp. CarryElapsed tweens it back to the resting pose, and
 * OnDownEnd then releases the ball with SnowBallDown. The resting pose follows the ball's size
 * through ChangeSizeSnowBall.
 */
using UnityEngine;

[UserComponent("ПАРАМЕТРЫ ДЕДА")]
[ComponentDescription(Name = "Ded Logic", WorkingScene = "scene-03")]
public class DedLogicS3 : ComponentBase
{
	public GameObject						SnowBallRoot;
	public Transform						RootForCarry;
	public Animation						TorsHelperAnim;
	public AnimationClip					MoveSnowBall;

	[UserProperty("Скорость анимации подьема и опускания кома")]
	public float							UpDownTime;

	public EventPoint						OnMove						= new EventPoint();
	public EventPoint						OnRestart          			= new EventPoint();
	public EventPoint						OnFailGame          		= new EventPoint();
	public EventPoint						OnBallUp					= new EventPoint();
	public EventPoint						OnCarryBall					= new EventPoint();

	/// <summary>
	/// Gates input: set by StartTellerIsDone and by restart, and cleared by FailGame.
	/// </summary>
	private bool							m_startGame;
	/// <summary>
	/// Blocks a second lift while one is in progress. It is cleared only in OnDownEnd or on
	/// restart.
	/// </summary>
	private bool							m_carry;
	private float 							m_currentSizeBall;

	private void Start()
	{
		// торс подбрасывания воздух
		TorsHelperAnim.Play(MoveSnowBall.name);
		// Speed 0 freezes the clip, so its pose comes only from normalizedTime.
		TorsHelperAnim[MoveSnowBall.name].speed = 0f;
		TorsHelperAnim[MoveSnowBall.name].normalizedTime = 0f;

		OnMove.Raise(gameObject);
	}

	[GEvents.EventHandler]
	private void OnMashaHided(Page.StartTellerIsDone ev)
	{
		m_startGame = true;
	}

	private void Touch()
	{
		if (!m_startGame || m_carry)
		{
			return;
		}

		// Reparenting makes the ball follow RootForCarry while it is held.
		SnowBallRoot.transform.parent = RootForCarry;

		iTween.ValueTo
		(
			gameObject,
			Utils.Hash
			(
				"from", 								m_currentSizeBall,
				"to", 									1f,
				"time",									UpDownTime,
				"easetype", 							iTween.EaseType.linear,
				"onupdate", 							"OnUpdate",
				"onupdatetarget", 						gameObject,
				"oncomplete", 							"OnUpEnd",
				"force_ignore_physics",					true,
				"oncompletetarget", 					gameObject
			)
		);

		m_carry = true;

		OnBallUp.Raise(gameObject);

		SnowBallRoot.SendMessage("SnowBallUp");
	}

	private void CarryElapsed()
	{
		if (!m_startGame)
		{
			return;
		}

		// торс подбрасывания воздух
		TorsHelperAnim.Play(MoveSnowBall.name);
		TorsHelperAnim[MoveSnowBall.name].speed = 0f;
		// Snaps the pose to fully raised before tweening down, so the descent starts from 1 even
		// if the lift had not finished.
		TorsHelperAnim[MoveSnowBall.name].normalizedTime = 1f;

		iTween.ValueTo
		(
			gameObject,
			Utils.Hash
			(
				"from", 								1f,
				"to", 									m_currentSizeBall,
				"time",									UpDownTime,
				"easetype", 							iTween.EaseType.linear,
				"onupdate", 							"OnUpdate",
				"onupdatetarget", 						gameObject,
				"oncomplete", 							"OnDownEnd",
				"force_ignore_physics",					true,
				"oncompletetarget", 					gameObject
			)
		);
	}

	private void ChangeSizeSnowBall(float value)
	{
		// Example: a ball halfway between its minimum and maximum sends 0.5, so the resting pose
		// and m_currentSizeBall become 0.35. The 0.7 factor keeps the resting pose below the
		// raised frame.
		TorsHelperAnim[MoveSnowBall.name].normalizedTime = m_currentSizeBall = Mathf.Clamp01(value * 0.7f);
	}

	private void FailGame()
	{
		m_startGame = false;

		// Stopping this object's tweens cancels any lift or lowering in progress, so OnUpEnd or
		// OnDownEnd will not run for it.
		iTween.Stop(gameObject);

		OnFailGame.Raise(gameObject);
	}

	[GEvents.EventHandler]
	private void OnRestartGame(ActionRestartGame.RestartGame ev)
	{
		// состояния старта игры и ее начало
		m_startGame = true;
		m_carry = false;

		// торс подбрасывания воздух
		TorsHelperAnim.Play(MoveSnowBall.name);
		TorsHelperAnim[MoveSnowBall.name].speed = 0f;
		TorsHelperAnim[MoveSnowBall.name].normalizedTime = 0f;

		OnRestart.Raise(gameObject);
	}

	private void OnUpdate(float value)
	{
		TorsHelperAnim[MoveSnowBall.name].normalizedTime = Mathf.Clamp01(value);
	}

	private void OnUpEnd()
	{
		OnCarryBall.Raise(gameObject);
	}

	private void OnDownEnd()
	{
		// сброс комка снега
		SnowBallRoot.transform.parent = null;
		SnowBallRoot.SendMessage("SnowBallDown");

		m_carry = false;
	}
}
