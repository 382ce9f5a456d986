/*
 * Keeps the list of current touches, built from InputEvents touch began, updated and ended events
 * keyed by uid, and exposes one static instance through I. Every change raises
 * TouchingStateChanged carrying the live list itself. Ended touches stay in the list, marked
 * Ended, until the end of the frame, when one coroutine removes every touch ended in that frame
 * and raises a final change event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(AutoSubscriber))]
public class MTInputState : MonoBehaviour
{
	/// <summary>
	/// The first instance to wake is stored; later ones log a warning and are not stored.
	/// </summary>
	private static MTInputState m_instance;
	private List<int> m_endedList;

	/// <summary>
	/// Passed by reference in each TouchingStateChanged, so handlers see later edits made to it.
	/// </summary>
	public List<Touch> Touches = new List<Touch>();

	public enum TouchPhase
    {
		Began,
		Updated,
		Ended,
	}

	public class Touch
	{
		public int Uid;
		public int Index;
		public TouchPhase Phase;

		public Vector2 Position;
		public Vector2 Delta;

		public bool IsMoved
		{
			get
			{
				return Delta != Vector2.zero;
			}
		}

		public bool IsPrimary
		{
			get
			{
				return Index == 0;
			}
		}
		
	}


	void Awake()
	{
		if (m_instance != null)
		{
			Debug.LogWarning(string.Format("Duplication of MTInputState objects [{0}]", this.gameObject));
			return;
		}

		m_instance = this;
	}

	public static MTInputState I
	{
		get
		{
			return m_instance;
		}
	}

	public Touch PrimaryTouch
	{
		get
		{
			Touch primaryTouch = null;
			// Returns the first touch with Index 0, or null when none is held.
			foreach (Touch t in Touches)
			{
				if (t.IsPrimary)
				{
					primaryTouch = t;
					break;
				}
			}
			return primaryTouch;
		}
	}

	private Touch GetTouch(int uid)
	{
		// Linear search; returns null for an unknown uid.
		return Touches.Find(t => t.Uid == uid);
	}

	[GEvents.EventHandler]
	private void HandleTouchBegan(InputEvents.TouchBegan ev)
	{
		if (GetTouch(ev.TouchUid) != null)
		{
			Debug.LogWarning(Logs.Fmt("Began touch [{0}] , but it's already exists", ev.TouchUid));
			return;
		}

		// Phase is left at its default, Began, the first enum member.
		Touches.Add(new Touch
		{
			Delta = Vector2.zero,
			Uid = ev.TouchUid,
			Position = ev.Position,
			Index = ev.TouchIndex,
		});

		// Notify new position
		GEvents.ActionEvent<TouchingStateChanged>.Call(new TouchingStateChanged
		{
			Touches = Touches,
		});
	}

	[GEvents.EventHandler]
	private void HandleTouchUpdated(InputEvents.TouchUpdated ev)
	{
		Touch t = GetTouch(ev.TouchUid);

		if (t == null)
		{
			Debug.LogWarning(Logs.Fmt("Update touch [{0}] , but it isn't exists", ev.TouchUid));
			return;
		}

		// An index change for a known uid is treated as inconsistent and the update is dropped.
		if (t.Index != ev.TouchIndex)
		{
			Debug.LogWarning(Logs.Fmt("Update touch [{0}] , but index is changed {1} -> {2}!", ev.TouchUid, t.Index, ev.TouchIndex));
			return;
		}

		t.Delta = ev.Delta;
		t.Position = ev.Position;
		t.Phase = TouchPhase.Updated;

		// Notify new position
		GEvents.ActionEvent<TouchingStateChanged>.Call(new TouchingStateChanged
		{
			Touches = Touches,
		});
	}

	[GEvents.EventHandler]
	private void HandleTouchEnded(InputEvents.TouchEnded ev)
	{
		Touch t = GetTouch(ev.TouchUid);

		if (t == null)
		{
			throw new BrokenLogicException("Update touch [{0}] , but it isn't exists", ev.TouchUid);
		}

		// The end delta is taken from the last known position, e.g. last (100,100) ending at
		// (104,100) gives (4,0).
		t.Delta = ev.Position - t.Position;
		t.Position = ev.Position;
		t.Phase = TouchPhase.Ended;

		// Notify new position
		GEvents.ActionEvent<TouchingStateChanged>.Call(new TouchingStateChanged
		{
			Touches = Touches,
		});

		// A null list means no removal is pending; the first end in a frame starts the coroutine,
		// and later ends in that frame only add their uid.
		if (m_endedList == null)
		{
			m_endedList = new List<int>();
			StartCoroutine(RemoveEndedTouches_Routine());
		}

		m_endedList.Add(t.Uid);
	}

	private IEnumerator RemoveEndedTouches_Routine()
	{
		yield return new WaitForEndOfFrame();

		// Removal waits until the end of the frame so handlers in this frame still see the ended
		// touches with Phase Ended.
		Touches.RemoveAll(t => m_endedList.Contains(t.Uid));
		m_endedList = null;

		// Notify new position
		GEvents.ActionEvent<TouchingStateChanged>.Call(new TouchingStateChanged
		{
			Touches = Touches,
		});
	}

	[GEvents.EventDescription(HandlerRequirement = GEvents.HandlerRequirementType.NotRequired)]
	public class TouchingStateChanged : GEvents.ActionEvent<TouchingStateChanged>
    {
		public List<Touch> Touches;
    }

}
