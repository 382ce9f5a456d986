/*
 * Copies this object's ComponentBase components onto another GameObject through CloneUtils,
 * skipping any type the target already has.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using InteractiveFramework;

public class FrameworkObject : MonoBehaviour
{
	public	List < ComponentBase >	GetFrameworkComponents()
								{
									// Returns a new list, so changing it leaves the components
									// alone.
									return new List < ComponentBase >( GetComponents < ComponentBase >() );
								}
								
	public	void					CloneFrameworkComponents( GameObject dst )
								{
									// Types are collected before cloning, so two source components
									// of one type are both cloned when the target has none.
									List < Type >			cmpTypes = new List < Type >();
									
									foreach( ComponentBase cmp in dst.GetComponents < ComponentBase >() )
										cmpTypes.Add( cmp.GetType() );
									
									foreach( ComponentBase cmp in gameObject.GetComponents < ComponentBase >() )
									{
										if ( cmpTypes.Contains( cmp.GetType() ) )
											continue;
										
										Logs.Log( "Clone component '{0}'", cmp );
										CloneUtils.CloneComponent( dst, cmp );
									}
								}
}
