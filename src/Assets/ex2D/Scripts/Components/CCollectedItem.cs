/*
 * Lets a scene object be dragged onto a CItemsCollector and tracks whether it has been collected.
 * StartDrag decides whether a drag may begin, and un-collects the item first when that is allowed.
 * The collector then calls NotifyCollected or Reject. A drag that stops sends the item back along
 * a two-stage tween to the position stored in Awake. m_hostCollector and m_isCollected are set
 * together in NotifyCollected and cleared in UndoCollect, which also tells the host collector so
 * it can reopen its matching entry.
 */
using System;
using System.Collections;
using UnityEngine;

[ComponentDescription(Name = "Collected Item")]
public class CCollectedItem : ComponentBase, IDragSource
{
	public static readonly string NoneItemUid = "_none_item_";
	private static readonly string BadItemUid = "_bad_item_";

	public bool AllowDrag;
	public bool AllowUnCollect;
	public bool IsBadItem;
	public string ItemUid = string.Empty;
	public EventPoint OnCollected = new EventPoint();
	public EventPoint OnUnCollected = new EventPoint();
	public EventPoint OnRejected = new EventPoint();
	public EventPoint OnReturnStart = new EventPoint();
	public EventPoint OnReturnEnd = new EventPoint();
	public bool PlaceNearCameraOnCollected;
	public bool ReturnToStartPosition = true;
	private bool m_isCollected;
	private bool m_dragInProcess;
	private CItemsCollector m_hostCollector;
	private Vector3 m_storedPosition = Vector3.zero;

	#region IDragSource implementation
	/// <summary>
	/// Returns this when dragging is allowed and the item is either not collected, or collected
	/// with AllowUnCollect set, in which case it is un-collected before the drag begins; other
	/// cases return null and no drag starts.
	/// </summary>
	IDragSource IDragSource.StartDrag()
	{
		if (AllowDrag)
		{
			if (IsCollected)
			{
				if (AllowUnCollect)
				{
					UndoCollect();
					m_dragInProcess = true;
				}
			}
			else
			{
				m_dragInProcess = true;
			}
		}

		return m_dragInProcess ? this : null;
	}

	void IDragSource.DragPerformed(IDragDestination dst)
	{
		m_dragInProcess = false;
	}

	void IDragSource.DragStoped()
	{
		m_dragInProcess = false;

		if (ReturnToStartPosition)
		{
				MoveToStartPosition();
		}
	}
	#endregion

	#region MonoBehavoiur
	private void Awake()
	{
		Utils.SetupDefaultCollider(gameObject);
		OnRelocated();
	}

	/// <summary>
	/// Records the current position as the return target; Awake calls it so the item returns to
	/// where it was placed in the scene.
	/// </summary>
	private void OnRelocated()
	{
		m_storedPosition = transform.position;
	}
	#endregion MonoBehavoiur

	#region Public interface
	public bool IsCollected
	{
		get { return m_isCollected; }
	}

	/// <summary>
	/// An invalid item is never accepted by CItemsCollector: it is flagged bad, or its uid is null,
	/// empty, or one of the two reserved marker uids.
	/// </summary>
	public bool IsInvalid
	{
		get { return IsBadItem || ItemUid == NoneItemUid || ItemUid == BadItemUid || string.IsNullOrEmpty(ItemUid); }
	}

	/// <summary>
	/// OnCollected is raised before the flag and host are set, so listeners still see IsCollected
	/// as false; collecting twice throws.
	/// </summary>
	public void NotifyCollected(CItemsCollector collector)
	{
		if (IsCollected)
		{
			throw new BrokenLogicException("Attempt to collect already collected item [{0}]", gameObject);
		}

		OnCollected.Raise(gameObject);

		m_hostCollector = collector;
		m_isCollected = true;

		if (PlaceNearCameraOnCollected)
		{
			Camera cam = Camera.main;

			Vector3 pos = transform.position;
			// Moves the object one unit past the main camera's near clip plane on z, keeping x and
			// y; for example, a camera at z -10 with a near plane of 0.3 puts the item at z -8.7.
			pos.z = cam.transform.position.z + cam.nearClipPlane + 1.0f;
			transform.position = pos;
		}
	}

	/// <summary>
	/// Does nothing unless a host is set and AllowUnCollect is on; the host is notified even when
	/// the flag was already clear, and the link is dropped afterwards.
	/// </summary>
	public void UndoCollect()
	{
		if (m_hostCollector != null && AllowUnCollect)
		{
			if (m_isCollected)
			{
				OnUnCollected.Raise(gameObject);
				m_isCollected = false;
			}
			m_hostCollector.NotifyUndoCollect(this);
			m_hostCollector = null;
		}
	}

	/// <summary>
	/// Logs an error for an already collected item but still raises OnRejected.
	/// </summary>
	public void Reject()
	{
		if (IsCollected)
		{
			Logs.LogE("Call Reject for already collected item '{0}' !", gameObject);
		}
		OnRejected.Raise(gameObject);
	}
	#endregion Public interface

	#region Private helpers

	private void MoveToStartPosition()
	{
		StartCoroutine(ReturnToStartPosition_Routine());
	}

	private void TweenDone(Action callback)
	{
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Tweens linearly to position; on completion iTween calls TweenDone on this object with cb,
	/// which marks job done so the coroutine can resume.
	/// </summary>
	private void MoveTo(Vector3 position, float time, JobMarker job)
	{
		Action cb = () => { if (job != null) job.SetDone(); };
		iTween.MoveTo(gameObject, Utils.Hash("position", position, "time", time, "easetype", "linear", "oncompletetarget",
			gameObject, "oncompleteparams", cb, "oncomplete", "TweenDone"));
	}
	#endregion Private helpers

	/// <summary>
	/// Brings the item in front of the camera, slides it in 0.5 s to the stored x and y at that z,
	/// then in 0.2 s moves it back to the stored z; the same JobMarker is used for both legs.
	/// </summary>
	private IEnumerator ReturnToStartPosition_Routine()
	{
		StartReturn();
		JobMarker job = new JobMarker();

		Camera cam = Camera.main;
		Vector3 pos = transform.position;
		pos.z = cam.transform.position.z + cam.nearClipPlane + 1;
		transform.position = pos;

		MoveTo(new Vector3(m_storedPosition.x, m_storedPosition.y, pos.z), 0.5f, job);
		yield return job.WaitForDone(this);
		MoveTo(m_storedPosition, 0.2f, job);
		yield return job.WaitForDone(this);

		EndReturn();
	}

	public void StartReturn()
	{
		OnReturnStart.Raise(gameObject);
	}

	public void EndReturn()
	{
		OnReturnEnd.Raise(gameObject);
	}
}
