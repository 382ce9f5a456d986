/*
 * Spawns obstacles from a shuffled queue at ObstacleFreq intervals and tweens each one to its end
 * point, where it is destroyed. At the same time it counts game time to raise OnProgress at fixed
 * intervals. Both start on StartTellerIsDone, which also resets the progress display, and stop
 * through EndGame. A restart destroys the Respawn-tagged objects, reshuffles, zeroes the timer and
 * resumes spawning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[UserComponent("ПАРАМЕТРЫ ИГРЫ")]
[ComponentDescription(Name = "Obstacle Object Logic", WorkingScene = "scene-05")]
public class CObstacleLogicS5 : ComponentBase
{
	[SerializeField]
	public List<ObstacleObjectData>				Obstacles;

	[UserProperty("Время игры")]
	public float								GameTime;
	[UserProperty("Количество шагов прогресса")]
	public int									ProgressStepCount;
	[UserProperty("Скорость движения препятствий")]
	public float								MoveSpeed;
	[UserProperty("Частота появления препятствий")]
	public float								ObstacleFreq;

	public EventPoint							OnProgress					= new EventPoint();
	public EventPoint							OnRestart					= new EventPoint();

	[System.Serializable]
	public class ObstacleObjectData
	{
		public GameObject						Obj;
		public Transform						BirthPoint;
		public Transform						EndPoint;
	}

	private List<int>							m_indexesObstacle			= new List<int>();
	private float 								m_timer;
	private float 								m_progressStepTime;
	/// <summary>
	/// Starts true, so neither the timer nor spawning runs before StartTellerIsDone.
	/// </summary>
	private bool								m_endGame					= true;

	private void Start()
	{
		// The divisor is one less than the step count. Example: GameTime 60 and ProgressStepCount
		// 7 give one OnProgress every 10 s, and a count of 1 gives an infinite interval, so
		// OnProgress never fires.
		m_progressStepTime = GameTime / (ProgressStepCount - 1);

		for (int i = 0; i < Obstacles.Count; i++)
		{
			m_indexesObstacle.Add(i);
		}

		m_indexesObstacle = Randomizer.PermutateList(m_indexesObstacle);
	}

	[GEvents.EventHandler]
	private void OnMashaHided(Page.StartTellerIsDone ev)
	{
		GEvents.ActionEvent<ProgressTextHelper.ProgressReset>.Call(new ProgressTextHelper.ProgressReset(ProgressStepCount));
		m_endGame = false;
		StartCoroutine(WaitForObstacleBirth());
	}

	private IEnumerator WaitForObstacleBirth()
	{
		yield return new WaitForSeconds(ObstacleFreq);

		ObstacleMove();

		// After EndGame, the coroutine still spawns the obstacle it was waiting on and then stops
		// rescheduling.
		if (!m_endGame)
		{
			StartCoroutine(WaitForObstacleBirth());
		}
	}

	private void ObstacleMove()
	{
		ObstacleObjectData obstacle = Obstacles[m_indexesObstacle[0]];
		GameObject npc = GameObject.Instantiate(obstacle.Obj, obstacle.BirthPoint.position, obstacle.BirthPoint.rotation) as GameObject;
		npc.SetActive(true);

		iTween.MoveTo
		(
			npc,
			Utils.Hash
			(
				"position", 							obstacle.EndPoint,
				"speed",								MoveSpeed * 1050f,
				"easetype", 							iTween.EaseType.linear,
				"oncomplete", 							"OnObstacleMoveComplete",
				"force_ignore_physics",					true,
				"oncompletetarget", 					gameObject,
				// параметр для остановки (destroy) - в зависимости от результата перемещения объекта
				"oncompleteparams", 					npc
			)
		);

		// Once the queue is empty, it is refilled with every index and reshuffled, so each
		// obstacle appears once per round.
		m_indexesObstacle.RemoveAt(0);

		if (m_indexesObstacle.Count == 0)
		{
			for (int i = 0; i < Obstacles.Count; i++)
			{
				m_indexesObstacle.Add(i);
			}

			m_indexesObstacle = Randomizer.PermutateList(m_indexesObstacle);
		}
	}

	private void OnObstacleMoveComplete(GameObject sender)
	{
		Destroy(sender);
	}

	[GEvents.EventHandler]
	private void OnRestartGame(ActionRestartGame.RestartGame ev)
	{
		// результативное событие
		OnRestart.Raise(gameObject);

		// Only Respawn-tagged objects are destroyed. m_endGame is cleared even if EndGame had been
		// called, so play resumes.
		StopAllCoroutines();

		GameObject[] respawns = GameObject.FindGameObjectsWithTag("Respawn");

		foreach (GameObject respawn in respawns)
		{
			Destroy(respawn);
		}

		m_indexesObstacle.Clear();

		for (int i = 0; i < Obstacles.Count; i++)
		{
			m_indexesObstacle.Add(i);
		}

		m_indexesObstacle = Randomizer.PermutateList(m_indexesObstacle);

		m_endGame = false;
		m_timer = 0f;

		StartCoroutine(WaitForObstacleBirth());
	}

	private void Update()
	{
		if (!m_endGame)
		{
			m_timer += Time.deltaTime;

			// Resetting to zero instead of subtracting drops each frame's overshoot, so every
			// interval lasts slightly longer than m_progressStepTime.
			if (m_timer >= m_progressStepTime)
			{
				m_timer = 0f;

				OnProgress.Raise(gameObject);
			}
		}
	}

	// конец игры
	private void EndGame()
	{
		// Stops the progress timer at once. Spawning ends after the pending spawn.
		m_endGame = true;
	}
}
