// Stand-in for the Unity engine: the frame loop the host drives (lifecycle, messages, coroutines, destruction, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();
        static int s_pendingScene = -1;
        static float s_fixedTime;

        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        static partial void PhysicsStep();
        static partial void RenderCameras();
        static partial void EndOfFrame();
        static partial void OnReset();

        public static void RegisterScene(string name, Action build) { s_scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int n = (int)Math.Ceiling(seconds / dt - 1e-3);
            for (int i = 0; i < n; i++) Step(dt);
        }

        public static void Step(float dt)
        {
            Time.Advance(dt);
            Input.NewFrame();
            StartPending();
            float delta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && s_fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                s_fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                Resume(1);
            }
            Time.deltaTime = delta;
            // Physics runs once per frame after all the FixedUpdate calls, whereas Unity steps
            // physics after each fixed step.
            PhysicsStep();
            StartPending();
            CallAll("Update");
            Resume(0);
            foreach (GameObject go in AllObjects.ToArray())
                foreach (Component c in go.m_components.ToArray())
                    if (!c.destroyed && go.activeInHierarchy) c.EngineUpdate();
            CallAll("LateUpdate");
            RenderCameras();
            // OnGUI runs once per frame here, whereas Unity calls it at least twice a frame, for
            // layout and repaint, plus once for each input event.
            CallAll("OnGUI");
            Resume(2);
            var ready = new List<Object>(s_destroyQueue);
            s_destroyQueue.Clear();
            foreach (Object o in ready) DestroyNow(o);
            if (s_pendingScene >= 0) LoadScene();
            Input.EndFrame();
            EndOfFrame();
        }

        public static void Reset()
        {
            for (int pass = 0; AllObjects.Count > 0; pass++)
                foreach (GameObject go in AllObjects.ToArray())
                {
                    if (pass < 3 && go.m_transform.m_parent == null) DestroyNow(go);
                    if (pass < 3) continue;
                    go.destroyed = AllObjects.Remove(go);
                    go.m_components.ForEach(c => c.destroyed = true);
                }
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_scenes.Clear();
            s_pendingScene = -1;
            s_fixedTime = 0f;
            OpenedUrls.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            OnReset();
        }

        public static GameObject MakePrefab(GameObject go)
        {
            go.transform.parent = null;
            var all = new List<GameObject>();
            go.Subtree(all, true);
            go.ChangeActive(() => { foreach (GameObject g in all) { g.m_prefab = true; AllObjects.Remove(g); } });
            return go;
        }

        internal static List<T> FindComponents<T>()
        {
            var result = new List<T>();
            foreach (GameObject go in AllObjects.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.m_components)
                        if (c is T) result.Add((T)(object)c);
            return result;
        }

        static List<MonoBehaviour> Scripts()
        {
            var result = FindComponents<MonoBehaviour>();
            result.RemoveAll(m => !m.enabled);
            return result;
        }

        static bool Live(Behaviour b) { return !b.destroyed && b.enabled && b.m_go.activeInHierarchy; }

        static void StartPending()
        {
            foreach (MonoBehaviour m in Scripts())
            {
                if (m.m_started || !m.m_awoken || !Live(m)) continue;
                m.m_started = true;
                Call(m, "Start");
            }
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour m in Scripts())
                if (m.m_started && Live(m)) Call(m, method);
        }

        internal static void Call(Component c, string method)
        {
            if (method == "OnEnable" || method == "OnDisable") c.EngineEnable(method == "OnEnable");
            MonoBehaviour m = c as MonoBehaviour;
            if (m != null && Array.Exists(Methods(m.GetType(), method), x => x.GetParameters().Length == 0)) Invoke(m, method, null);
        }

        static MethodInfo[] Methods(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo[] found;
            if (s_methods.TryGetValue(key, out found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.ContainsGenericParameters
                        && !list.Exists(o => o.GetBaseDefinition() == mi.GetBaseDefinition()))
                        list.Add(mi);
            return s_methods[key] = list.ToArray();
        }

        static bool Invoke(MonoBehaviour target, string name, object arg)
        {
            MethodInfo[] ms = Methods(target.GetType(), name);
            if (ms.Length == 0) return false;
            MethodInfo pick = null;
            if (arg != null) pick = Array.Find(ms, m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg));
            if (pick == null) pick = Array.Find(ms, m => m.GetParameters().Length == 0) ?? ms[0];
            object[] args = null;
            if (pick.GetParameters().Length == 1)
            {
                Type pt = pick.GetParameters()[0].ParameterType;
                if (arg != null && !pt.IsInstanceOfType(arg))
                {
                    Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": wrong argument type " + arg.GetType().Name);
                    return true;
                }
                args = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try
            {
                IEnumerator routine = pick.Invoke(target, args) as IEnumerator;
                if (routine != null) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Send(GameObject go, string name, object value, SendMessageOptions options, int mode)
        {
            var gos = new List<GameObject>();
            if (mode == 1) go.Subtree(gos, false);
            else if (go.activeInHierarchy)
                for (Transform t = go.m_transform; t != null && (mode == 2 || t == go.m_transform); t = t.m_parent) gos.Add(t.m_go);
            bool received = false;
            foreach (GameObject g in gos)
                foreach (Component c in g.m_components.ToArray())
                    if (c is MonoBehaviour && !c.destroyed && Invoke((MonoBehaviour)c, name, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static void Advance(Coroutine c)
        {
            if (c.m_done) return;
            MonoBehaviour owner = c.m_owner;
            if (owner.destroyed || !owner.m_go.activeInHierarchy)
            {
                c.m_done = true;
                return;
            }
            c.m_frame = Time.frameCount;
            bool more;
            try
            {
                more = c.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.m_done) return;
            if (!more)
            {
                c.m_done = true;
                foreach (Coroutine w in s_coroutines.ToArray())
                    if (!w.m_done && w.m_wait == c) Advance(w);
                return;
            }
            object y = c.m_routine.Current;
            if (y is WaitForSeconds) c.m_resumeAt = Time.time + ((WaitForSeconds)y).m_seconds;
            else if (y is IEnumerator && !(y is CustomYieldInstruction)) y = owner.StartCoroutine((IEnumerator)y);
            c.m_wait = y;
        }

        static void Resume(int phase)
        {
            s_coroutines.RemoveAll(c => c.m_done);
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                object w = c.m_wait;
                bool ready;
                if (c.m_done) continue;
                if (w is WaitForFixedUpdate) ready = phase == 1;
                else if (w is WaitForEndOfFrame) ready = phase == 2;
                else if (phase != 0 || c.m_frame == Time.frameCount) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= c.m_resumeAt;
                else if (w is Coroutine) ready = ((Coroutine)w).m_done;
                else if (w is CustomYieldInstruction) ready = !((CustomYieldInstruction)w).keepWaiting;
                else ready = true;
                if (ready) Advance(c);
            }
        }

        internal static void StopCoroutines(Component owner)
        {
            foreach (Coroutine c in s_coroutines)
                if (c.m_owner == (object)owner) c.m_done = true;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj != null) s_destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                var all = new List<GameObject>();
                go.Subtree(all, true);
                foreach (GameObject g in all.FindAll(g => g.activeInHierarchy)) g.OnActiveChanged(false);
                Transform p = go.m_transform.m_parent;
                if (p != null) p.m_children.Remove(go.m_transform);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_components.ToArray())
                    {
                        if (c.m_awoken) Call(c, "OnDestroy");
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                    AllObjects.Remove(g);
                }
            }
            else if (comp is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (comp != null)
            {
                if (comp.m_go.activeInHierarchy) comp.Deactivate();
                if (comp.m_awoken) Call(comp, "OnDestroy");
                comp.destroyed = true;
                comp.m_go.m_components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        internal static void RequestLoad(int index, string name)
        {
            if (name != null) index = s_scenes.FindIndex(s => s.Key == name);
            if (index < 0 || index >= s_scenes.Count)
                Debug.LogError("Level '" + name + "' (" + index + ") couldn't be loaded because it has not been added to the build settings.");
            else s_pendingScene = index;
        }

        static void LoadScene()
        {
            int index = s_pendingScene;
            s_pendingScene = -1;
            foreach (GameObject go in AllObjects.ToArray())
                if (go.m_transform.m_parent == null && !go.m_dontDestroy) DestroyNow(go);
            Application.loadedLevel = index;
            Application.loadedLevelName = s_scenes[index].Key;
            s_scenes[index].Value();
            foreach (GameObject go in AllObjects.ToArray())
                if (!go.destroyed) Send(go, "OnLevelWasLoaded", index, SendMessageOptions.DontRequireReceiver, 0);
        }
    }
}
