/*
 * Maps animation events to named event points. ANIMATION_EVENT raises the first entry whose
 * EventName matches, passing this GameObject, and EventPoints lists every entry for
 * IEventsProvider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ComponentDescription( Name = "Animation Events" )]
public class	CAnimationEvents : ComponentBase, IEventsProvider
{
	[Serializable]
	public class	EventEntry
	{
		public	EventPoint					OnEvent = new EventPoint();
		
		public	string						EventName = string.Empty;
		
		public bool							IsValid = true;
	}
	
	public		List< EventEntry >		EventEntries = new List< EventEntry >();
	
	
	/// <summary>
	/// Builds a new list on each read; invalid entries get a suffix, so "Jump" shows as
	/// "Jump:invalid".
	/// </summary>
	IList< EventPointDesc >			IEventsProvider.EventPoints
										{
											get
											{
												List< EventPointDesc >	eventPoints = new List< EventPointDesc >();
													
												EventEntries.ForEach( delegate( EventEntry entry )
																		{
																			eventPoints.Add( new EventPointDesc()	{
																														EventPoint = entry.OnEvent,
																														Name = entry.IsValid ? entry.EventName : string.Format( "{0}:invalid", entry.EventName )
																													} );
																		} );
	
												return eventPoints;
											}
										}
	
	public	const		string			FuncName = "ANIMATION_EVENT";
				
	public	void						ANIMATION_EVENT( string eventName )
										{
											// IsValid is not checked here, and a name with no
											// matching entry does nothing.
											EventEntry		entry = EventEntries.Find( delegate( EventEntry e ){ return e.EventName == eventName; } );
											
											if ( entry != null )
												entry.OnEvent.Raise( gameObject );
										}
}
