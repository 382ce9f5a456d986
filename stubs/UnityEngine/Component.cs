// Stand-in for the Unity engine: Component and Behaviour (owner object, lookups, messages, enabled).

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_go;
        internal bool m_awoken;
        internal bool m_started;

        public GameObject gameObject { get { return m_go; } }

        public Transform transform { get { return m_go != null ? m_go.m_transform : null; } }

        public string tag { get { return m_go.tag; } set { m_go.tag = value; } }

        public T GetComponent<T>() { return m_go.GetComponent<T>(); }

        public T[] GetComponents<T>() { return m_go.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return m_go.GetComponentInChildren<T>(); }

        public T[] GetComponentsInChildren<T>() { return m_go.GetComponentsInChildren<T>(); }

        public void SendMessage(string methodName) { m_go.SendMessage(methodName); }

        public void SendMessage(string methodName, SendMessageOptions options) { m_go.SendMessage(methodName, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_go.SendMessage(methodName, value, options); }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) { m_go.SendMessageUpwards(methodName, options); }

        internal virtual void EngineUpdate() { }

        internal void Activate()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                Engine.Call(this, "Awake");
            }
            Behaviour b = this as Behaviour;
            if (b != null && b.enabled && !destroyed && m_go.activeInHierarchy) Engine.Call(this, "OnEnable");
        }

        internal void Deactivate()
        {
            Behaviour b = this as Behaviour;
            if (b != null && b.enabled && m_awoken) Engine.Call(this, "OnDisable");
            Engine.StopCoroutines(this);
        }
    }

    public partial class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_go != null && m_awoken && m_go.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }
}
