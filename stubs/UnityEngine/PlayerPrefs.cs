// Stand-in for the Unity engine: PlayerPrefs (kept in a file under Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split(' ');
                        if (p.Length != 3) continue;
                        string key = Uri.UnescapeDataString(p[1]), value = Uri.UnescapeDataString(p[2]);
                        if (p[0] == "i") s_values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                        else if (p[0] == "f") s_values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                        else s_values[key] = value;
                    }
                }
                return s_values;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }

        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }

        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static void SetFloat(string key, float value) { Values[key] = value; }

        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var e in Values)
            {
                string type = e.Value is int ? "i" : e.Value is float ? "f" : "s";
                string value = Convert.ToString(e.Value, CultureInfo.InvariantCulture);
                lines.Add(type + " " + Uri.EscapeDataString(e.Key) + " " + Uri.EscapeDataString(value));
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, lines);
        }

        internal static void Reset() { s_values = null; }
    }
}
