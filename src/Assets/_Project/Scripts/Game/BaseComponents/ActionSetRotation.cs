/*
 * Sets the sender's world rotation to the Euler angles in Angles, in degrees.
 */
using UnityEngine;

[ComponentDescriptionAttribute(Name = "Set Rotation")]
public class ActionSetRotation : ActionBase
{
	public Vector3 Angles = Vector3.zero;

	protected override void DoActionImpl (GameObject sender)
	{
		sender.transform.rotation = Quaternion.Euler(Angles);
	}
}
