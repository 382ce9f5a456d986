/*
 * Deep-copies EventPoint fields by cloning each attached action onto the host, so the copy points
 * to the host's new components.
 */
using System.Collections.Generic;
using UnityEngine;

namespace InteractiveFramework.Cloning
{
public class Clone_EventPoint : FieldCloningMethod < EventPoint >
{
	public override	EventPoint	Clone( EventPoint source, EventPoint destination, GameObject host )
							{
								// A new list keeps the copy from sharing the source's list.
								destination.AttachedActions = new List < ActionBase >();
								
								foreach ( ActionBase action in source.AttachedActions )
								{
									ActionBase		clonedAction = CloneUtils.CloneComponent( host, action ) as ActionBase;
									
									destination.AttachedActions.Add( clonedAction );
								}
								
								return destination;
							}
}

}
