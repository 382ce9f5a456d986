/*
 * Base for reusable scene actions. DoAction chooses the target (TargetObject if set, otherwise the
 * sender), applies the Once rule, and then hands off to DoActionImpl, which each subclass
 * overrides.
 */
using UnityEngine;

public class	ActionBase : MonoBehaviour
{
	[HiddenField]
	public	bool					Once = false;
	
	[HiddenField]
	public	bool					DontUse = false;
	
	[HiddenField]
	public	GameObject				TargetObject = null;
	
	private	bool					m_alreadyCalled = false;
	
	/// <summary>
	/// This falls back to this component's own object, while DoAction falls back to the sender.
	/// </summary>
	public	GameObject				GetDefaultTarget()
										{
											return TargetObject == null ? gameObject : TargetObject;
										}
	
	public	void					DoAction( GameObject sender )
										{
											if ( Once && m_alreadyCalled )
												return;
											
											// The flag is set on every call, even when Once is
											// off, so turning Once on later blocks any further
											// calls.
											m_alreadyCalled = true;
											
											DoActionImpl( TargetObject == null ? sender : TargetObject );
										}
	
	protected virtual void			DoActionImpl( GameObject target )
										{
										}
}
