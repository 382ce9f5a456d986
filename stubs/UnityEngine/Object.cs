// Stand-in for the Unity engine: Object (destroyed equals null, Destroy, Instantiate, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool destroyed;
        string m_name = "";

        public string name
        {
            get { Component c = this as Component; return c != null && c.m_go != null ? c.m_go.name : m_name; }
            set { Component c = this as Component; if (c != null && c.m_go != null) c.m_go.name = value; else m_name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn) return true;
            if (bn) return a.destroyed;
            if (an) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Engine.QueueDestroy(obj); }

        public static void DestroyObject(Object obj) { Engine.QueueDestroy(obj); }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            // Any GameObject, child or root, gets the flag here, whereas Unity applies
            // DontDestroyOnLoad only to root GameObjects and only warns for a child.
            if (go != null) go.m_dontDestroy = true;
        }

        public static Object Instantiate(Object original) { return Clone(original, null, Quaternion.identity); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<object>();
            foreach (GameObject go in Engine.AllObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        static readonly MethodInfo s_clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject root = comp != null ? comp.m_go : original as GameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<Object>();
            if (root == null)
            {
                map[original] = s_clone.Invoke(original, null);
                pairs.Add(original);
            }
            else
            {
                var gos = new List<GameObject>();
                root.Subtree(gos, true);
                foreach (GameObject go in gos)
                {
                    map[go] = s_clone.Invoke(go, null);
                    pairs.Add(go);
                    foreach (Component c in go.m_components)
                    {
                        map[c] = Native(c.GetType()) ? s_clone.Invoke(c, null) : Activator.CreateInstance(c.GetType(), true);
                        pairs.Add(c);
                    }
                }
            }
            foreach (Object o in pairs) CopyFields(o, map[o], map);
            Object copy = (Object)map[original];
            copy.name = original.name + "(Clone)";
            if (root == null) return copy;
            var clones = new List<GameObject>();
            GameObject rootCopy = (GameObject)map[root];
            rootCopy.transform.m_parent = null;
            rootCopy.m_dontDestroy = false;
            rootCopy.Subtree(clones, true);
            foreach (GameObject go in clones)
            {
                go.m_prefab = false;
                Engine.AllObjects.Add(go);
                foreach (Component c in go.m_components) { c.m_awoken = false; c.m_started = false; }
            }
            if (position.HasValue)
            {
                rootCopy.transform.localPosition = position.Value;
                rootCopy.transform.localRotation = rotation;
            }
            foreach (GameObject go in clones)
                if (!go.destroyed && go.activeInHierarchy) go.OnActiveChanged(true);
            return copy;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = Native(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !Serialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, engine, 0));
                }
            }
        }

        static bool Native(Type t)
        {
            return t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins";
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            // Any value type counts as serializable here, whereas Unity serializes a custom struct
            // only when it carries [Serializable], and skips types such as DateTime or decimal.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && !t.IsGenericType;
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine, int depth)
        {
            // A null field stays null in the clone, whereas Unity's serializer has no null for
            // custom serializable classes and fills such a field with a new default instance.
            if (v == null || v is string || v is Type || v is Delegate || v.GetType().IsValueType) return v;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            if (depth > 8) return v;
            Type t = v.GetType();
            Array a = v as Array;
            if (a != null)
            {
                Array na = (Array)a.Clone();
                if (!t.GetElementType().IsValueType)
                    for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, engine, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map, engine, depth + 1));
                return nl;
            }
            if (engine && v is IDictionary && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) nd[CopyValue(e.Key, map, engine, depth + 1)] = CopyValue(e.Value, map, engine, depth + 1);
                return nd;
            }
            if (SerializableType(t) || (engine && Native(t)))
            {
                // An object reached twice in one Instantiate is copied once, and both fields then
                // share that copy, whereas Unity copies custom serializable classes by value, so
                // each field gets its own copy.
                if (map.TryGetValue(v, out mapped)) return mapped;
                object copy = s_clone.Invoke(v, null);
                map[v] = copy;
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, engine, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
