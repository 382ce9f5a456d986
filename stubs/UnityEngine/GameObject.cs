// Stand-in for the Unity engine: GameObject (components, active state, tags, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_dontDestroy;
        internal bool m_prefab;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_go = this;
            m_components.Add(m_transform);
            Engine.AllObjects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_transform; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string is accepted here, whereas Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any value is stored here, whereas Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy { get { return m_activeSelf && !m_prefab && !destroyed && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy); } }

        public bool active { get { return activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (m_activeSelf != value) ChangeActive(() => m_activeSelf = value);
        }

        public void SetActiveRecursively(bool state)
        {
            var all = new List<GameObject>();
            Subtree(all, true);
            ChangeActive(() => { foreach (GameObject go in all) go.m_activeSelf = state; });
        }

        internal void Subtree(List<GameObject> list, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            list.Add(this);
            foreach (Transform c in m_transform.m_children) c.m_go.Subtree(list, inactive);
        }

        internal void ChangeActive(Action change)
        {
            var all = new List<GameObject>();
            Subtree(all, true);
            var was = all.ConvertAll(g => g.activeInHierarchy);
            change();
            for (int i = 0; i < all.Count; i++)
                if (!all[i].destroyed && all[i].activeInHierarchy != was[i]) all[i].OnActiveChanged(!was[i]);
        }

        internal void OnActiveChanged(bool now)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (c.destroyed) continue;
                if (!now) c.Deactivate();
                else if (activeInHierarchy) c.Activate();
            }
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in r.m_types)
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_go = this;
            m_components.Add(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            return m_components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var gos = new List<GameObject>();
            Subtree(gos, includeInactive);
            var result = new List<T>();
            foreach (GameObject go in gos) result.AddRange(go.GetComponents<T>());
            return result.ToArray();
        }

        public void SendMessage(string methodName) { Engine.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 0); }

        public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, SendMessageOptions.RequireReceiver, 0); }

        public void SendMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, options, 0); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, options, 0); }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, options, 1); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Engine.Send(this, methodName, parameter, options, 1); }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, options, 2); }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.AllObjects.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
