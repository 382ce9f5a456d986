/*
 * Exposes the event point descriptions a component offers, as a list.
 */
using System.Collections.Generic;

public interface IEventsProvider
{
	IList<EventPointDesc> EventPoints { get; }
}
