/*
 * Stops timers on the target by sending it StopTimer by name.
 */
using UnityEngine;

public class	ActionStopTimer : ActionBase
{
	protected override void			DoActionImpl( GameObject target )
										{
											target.SendMessage( "StopTimer" );
										}
}
