/*
 * When triggered, activates or deactivates the target and all of its children, following Activate.
 */
using UnityEngine;

[ComponentDescription( Name = "Change Active" )]
public class	ActionChangeActive : ActionBase
{
	public	bool					Activate = true;
	
	protected override void			DoActionImpl( GameObject target )
										{
											target.SetActiveRecursively( Activate );
										}
}
