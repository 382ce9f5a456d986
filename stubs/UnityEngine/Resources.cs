// Stand-in for the Unity engine: Resources (assets the host registered by path).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        /// <summary>
        /// This is not a Unity method: the host fills the table with it, and registering a path
        /// again replaces the earlier asset.
        /// </summary>
        public static void Register(string path, Object asset)
        {
            GameObject go = asset as GameObject;
            if (go != null && !go.m_prefab) Engine.MakePrefab(go);
            s_assets[path] = asset;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            return s_assets.TryGetValue(path, out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        internal static void Reset() { s_assets.Clear(); }
    }
}
