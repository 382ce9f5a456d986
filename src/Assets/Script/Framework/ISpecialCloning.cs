/*
 * Post-clone hook taking source, destination and host, returning an object.
 */
using UnityEngine;

namespace InteractiveFramework
{
public interface ISpecialCloning
{
	object ClonePostprocess( object source, object destination, GameObject host );
}
}
