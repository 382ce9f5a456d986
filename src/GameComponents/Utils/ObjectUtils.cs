/*
 * Component helpers for GameObjects: get a component or add it, run an action only on a component
 * that exists (with a warning, or with a bool result in the Nw form), and find the first component
 * that implements an interface.
 */
using System;
using UnityEngine;

public static class ObjectUtils
{
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        return component != null ? component : go.AddComponent<T>();
    }

    public static void SafeAccessComponent<T>(this GameObject go, Action<T> action) where T : Component
    {
        // A null go also ends here, and the warning prints it as it is.
        if (!SafeAccessComponentNw(go, action))
        {
            Logs.LogW("Component '{0}' not found on [{1}]", typeof(T).Name, go);
        }
    }

    public static bool SafeAccessComponentNw<T>(this GameObject go, Action<T> action) where T : Component
    {
        // A null go is checked before GetComponent, so it gives false and the action is not
        // called.
        T component = go == null ? null : go.GetComponent<T>();
        if (component == null)
        {
            return false;
        }
        action(component);
        return true;
    }

    /// <summary>
    /// Components are tried in GetComponents order and the first match wins; null when none
    /// matches. go itself must not be null.
    /// </summary>
    public static T GetInterface<T>(GameObject go) where T : class
    {
        foreach (Component component in go.GetComponents<Component>())
        {
            T result = component as T;
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }
}
