/*
 * Destroys the target object, by default at the end of the current frame through a coroutine, or
 * at once when Delayed is off.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

[ComponentDescription( Name = "Destroy Object" )]
public class	ActionDestroyObject : ActionBase
{
	public	bool					Delayed = true;
	
	
	protected override void			DoActionImpl( GameObject sender )
										{
											if ( Delayed )
												StartCoroutine( Destroy_Routine( sender ) );
											else
												DestroyIt( sender );
										}
	
	private IEnumerator				Destroy_Routine( GameObject sender )
										{
											yield return new WaitForEndOfFrame();
											
											DestroyIt( sender );
										}
	
	private void					DestroyIt( GameObject target )
										{
											// TargetObject is cleared first, so any later DoAction
											// call falls back to the sender.
											TargetObject = null;
											
											Destroy( target );
										}
}
