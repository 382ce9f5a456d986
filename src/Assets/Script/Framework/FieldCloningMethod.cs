/*
 * FieldCloningMethod<T> turns the untyped ISpecialCloning call into a typed Clone by casting both
 * objects to T, so a value of another type throws InvalidCastException.
 */
using System;
using UnityEngine;

namespace InteractiveFramework
{
[AttributeUsage( AttributeTargets.Field )]
public class SpecialCloningAttribute : Attribute
{
	public SpecialCloningAttribute()
	{
	}
}

public abstract class FieldCloningMethod < T > : ISpecialCloning
{
	public abstract	T		Clone( T source, T destination, GameObject host );
	
	object ISpecialCloning.ClonePostprocess( object source, object destination, GameObject host )
							{
								return Clone( (T)source, (T)destination, host );
							}
}

}
