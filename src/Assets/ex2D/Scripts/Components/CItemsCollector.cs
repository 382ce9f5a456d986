/*
 * Receives dragged CCollectedItem objects and checks them off against a list of uid entries. A
 * drop is accepted when the item is valid and its uid has an entry; otherwise OnWrongItem fires
 * and the item is rejected. An entry becomes done once no uncollected item with its uid is left in
 * the scene, and OnAllCollected fires when every entry is done. Un-collecting reopens the entry
 * and fires OnAllUnCollected once no acceptable item in the scene is still collected; both checks
 * scan the whole scene on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ComponentDescription(Name = "Items Collector")]
[RequireComponent(typeof(AutoSubscriber))]
public class CItemsCollector : ComponentBase, IDragDestination, IEventsProvider
{
	[HideInInspector]
	public CollectorEditorState CollectorEdState = new CollectorEditorState();

	public List<ItemDesc> Items = new List<ItemDesc>();
	public bool AcceptDraggedItems = true;

	public EventPoint OnAllCollected = new EventPoint();
	public EventPoint OnAnyCollected = new EventPoint();
	public EventPoint OnAnyItemCollected = new EventPoint();
	public EventPoint OnAnyUnCollected = new EventPoint();
	public EventPoint OnAnyItemUnCollected = new EventPoint();
	public EventPoint OnAllUnCollected = new EventPoint();
	public EventPoint OnWrongItem = new EventPoint();

	#region Inspector data
	[Serializable]
	public class CollectorEditorState
	{
		public bool ItemsFoldIsOpened = false;
	};

	/// <summary>
	/// One uid to collect, with its own completion event; the done flag is not serialized, so it is
	/// false again after each load.
	/// </summary>
	[Serializable]
	public class ItemDesc
	{
		public string ItemUid;
		public EventPoint OnCollected = new EventPoint();

		[NonSerialized]
		private bool m_isDone = false;

		public void SetIsDone()
		{
			m_isDone = true;
		}

		public void UndoDone()
		{
			m_isDone = false;
		}

		public bool IsDone
		{
			get { return m_isDone; }
		}
	};
	#endregion Inspector data

	#region IEventsProvider implementation
	/// <summary>
	/// Builds a fresh list on each read, in fixed order: the fixed events, then one entry per Items
	/// element named through ItemsClass (an empty name if no ItemsClass is in the scene), then All
	/// Items Collected.
	/// </summary>
	System.Collections.Generic.IList<EventPointDesc> IEventsProvider.EventPoints
	{
		get {
			var eventPoints = new List<EventPointDesc>();

			eventPoints.Add(new EventPointDesc() { Name = "Wrong Item", EventPoint = OnWrongItem });
			eventPoints.Add(new EventPointDesc() { Name = "Any Collected", EventPoint = OnAnyCollected });
			eventPoints.Add(new EventPointDesc() { Name = "Any Collected (for item)", EventPoint = OnAnyItemCollected });
			eventPoints.Add(new EventPointDesc() { Name = "Any UnCollected", EventPoint = OnAnyUnCollected });
			eventPoints.Add(new EventPointDesc() { Name = "Any UnCollected (for item)", EventPoint = OnAnyItemUnCollected });
			eventPoints.Add(new EventPointDesc() { Name = "All UnCollected", EventPoint = OnAllUnCollected });
			Items.ForEach(itemDesc => eventPoints.Add(new EventPointDesc() { Name = string.Format("All '{0}' Collected", ItemsClass.GetItemName(itemDesc.ItemUid)), EventPoint = itemDesc.OnCollected }));
			eventPoints.Add(new EventPointDesc() { Name = "All Items Collected", EventPoint = OnAllCollected });

			return eventPoints;
		}
	}
	#endregion IEventsProvider implementation

	#region IDragDestination implementation
	/// <summary>
	/// Accepts any CCollectedItem while enabled; the uid check happens only in PerformDrag, so an
	/// unlisted item is still dropped here and then rejected there.
	/// </summary>
	bool IDragDestination.AcceptDrag(IDragSource source)
	{
		return AcceptDraggedItems && source is CCollectedItem;
	}
	
	/// <summary>
	/// Returns true only when the item was collected; a source that is not a CCollectedItem throws.
	/// </summary>
	bool IDragDestination.PerformDrag(IDragSource source)
	{
		CCollectedItem item = source as CCollectedItem;
		if (item == null)
		{
			throw new Exception(string.Format("Perform Drag for item collection, but source isn't a collected item '{0}'", source.GetType()));
		}

		bool acceptItem = IsAcceptableItem(item);
		if (!acceptItem)
		{
			OnWrongItem.Raise(gameObject);
			item.Reject();
		}
		else
		{
			CollectItem(item);
		}

		return acceptItem;
	}
	#endregion IDragDestination implementation

	#region Public interface
	/// <summary>
	/// Called from CCollectedItem.UndoCollect after the item has cleared its own flag, so the scan
	/// below no longer counts it. Items with no matching entry are ignored. For example, with one
	/// collected A and one collected B, un-collecting A still leaves B collected, so
	/// OnAllUnCollected does not fire.
	/// </summary>
	public void NotifyUndoCollect(CCollectedItem item)
	{
		var desc = Items.Find(e => e.ItemUid == item.ItemUid);
		if (desc == null)
		{
			return;
		}

		desc.UndoDone();
		OnAnyItemUnCollected.Raise(item.gameObject);
		OnAnyUnCollected.Raise(gameObject);

		var itemsInScene = new List<CCollectedItem>(FindObjectsOfType(typeof(CCollectedItem)) as CCollectedItem[]);
		itemsInScene.RemoveAll(i => !IsAcceptableItem(i));
		bool isEmpty = true;
		foreach (CCollectedItem i in itemsInScene)
		{
			if (i.IsCollected)
			{
				isEmpty = false;
				break;
			}
		}

		if (isEmpty)
		{
			OnAllUnCollected.Raise(gameObject);
		}
	}

	/// <summary>
	/// Unknown uids are ignored; an entry already done throws before the item is touched.
	/// NotifyCollected runs before the scene scan so this item counts as collected. Example: with
	/// three A items in the scene, collecting the third leaves no uncollected A, so entry A is
	/// marked done and raises its event; if every other entry is done too, OnAllCollected follows.
	/// </summary>
	public void CollectItem(CCollectedItem item)
	{
		var desc = Items.Find(e => e.ItemUid == item.ItemUid);
		if (desc == null)
		{
			return;
		}
		if (desc.IsDone)
		{
			throw new Exception(string.Format("All items '{0}' already collected !", ItemsClass.GetItemName(desc.ItemUid)));
		}

		item.NotifyCollected(this);

		var itemsInScene = new List<CCollectedItem>(FindObjectsOfType(typeof(CCollectedItem)) as CCollectedItem[]);
		itemsInScene.RemoveAll(otherItem => otherItem.IsCollected || otherItem.ItemUid != desc.ItemUid);

		OnAnyItemCollected.Raise(item.gameObject);
		OnAnyCollected.Raise(gameObject);

		if (itemsInScene.Count == 0)
		{
			desc.SetIsDone();
			desc.OnCollected.Raise(gameObject);

			int counter = 0;
			// Counts entries not yet done; zero means every entry is done.
			Items.ForEach(e => { if (!e.IsDone) counter++; });
			if (counter == 0)
			{
				OnAllCollected.Raise(gameObject);
			}
		}
	}
	#endregion Public interface

	#region Private helpers
	/// <summary>
	/// The item must be valid and its uid must appear in Items.
	/// </summary>
	private bool IsAcceptableItem(CCollectedItem item)
	{
		return !item.IsInvalid && Items.FindIndex(itemDesc => itemDesc.ItemUid == item.ItemUid) >= 0;
	}

	#endregion Private helpers
}
