/*
 * A draggable item for CItemsPeg targets that remembers its start position from Awake and returns
 * there by tween. Starting a drag first unpins it from its host collector's peg. A drag that
 * stops, or an unpin outside a drag, sends it home. m_hostCollector is non-null exactly while the
 * item is pinned.
 */
using UnityEngine;

[ComponentDescription(Name = "Pinned Item")]
public class CPinnedItem : ComponentBase, IDragSource
{
	public bool IsBadItem = false;
	public string ItemUid = string.Empty;

	public EventPoint OnPinned = new EventPoint();
	public EventPoint OnUnpinned = new EventPoint();
	public EventPoint OnRejected = new EventPoint();
	public EventPoint OnReturnStart = new EventPoint();
	public EventPoint OnReturnEnd = new EventPoint();

	private CPegCollector m_hostCollector = null;
	private Vector3 m_storedPosition = Vector3.zero;
	private bool m_dragInProcess = false;

	#region IDragSource implementation
	/// <summary>
	/// Dragging is always allowed; the flag is set before unpinning so NotifyUnpinned skips the
	/// return tween while the item is held.
	/// </summary>
	IDragSource IDragSource.StartDrag()
	{
		m_dragInProcess = true;
		if (m_hostCollector != null)
		{
			m_hostCollector.NotifyItemUnpinned(this);
		}
		return this;
	}

	void IDragSource.DragPerformed(IDragDestination dst)
	{
		m_dragInProcess = false;
	}

	void IDragSource.DragStoped()
	{
		m_dragInProcess = false;
		MoveToStartPosition();
	}
	#endregion IDragSource implementation

	#region MonoBehaviour overriden
	private void Awake()
	{
		Utils.SetupDefaultCollider(gameObject);
		m_storedPosition = transform.position;
	}
	#endregion MonoBehaviour overriden

	#region Public interface
	public bool IsInvalid
	{
		get { return IsBadItem || string.IsNullOrEmpty(ItemUid); }
	}

	/// <summary>
	/// Pinning twice without an unpin in between throws.
	/// </summary>
	public void NotifyPinned(CPegCollector collector)
	{
		if (m_hostCollector != null)
		{
			throw new BrokenLogicException("Attempr to pin, but alrady pinned [{0}]", m_hostCollector);
		}

		m_hostCollector = collector;
		OnPinned.Raise(gameObject);
	}

	/// <summary>
	/// The host link is cleared last, after the unpin event and any return tween have started.
	/// </summary>
	public void NotifyUnpinned()
	{
		OnUnpinned.Raise(gameObject);
		if (!m_dragInProcess)
		{
			MoveToStartPosition();
		}
		m_hostCollector = null;
	}

	public void Reject()
	{
		OnRejected.Raise(gameObject);
	}
	#endregion Public interface

	#region Private helpers

	private void TweenDone()
	{
		OnReturnEnd.Raise(gameObject);
	}

	/// <summary>
	/// A 0.5 s linear tween; TweenDone raises OnReturnEnd when it completes.
	/// </summary>
	private void MoveToStartPosition()
	{
		OnReturnStart.Raise(gameObject);
		iTween.MoveTo(gameObject, Utils.Hash("position", m_storedPosition, "time", 0.5f, "easetype", "linear", "oncompletetarget",
			gameObject, "oncomplete", "TweenDone"));
	}

	#endregion Private helpers
}
