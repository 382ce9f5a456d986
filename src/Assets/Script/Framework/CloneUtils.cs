/*
 * Copies a component onto another GameObject by reflection, one field at a time. CloneComponent
 * adds a component of the same type, then copies each public, serialized instance field. If
 * GetCloneMethod finds a cloning method for that field's exact type, the value goes through its
 * ClonePostprocess; otherwise it is assigned unchanged. The lookup table is built on the first
 * call and kept in a static field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using InteractiveFramework;

namespace InteractiveFramework
{
public static class CloneUtils
{
	/// <summary>
	/// Maps a field type to a cloning-method instance; stays null until the first GetCloneMethod
	/// call fills it.
	/// </summary>
	static		Dictionary< Type, object >	m_cloneMethods = null;
	
	private		static object			GetCloneMethod( Type fieldType )
											{
												if ( m_cloneMethods == null )
												{
													m_cloneMethods = new Dictionary< Type, object >();
													
													// Dictionary.Add throws if two pairs share a key.
													foreach ( var kv in ReflectionHelper.GetAllGenericEditors( typeof( FieldCloningMethod<> ) ) )
													{
														object	cloningMethod = Activator.CreateInstance( kv.Value );
														
														m_cloneMethods.Add( kv.Key, cloningMethod );
													}
												}
												
												object	result = null;
												
												return m_cloneMethods.TryGetValue( fieldType, out result ) ? result : null;
											}
	
	public	static Component		CloneComponent( GameObject dstHost, Component srcComponent )
											{
												if ( dstHost == null || srcComponent == null )
													throw new ArgumentException();
												
												Type	cmpType = srcComponent.GetType();
												
												Component cloned = dstHost.AddComponent( cmpType );
												
												foreach ( FieldInfo fi in cmpType.GetFields( BindingFlags.Instance | BindingFlags.Public ) )
												{
													// Fields marked [NonSerialized] keep the value the
													// new component started with.
													if ( fi.IsNotSerialized )
														continue;
													
													object		cloningMethod = GetCloneMethod( fi.FieldType );
													
													if ( cloningMethod != null )
													{
														ISpecialCloning				interf = cloningMethod as ISpecialCloning;
														
														object						fldValue = fi.GetValue( srcComponent );
														
														// The destination passed in is a new instance of the
														// field type made by its parameterless constructor,
														// not the source value.
														object						newValue = interf.ClonePostprocess( fldValue, Activator.CreateInstance( fi.FieldType ), dstHost );
													
														fi.SetValue( cloned, newValue );
													}
													else
													{
														// Reference-typed values end up shared by both
														// components here.
														object			sourceValue = fi.GetValue( srcComponent );
														
														fi.SetValue( cloned, sourceValue );
													}
												}
												
												return cloned;
											}
}
}
