/*
 * Spawns obstacle clones at ObstacleFreq intervals once the StartTellerIsDone event arrives, and
 * tweens each clone linearly from its birth point to its end point, where it is destroyed.
 * Obstacles are drawn from a shuffled queue of indices, so each one appears once before the queue
 * is refilled and reshuffled. StopMoving freezes spawning and every running move on Respawn and
 * Finish tagged objects. A restart instead destroys those objects, reshuffles, clears the two help
 * flags and starts spawning again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[UserComponent("ПАРАМЕТРЫ КОНТРОЛЛЕРА ПРЕПЯТСТВИЙ")]
[ComponentDescription(Name = "Obstacle Object Logic", WorkingScene = "scene-03")]
public class CObstacleLogicS3 : ComponentBase
{
	[SerializeField]
	public List<ObstacleObjectData>			Obstacles;

	[UserProperty("Скорость движения")]
	public float							MoveSpeed;
	[UserProperty("Частота появления препятствий")]
	public float							ObstacleFreq;
	public EventPoint						OnRestart					= new EventPoint();

	[System.Serializable]
	public class ObstacleObjectData
	{
		public GameObject					Obj;
		public Transform					BirthPoint;
		public Transform					EndPoint;
	}

	/// <summary>
	/// Shuffled indices into Obstacles. The front index is spawned next and then removed.
	/// </summary>
	private List<int>						m_indexesObstacle			= new List<int>();

	private bool 							m_showDedHelp;
	private bool 							m_showZaborHelp;

	private void Start()
	{
		for (int i = 0; i < Obstacles.Count; i++)
		{
			m_indexesObstacle.Add(i);
		}

		m_indexesObstacle = Randomizer.PermutateList(m_indexesObstacle);
	}

	/// <summary>
	/// Returns false on the first call after start or restart and true on every later call, because
	/// the flag is set only after it is read.
	/// </summary>
	public bool IsShowDedHelp()
	{
		bool result = m_showDedHelp;
		m_showDedHelp = true;

		return result;
	}

	public bool IsShowZaborHelp()
	{
		bool result = m_showZaborHelp;
		m_showZaborHelp = true;

		return result;
	}

	[GEvents.EventHandler]
	private void OnMashaHided(Page.StartTellerIsDone ev)
	{
		StartCoroutine(WaitForObstacleBirth());
	}

	/// <summary>
	/// Waits, spawns one obstacle, then starts a fresh copy of itself, so spawning repeats until
	/// StopAllCoroutines is called.
	/// </summary>
	private IEnumerator WaitForObstacleBirth()
	{
		yield return new WaitForSeconds(ObstacleFreq);

		ObstacleMove();

		StartCoroutine(WaitForObstacleBirth());
	}

	private void ObstacleMove()
	{
		// With an empty Obstacles list the queue has no front index, and this indexing throws.
		ObstacleObjectData obstacle = Obstacles[m_indexesObstacle[0]];
		GameObject npc = GameObject.Instantiate(obstacle.Obj, obstacle.BirthPoint.position, obstacle.BirthPoint.rotation) as GameObject;
		npc.SetActive(true);

		// The clone itself is passed as the completion parameter, so OnObstacleMoveComplete
		// destroys exactly the instance that arrived.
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

		m_indexesObstacle.RemoveAt(0);

		// After the last index is used, the queue is rebuilt as 0 to Count-1 and reshuffled.
		// Example: with 3 obstacles, 3 spawns empty it and the 4th spawn draws from a new order.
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

	/// <summary>
	/// Stops spawning and halts the tweens on tagged objects, but leaves the objects where they
	/// are.
	/// </summary>
	private void StopMoving()
	{
		StopAllCoroutines();

		// препятствия (деды, заборы)
		GameObject[] respawns = GameObject.FindGameObjectsWithTag("Respawn");
		foreach (GameObject respawn in respawns)
		{
			iTween.Stop(respawn);
		}

		// враги (собаки)
		GameObject[] finishs = GameObject.FindGameObjectsWithTag("Finish");
		foreach (GameObject finish in finishs)
		{
			iTween.Stop(finish);
		}
	}

	[GEvents.EventHandler]
	private void OnRestartGame(ActionRestartGame.RestartGame ev)
	{
		StopAllCoroutines();

		GameObject[] respawns = GameObject.FindGameObjectsWithTag("Respawn");

		foreach (GameObject respawn in respawns)
		{
			Destroy(respawn);
		}

		GameObject[] finishs = GameObject.FindGameObjectsWithTag("Finish");

		foreach (GameObject finish in finishs)
		{
			Destroy(finish);
		}

		m_indexesObstacle.Clear();
		
		for (int i = 0; i < Obstacles.Count; i++)
		{
			m_indexesObstacle.Add(i);
		}

		m_indexesObstacle = Randomizer.PermutateList(m_indexesObstacle);

		// Clearing the flags makes both help checks return false once more.
		m_showDedHelp = false;
		m_showZaborHelp = false;

		StartCoroutine(WaitForObstacleBirth());

		OnRestart.Raise(gameObject);
	}
}
