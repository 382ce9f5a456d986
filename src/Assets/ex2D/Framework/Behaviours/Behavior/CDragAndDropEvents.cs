/*
 * Exposes three event points, start, perform and stop, and raises each one with this game object
 * when the matching drag message arrives. The event points are listed for the editor under
 * readable names.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ComponentDescription(Name="Drag'n'Drop Events")]
public class CDragAndDropEvents : ComponentBase, IEventsProvider {


	public EventPoint OnStart   = new EventPoint();
	public EventPoint OnStop	= new EventPoint();
	public EventPoint OnPerform = new EventPoint();
	/// <summary>
	/// Builds a new list on each read, in the order start, perform, stop, with display names that
	/// differ from the field names.
	/// </summary>
	IList<EventPointDesc> IEventsProvider.EventPoints {
		get {
			var list = new List<EventPointDesc>();
			list.Add(new EventPointDesc() { Name="Drag Start", EventPoint=OnStart });
			list.Add(new EventPointDesc() { Name="Drag Perform", EventPoint=OnPerform });
			list.Add(new EventPointDesc() { Name="Drag Stop", EventPoint=OnStop });
			return list;
		}
	}

	void OnDragStart() {
		OnStart.Raise(gameObject);
	}

	void OnDragStop() {
		OnStop.Raise(gameObject);
	}

	/// <summary>
	/// The destination is not forwarded; listeners only receive this game object.
	/// </summary>
	void OnDragPerform(IDragDestination dragDestination) {
		OnPerform.Raise(gameObject);
	}
}
