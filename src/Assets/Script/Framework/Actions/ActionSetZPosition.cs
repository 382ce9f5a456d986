/*
 * When triggered, moves the target to world Z equal to ZPosition, keeping its X and Y unchanged.
 */
using UnityEngine;

[ComponentDescription( Name = "Set Z Pos" )]
public class	ActionSetZPosition : ActionBase
{
	public	float					ZPosition = 0;
	
	
	protected override void			DoActionImpl( GameObject sender )
										{
											Vector3		pos = sender.transform.position;
											pos.z = ZPosition;
											sender.transform.position = pos;
										}
}
