/*
 * Moves the sender to Position. A Position left at zero instead copies Target's position, so
 * Target must be set in that case.
 */
using UnityEngine;

[ComponentDescriptionAttribute(Name = "Action Set Position")]
public class ActionSetPosition : ActionBase 
{
	public Transform Target = null;
	public Vector3 Position = Vector3.zero;

	protected override void DoActionImpl (GameObject sender)
	{
		if(Position == Vector3.zero)
		{
			sender.transform.position = Target.position;
		}
		else
		{
			sender.transform.position = Position;
		}
	}
}
