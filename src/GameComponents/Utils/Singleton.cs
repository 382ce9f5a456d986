/*
 * Keeps one instance of T: Instance looks for an existing object, else instantiates the Resources
 * prefab named by SingletonResourcePrefab, else creates a bare GameObject named after T. Awake
 * destroys every later copy and, for types marked PersistentSingleton, keeps the survivor across
 * scene loads. Subclasses put their start-up code in OnAwake, which runs only on the kept
 * instance.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class PersistentSingletonAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class SingletonResourcePrefabAttribute : Attribute
{
    public string Path;

    public SingletonResourcePrefabAttribute(string path)
    {
        Path = path;
    }
}

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T s_instance;

    public static bool Exists
    {
        get { return Find() != null; }
    }

    public static T Instance
    {
        get
        {
            if (Find() == null)
            {
                // The attribute is looked up with inheritance, so a base class's prefab path also
                // applies.
                var attrs = (SingletonResourcePrefabAttribute[])typeof(T).GetCustomAttributes(typeof(SingletonResourcePrefabAttribute), true);
                GameObject prefab = attrs.Length > 0 ? Resources.Load(attrs[0].Path) as GameObject : null;
                if (prefab != null)
                {
                    // If the prefab holds no T, s_instance stays null and the bare host below is
                    // made instead.
                    s_instance = ((GameObject)Instantiate(prefab)).GetComponent<T>();
                }
                if (s_instance == null)
                {
                    GameObject host = new GameObject(typeof(T).Name);
                    // While the host is inactive, Awake waits until s_instance is assigned, so
                    // Find then returns this component and Awake does not destroy it.
                    host.SetActive(false);
                    s_instance = host.AddComponent<T>();
                    host.SetActive(true);
                }
            }
            return s_instance;
        }
    }

    private static T Find()
    {
        if (s_instance == null)
        {
            // A destroyed instance compares equal to null in Unity, so it is looked up again
            // rather than returned.
            s_instance = FindObjectOfType(typeof(T)) as T;
        }
        return s_instance;
    }

    protected void Awake()
    {
        if (Find() != this)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        if (typeof(T).IsDefined(typeof(PersistentSingletonAttribute), true))
        {
            DontDestroyOnLoad(gameObject);
        }
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }
}
