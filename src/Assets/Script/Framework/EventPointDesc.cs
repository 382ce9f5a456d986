/*
 * Pairs an EventPoint with the name a provider lists it under.
 */
using UnityEngine;

public class EventPointDesc
{
	public	string					Name = null;
	
	public	EventPoint				EventPoint = null;
}
