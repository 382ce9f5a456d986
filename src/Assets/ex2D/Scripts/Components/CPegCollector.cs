/*
 * Groups the CItemsPeg children found in Awake and turns their pin events into events for the
 * whole set. Each peg forwards its good, bad, unpin and reject events here. After every pin, the
 * combined state is computed from all pegs, and OnAllPinned or OnAllPinnedGood fires when no peg
 * is free. With UseAutoProgress set, good pins and good unpins also send global progress add and
 * remove events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CPegCollector : ComponentBase
{
	public enum PegsState
	{
		AllFree,
		SomeFree,
		AllPinned,
		AllPinnedGood,
	};

	public enum SinglePegState
	{
		Free,
		UsedGood,
		UsedBad,
	};

	public bool UseAutoProgress = false;

	public EventPoint OnBadPinned = new EventPoint();
	public EventPoint OnGoodPinned = new EventPoint();
	public EventPoint OnAnyPinned = new EventPoint();
	public EventPoint OnRejected = new EventPoint();
	public EventPoint OnBadUnpinned = new EventPoint();
	public EventPoint OnGoodUnpinned = new EventPoint();
	public EventPoint OnAllPinned = new EventPoint();
	public EventPoint OnAllPinnedGood = new EventPoint();

	/// <summary>
	/// Filled once in Awake; pegs added to the hierarchy later are not tracked.
	/// </summary>
	private List<CItemsPeg> m_pegs = null;

	#region MonoBehaviour overriden
	private void Awake()
	{
		m_pegs = new List<CItemsPeg>();
		CItemsPeg[] pegs = GetComponentsInChildren<CItemsPeg>();
		foreach (var p in pegs)
		{
			p.SetParentCollector(this);
			m_pegs.Add(p);
		}
	}
	#endregion MonoBehaviour overriden

	#region Public interface
	/// <summary>
	/// Free pegs are counted and skipped, so a bad item matters only once every peg is used.
	/// Example: two good pegs and one free gives SomeFree; three used pegs with one bad gives
	/// AllPinned. With no pegs, the loop never runs and the result is AllPinnedGood.
	/// </summary>
	public PegsState GetPegsState()
	{
		bool allIsGood = true;
		int freePegsCounter = 0;
		foreach (var p in m_pegs)
		{
			SinglePegState state = p.GetState();
			if (state == SinglePegState.Free)
			{
				++freePegsCounter;
				continue;
			}

			allIsGood = allIsGood && state == SinglePegState.UsedGood;
		}

		if (freePegsCounter > 0)
		{
			return (freePegsCounter == m_pegs.Count) ? PegsState.AllFree : PegsState.SomeFree;
		}

		return allIsGood ? PegsState.AllPinnedGood : PegsState.AllPinned;
	}
	#endregion Public interface

	#region CItemsPeg interface

	/// <summary>
	/// Called when a pinned item starts a drag; finds the peg holding it and empties that peg,
	/// which raises the unpin events.
	/// </summary>
	public void NotifyItemUnpinned(CPinnedItem item)
	{
		var p = m_pegs.Find(e => e.PinnedItem == item);
		if (p == null)
		{
			throw new Exception(string.Format("Called IPinnedItemsHost.NotifyItemUnpinned with [{0}], but peg object isn't found", item));
		}

		p.RemoveItem();
	}

	public void RaiseGoodUnpinned()
	{
		if (UseAutoProgress)
		{
			GEvents.ActionEvent<ProgressTextHelper.ProgressRemove>.Call();
		}
		OnGoodUnpinned.Raise(gameObject);
	}

	public void RaiseBadUnpinned()
	{
		OnBadUnpinned.Raise(gameObject);
	}

	public void RaiseGoodPinned()
	{
		if (UseAutoProgress)
		{
			GEvents.ActionEvent<ProgressTextHelper.ProgressAdd>.Call();
		}
		OnGoodPinned.Raise(gameObject);
		OnAnyPinned.Raise(gameObject);
		CheckStateAndRaise();
	}

	public void RaiseBadPinned()
	{
		OnBadPinned.Raise(gameObject);
		OnAnyPinned.Raise(gameObject);
		CheckStateAndRaise();
	}

	public void RaiseRejected()
	{
		OnRejected.Raise(gameObject);
	}

	#endregion CItemsPeg interface

	#region Private helpers
	/// <summary>
	/// AllFree and SomeFree raise nothing; each pin that leaves no peg free raises one of the
	/// all-pinned events again.
	/// </summary>
	private void CheckStateAndRaise()
	{
		switch (GetPegsState())
		{
			case PegsState.AllPinned:
				OnAllPinned.Raise(gameObject);
				break;
			case PegsState.AllPinnedGood:
				OnAllPinnedGood.Raise(gameObject);
				break;
			case PegsState.AllFree:
			case PegsState.SomeFree:
				break;
		}
	}
	#endregion Private helpers
}
