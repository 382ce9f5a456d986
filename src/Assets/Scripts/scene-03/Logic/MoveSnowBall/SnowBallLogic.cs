/*
 * Grows a snowball from MinSize to MaxSize in ProgressStepCount equal steps through chained value
 * tweens. Each finished step raises OnProgress and starts the next, while a child object spins in
 * a loop. Touching a Respawn-tagged object switches the chain to shrinking until the contact ends,
 * and reaching MinSize or a Finish object stops the ball and raises OnFence. Every size change is
 * sent to Ded as a fraction of the size range, and SnowBallUp and SnowBallDown pause and resume
 * the tweens while the ball is lifted.
 */
using UnityEngine;

[UserComponent("ПАРАМЕТРЫ КОМА СНЕГА")]
[ComponentDescription(Name = "SnowBall Logic", WorkingScene = "scene-03")]
public class SnowBallLogic : ComponentBase
{
	public GameObject						Ded;
	public GameObject						SnowBallChild;

	[UserProperty("Скорость вращения (время полного оборота)")]
	public float							RotationTime;
	[UserProperty("Минимальный размер кома (также нужно выставить его у самого объекта)")]
	public float							MinSize;
	[UserProperty("Максимальный размер кома")]
	public float							MaxSize;

	[UserProperty("Временной шаг отсчета прогресса")]
	public float							ProgressStepTime;
	[UserProperty("Количество шагов прогресс")]
	public int								ProgressStepCount;
	[UserProperty("Временной шаг уменьшения прогресса")]
	public float							DecreaseProgressTime;

	public EventPoint						OnWaterIce					= new EventPoint();
	public EventPoint						OnFence						= new EventPoint();
	public EventPoint						OnRestart					= new EventPoint();
	public EventPoint						OnProgress					= new EventPoint();
	/// <summary>
	/// World position captured in Start and restored when the ball touches a Finish object.
	/// </summary>
	private Vector3							m_storePosition				= Vector3.zero;

	private float							m_progressStep;
	private float							m_currentSize;
	/// <summary>
	/// Size at which the current tween ends. Each chained step moves it by one m_progressStep.
	/// </summary>
	private float 							m_targetSize;
	/// <summary>
	/// True while shrinking after a Respawn contact. OnProgressEnd reads it to choose between
	/// growing and shrinking.
	/// </summary>
	private bool							m_inWaterIce;
	/// <summary>
	/// True while the ball is lifted. Size updates and obstacle contacts are ignored then.
	/// </summary>
	private bool							m_ballInHand;

	private void Start()
	{
		m_storePosition = transform.position;

		iTween.RotateBy
		(
			SnowBallChild,
			Utils.Hash
			(
				"amount",								-Vector3.forward,
				"time",									RotationTime,
				"looptype",								iTween.LoopType.loop,
				"easetype", 							iTween.EaseType.linear
			)
		);

		// Example: MinSize 1, MaxSize 3 and ProgressStepCount 4 give a step of 0.5 and a first
		// target of 1.5. The targets are then 2, 2.5 and 3, and growth ends after four OnProgress
		// events.
		m_progressStep = (MaxSize - MinSize) / ProgressStepCount;
		m_targetSize = MinSize + m_progressStep;
	}

	/// <summary>
	/// Starts the first growth step from MinSize and resets the progress display to
	/// ProgressStepCount steps.
	/// </summary>
	[GEvents.EventHandler]
	private void OnMashaHided(Page.StartTellerIsDone ev)
	{
		// прогрессивный сдвиг кома снега
		iTween.ValueTo
		(
			gameObject,
			Utils.Hash
			(
				"from", 								MinSize,
				"to", 									m_targetSize,
				"time",									ProgressStepTime,
				"easetype", 							iTween.EaseType.linear,
				"onupdate", 							"OnProgressUpdate",
				"onupdatetarget", 						gameObject,
				"oncomplete", 							"OnProgressEnd",
				"force_ignore_physics",					true,
				"oncompletetarget", 					gameObject
			)
		);

		// начальный сброс прогрессбара
		GEvents.ActionEvent<ProgressTextHelper.ProgressReset>.Call(new ProgressTextHelper.ProgressReset(ProgressStepCount));
	}

	private void Stop()
	{
		iTween.Stop(gameObject);
		iTween.Stop(SnowBallChild);
	}

	/// <summary>
	/// Pausing rather than stopping lets SnowBallDown resume both tweens where they were. Clearing
	/// m_inWaterIce means a step that finishes after the ball is set down grows the ball instead of
	/// shrinking it.
	/// </summary>
	private void SnowBallUp()
	{
		iTween.Pause(gameObject);
		iTween.Pause(SnowBallChild);

		m_inWaterIce = false;
		m_ballInHand = true;
	}

	private void SnowBallDown()
	{
		m_ballInHand = false;

		iTween.Resume(gameObject);
		iTween.Resume(SnowBallChild);
	}

	private void OnProgressUpdate(float value)
	{
		// While the ball is lifted, the scale and m_currentSize keep their last values.
		if (!m_ballInHand)
		{
			Vector3 currentSize = transform.localScale;
			currentSize.x = currentSize.y = value;
			transform.localScale = currentSize;
			// Example: value 2 with MinSize 1 and MaxSize 3 sends 0.5 to Ded.
			Ded.SendMessage("ChangeSizeSnowBall", (value - MinSize) / (MaxSize - MinSize));

            // Trigger handlers start their interrupting tweens from this size, so the ball does
            // not jump.
            m_currentSize = value;
		}
	}

	private void OnProgressEnd()
	{
		if (!m_inWaterIce)
		{
			OnProgress.Raise(gameObject);

			// Growth ends once the target reaches MaxSize, and no further tween is queued.
			if (m_targetSize < MaxSize)
			{
				// увеличение кома снега, пока он не достиг максимального размера
				iTween.ValueTo
				(
					gameObject,
					Utils.Hash
					(
						"from", 							m_targetSize,
						"to", 								m_targetSize + m_progressStep,
						"time",								ProgressStepTime,
						"easetype", 						iTween.EaseType.linear,
						"onupdate", 						"OnProgressUpdate",
						"onupdatetarget", 					gameObject,
						"oncomplete", 						"OnProgressEnd",
						"force_ignore_physics",				true,
						"oncompletetarget", 				gameObject
					)
				);

				m_targetSize += m_progressStep;
			}
		}
		else if (!m_ballInHand)
		{
			// Each finished shrink step starts another one step smaller and raises OnWaterIce. At
			// MinSize the ball and its spin stop and OnFence is raised.
			if (m_targetSize > MinSize)
			{
				// уменьшение кома снега, пока он не достиг минимального размера
				iTween.ValueTo
				(
					gameObject,
					Utils.Hash
					(
						"from", 							m_targetSize,
						"to", 								m_targetSize - m_progressStep,
						"time",								DecreaseProgressTime,
						"easetype", 						iTween.EaseType.linear,
						"onupdate", 						"OnProgressUpdate",
						"onupdatetarget", 					gameObject,
						"oncomplete", 						"OnProgressEnd",
						"force_ignore_physics",				true,
						"oncompletetarget", 				gameObject
					)
				);

				m_targetSize -= m_progressStep;

				// событие на снижение размера кома
				OnWaterIce.Raise(gameObject);
			}
			else
			{
				// остановка снежного кома
				iTween.Stop(gameObject);
				iTween.Stop(SnowBallChild);

				OnFence.Raise(gameObject);
			}
		}
	}

	private void OnTriggerEnter(Collider colliderInfo)
	{
		// Cuts the running tween and shrinks from the present size to one step below the old
		// target.
		if (colliderInfo.gameObject.tag == "Respawn")
		{
			if (!m_ballInHand)
			{
				iTween.Stop(gameObject);
				m_targetSize -= m_progressStep;

				iTween.ValueTo
				(
					gameObject,
					Utils.Hash
					(
						"from", 								m_currentSize,
						"to", 									m_targetSize,
						"time",									DecreaseProgressTime,
						"easetype", 							iTween.EaseType.linear,
						"onupdate", 							"OnProgressUpdate",
						"onupdatetarget", 						gameObject,
						"oncomplete", 							"OnProgressEnd",
						"force_ignore_physics",					true,
						"oncompletetarget", 					gameObject
					)
				);

				// Keeps OnProgressEnd shrinking and stops OnTriggerStay from starting a second
				// shrink.
				m_inWaterIce = true;
			}
		}
		else if (colliderInfo.gameObject.tag == "Finish")
		{
			// Touching a Finish object halts everything, detaches the ball and puts it back at its
			// start position and rotation.
			iTween.Stop(SnowBallChild);
			iTween.Stop(gameObject);

			// снежный ком на ограде (конец игры)
			transform.parent = null;
			transform.position = m_storePosition;
			transform.rotation = Quaternion.identity;

			OnFence.Raise(gameObject);
		}
	}

	private void OnTriggerStay(Collider colliderInfo)
	{
		// Handles a ball set down while it already overlaps an obstacle, because OnTriggerEnter
		// was skipped or SnowBallUp cleared the flag. The first stay frame then starts one shrink.
		if (m_inWaterIce || m_ballInHand)
		{
			return;
		}

		if (colliderInfo.gameObject.tag == "Respawn" && !m_ballInHand)
		{
			iTween.Stop(gameObject);
			m_targetSize -= m_progressStep;

			iTween.ValueTo
			(
				gameObject,
				Utils.Hash
				(
					"from", 								m_currentSize,
					"to", 									m_targetSize,
					"time",									DecreaseProgressTime,
					"easetype", 							iTween.EaseType.linear,
					"onupdate", 							"OnProgressUpdate",
					"onupdatetarget", 						gameObject,
					"oncomplete", 							"OnProgressEnd",
					"force_ignore_physics",					true,
					"oncompletetarget", 					gameObject
				)
			);

			m_inWaterIce = true;
		}
	}

	private void OnTriggerExit(Collider colliderInfo)
	{
		if (colliderInfo.gameObject.tag == "Respawn")
		{
			// Leaving the obstacle raises the target one step and resumes growth from the current
			// size at the normal step time.
			if (m_inWaterIce)
			{
				iTween.Stop(gameObject);
				m_targetSize += m_progressStep;

				iTween.ValueTo
				(
					gameObject,
					Utils.Hash
					(
						"from", 								m_currentSize,
						"to", 									m_targetSize,
						"time",									ProgressStepTime,
						"easetype", 							iTween.EaseType.linear,
						"onupdate", 							"OnProgressUpdate",
						"onupdatetarget", 						gameObject,
						"oncomplete", 							"OnProgressEnd",
						"force_ignore_physics",					true,
						"oncompletetarget", 					gameObject
					)
				);

				m_inWaterIce = false;
			}
		}
	}

	/// <summary>
	/// Resets the flags, the scale and Ded's pose, restarts the spin, and restarts growth from
	/// MinSize toward the first target.
	/// </summary>
	[GEvents.EventHandler]
	private void OnRestartGame(ActionRestartGame.RestartGame ev)
	{
		// результативное событие
		OnRestart.Raise(gameObject);

		// переменные 
		m_inWaterIce = false;
		m_ballInHand = false;

		// возвращение размера кома к начальному
		Vector3 currentSize = transform.localScale;
		currentSize.x = currentSize.y = MinSize;
		transform.localScale = currentSize;
		// 0 puts Ded's resting pose at the bottom, matching MinSize.
		Ded.SendMessage("ChangeSizeSnowBall", 0f);

		// вращение кома снега
		iTween.RotateBy
		(
			SnowBallChild,
			Utils.Hash
			(
				"amount",								-Vector3.forward,
				"time",									RotationTime,
				"looptype",								iTween.LoopType.loop,
				"easetype", 							iTween.EaseType.linear
			)
		);

		// прогрессивный сдвиг кома снега
		m_targetSize = MinSize + m_progressStep;

		iTween.ValueTo
		(
			gameObject,
			Utils.Hash
			(
				"from", 								MinSize,
				"to", 									m_targetSize,
				"time",									ProgressStepTime,
				"easetype", 							iTween.EaseType.linear,
				"onupdate", 							"OnProgressUpdate",
				"onupdatetarget", 						gameObject,
				"oncomplete", 							"OnProgressEnd",
				"force_ignore_physics",					true,
				"oncompletetarget", 					gameObject
			)
		);
	}
}
