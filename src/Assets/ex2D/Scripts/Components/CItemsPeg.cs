/*
 * A drop target that holds at most one CPinnedItem. Items whose uid is listed in ItemClasses are
 * tweened onto a peg transform and reparented under that peg's parent; the previous parent and z
 * are saved so RemoveItem can restore them. The pinned item counts as good or bad from its
 * IsInvalid flag and the IsGood setting of its class entry. Each pin, unpin or reject raises this
 * peg's own event and then forwards it to the parent CPegCollector, which that collector's Awake
 * sets.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class CItemsPeg : ComponentBase, IDragDestination
{
	[Serializable]
	public class PegEntry
	{
		public CPinnedItem Item = null;
		public Transform Peg = null;
	};

	[Serializable]
	public class ItemClassEntry
	{
		public string ItemUid = string.Empty;
		public bool IsGood = true;
	};

	[Serializable]
	public class SelfEditorState
	{
		public bool CustomPegsFoldIsOpened = false;
	};

	public Transform DefaultPeg = null;
	public SelfEditorState SelfEdState = new SelfEditorState();

	public List<ItemClassEntry> ItemClasses = new List<ItemClassEntry>();
	public List<PegEntry> CustomPegs = new List<PegEntry>();

	public EventPoint OnBadPinned = new EventPoint();
	public EventPoint OnGoodPinned = new EventPoint();
	public EventPoint OnBadUnpinned = new EventPoint();
	public EventPoint OnGoodUnpinned = new EventPoint();
	public EventPoint OnRejected = new EventPoint();

	private CPegCollector m_parentCollector = null;
	private CPinnedItem m_pinnedItem = null;
	private Transform m_itemOldParent = null;
	private float m_itemOldZ = 0.0f;

	#region IDragDestination implementation
	/// <summary>
	/// After the uid check, a component on this object can override the result through an
	/// AdditionalPegFilter message: it receives a callback and passes it a filter, whose result
	/// replaces isAccepted. If several reply, the last one wins. A null source or one that is not a
	/// CPinnedItem is refused.
	/// </summary>
	bool IDragDestination.AcceptDrag(IDragSource source)
	{
		CPinnedItem pinnedItem = source as CPinnedItem;

		bool isAccepted = IsAcceptableItem(pinnedItem);
		if (isAccepted)
		{
			SendMessage("AdditionalPegFilter",
				(Action<Func<CItemsPeg, CPinnedItem, bool>>)
				(f =>
				{
					isAccepted = f(this, pinnedItem);
				}),
				SendMessageOptions.DontRequireReceiver);
		}
		
		return isAccepted;
	}

	/// <summary>
	/// The good and bad pin events fire from the tween-complete callback once the item reaches the
	/// peg, not at drop time; the return value is known at once.
	/// </summary>
	bool IDragDestination.PerformDrag(IDragSource source)
	{
		CPinnedItem item = source as CPinnedItem;
		if (item == null)
		{
			throw new Exception(string.Format("Perform Drag for item collection, but source isn't a collected item '{0}'", source.GetType()));
		}

		bool acceptItem = IsAcceptableItem(item);
		if (!acceptItem)
		{
			RaiseRejected();
			item.Reject();
		}
		else
		{
			SetItem(item, () =>
				{
					CPegCollector.SinglePegState state = GetState();
					switch (state)
					{
						case CPegCollector.SinglePegState.UsedGood:
							RaiseGoodPinned();
							break;
						case CPegCollector.SinglePegState.UsedBad:
							RaiseBadPinned();
							break;
						case CPegCollector.SinglePegState.Free:
							Logs.LogW("Something is wrong with CItemsPeg logic - state can't be 'Free' after item is dragged");
							break;
					}
				});
		}

		return acceptItem;
	}
	#endregion IDragDestination implementation

	#region Public Interface

	static private void SetZPos(Transform t, float z)
	{
		Vector3 pos = t.position;
		pos.z = z;
		t.position = pos;
	}

	public void SetParentCollector(CPegCollector parentCollector)
	{
		m_parentCollector = parentCollector;
	}

	public CPegCollector ParentCollector
	{
		get { return m_parentCollector; }
	}

	/// <summary>
	/// A CustomPegs entry for this exact item takes precedence over DefaultPeg; if the chosen
	/// transform is null, this object's own transform is used.
	/// </summary>
	private Transform GetPegForItem(CPinnedItem item)
	{
		PegEntry pegEntry = CustomPegs.Find(specEntry => specEntry.Item == item);
		Transform peg = (pegEntry == null) ? DefaultPeg : pegEntry.Peg;
		
		if (peg == null)
		{
			peg = gameObject.transform;
		}

		return peg;
	}

	/// <summary>
	/// Free when empty. An invalid item is bad whatever its class; otherwise the class entry's
	/// IsGood decides. A pinned uid with no class entry throws, which the PerformDrag check rules
	/// out for dropped items.
	/// </summary>
	public CPegCollector.SinglePegState GetState()
	{
		if (m_pinnedItem == null)
		{
			return CPegCollector.SinglePegState.Free;
		}

		if (m_pinnedItem.IsInvalid)
		{
			return CPegCollector.SinglePegState.UsedBad;
		}
		
		ItemClassEntry itemClass = ItemClasses.Find(classEntry => classEntry.ItemUid == m_pinnedItem.ItemUid);
		if (itemClass == null)
		{
			throw new Exception(string.Format("CItemsPeg broken logic - pinned item [{0}] has unacceptable class on [{1}]", m_pinnedItem, this));
		}

		return itemClass.IsGood ? CPegCollector.SinglePegState.UsedGood : CPegCollector.SinglePegState.UsedBad;
	}

	public CPinnedItem PinnedItem
	{
		get { return m_pinnedItem; }
	}

	/// <summary>
	/// Re-pinning the same item is ignored. Any current item is removed first, raising its unpin
	/// events. NotifyPinned throws if the new item still has a host, so it must have been unpinned
	/// from its previous peg.
	/// </summary>
	private void SetItem(CPinnedItem item, Action pinCallback)
	{
		if (m_pinnedItem == item)
		{
			return;
		}

		RemoveItem();

		m_pinnedItem = item;
		if (m_pinnedItem != null)
		{
			m_pinnedItem.NotifyPinned(m_parentCollector);

			m_itemOldParent = m_pinnedItem.transform.parent;
			m_itemOldZ = m_pinnedItem.transform.position.z;

			Transform peg = GetPegForItem(m_pinnedItem);
			if (peg != null)
			{
				m_pinnedItem.transform.parent = peg.parent;
				// Places the item 0.1 in front of the peg on z before the tween; for example, a
				// peg at z 5 gives z 4.9.
				SetZPos(m_pinnedItem.transform, peg.transform.position.z - 0.1f);
				// Moves to the peg's position in 0.25 s; iTweenDone on this object then runs
				// pinCallback.
				iTween.MoveTo(m_pinnedItem.gameObject, Utils.Hash("position", peg, "time", 0.25f, "easetype", iTween.EaseType.linear,
					"oncomplete", "iTweenDone", "oncompletetarget", gameObject, "oncompleteparams", pinCallback));
			}
			else
			{
				pinCallback();
			}
		}
	}

	/// <summary>
	/// The unpin events are raised while the item is still set, because GetState reads it; any
	/// state other than good or bad throws. Parent and z are then restored and the item is
	/// notified, which may start its own return tween.
	/// </summary>
	public void RemoveItem()
	{
		if (m_pinnedItem != null)
		{
			CPegCollector.SinglePegState state = GetState();
			if (state == CPegCollector.SinglePegState.UsedBad)
			{
				RaiseBadUnpinned();
			}
			else
				if (state == CPegCollector.SinglePegState.UsedGood)
			{
				RaiseGoodUnpinned();
			}
			else
			{
				throw new Exception(string.Format("Broken logic when unpin item from [{0}]", gameObject));
			}

			// Restores the parent saved in SetItem; x and y stay at the peg until the item's
			// return tween moves it.
			m_pinnedItem.transform.parent = m_itemOldParent;
			SetZPos(m_pinnedItem.transform, m_itemOldZ);
			m_pinnedItem.NotifyUnpinned();
			m_pinnedItem = null;
		}
	}
	#endregion Public interface

	#region Private helpers
	private void iTweenDone(Action callback)
	{
		callback();
	}

	private void RaiseGoodPinned()
	{
		OnGoodPinned.Raise(gameObject);
		if (m_parentCollector != null)
		{
			m_parentCollector.RaiseGoodPinned();
		}
	}

	private void RaiseBadPinned()
	{
		OnBadPinned.Raise(gameObject);
		if (m_parentCollector != null)
		{
			m_parentCollector.RaiseBadPinned();
		}
	}

	private void RaiseGoodUnpinned()
	{
		OnGoodUnpinned.Raise(gameObject);
		if (m_parentCollector != null)
		{
			m_parentCollector.RaiseGoodUnpinned();
		}
	}

	private void RaiseBadUnpinned()
	{
		OnBadUnpinned.Raise(gameObject);
		if (m_parentCollector != null)
		{
			m_parentCollector.RaiseBadUnpinned();
		}
	}

	private void RaiseRejected()
	{
		OnRejected.Raise(gameObject);
		if (m_parentCollector != null)
		{
			m_parentCollector.RaiseRejected();
		}
	}

	/// <summary>
	/// Handles null, so AcceptDrag can pass the result of a failed cast.
	/// </summary>
	private bool IsAcceptableItem(CPinnedItem item)
	{
		return item != null && ItemClasses.Exists(itemClass => itemClass.ItemUid == item.ItemUid);
	}
	#endregion Private helpers
}
