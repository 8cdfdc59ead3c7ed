// Stand-in for UnityEngine's PlayerPrefs (the Unity engine cannot be had here): the preferences
// are kept in memory for the run (EngineHost.Reset clears them); each key holds an int or a
// string, and asking for another kind gives the default, as in Unity.
using System.Collections.Generic;

namespace UnityEngine {
    public class PlayerPrefs {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        private static readonly object s_Lock = new object();

        public static void SetInt(string key, int value) {
            Set(key, value);
        }

        public static int GetInt(string key, int defaultValue) {
            object value = Get(key);
            return value is int ? (int)value : defaultValue;
        }

        public static void SetString(string key, string value) {
            Set(key, value ?? string.Empty);
        }

        public static string GetString(string key) {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue) {
            object value = Get(key);
            return value is string ? (string)value : defaultValue;
        }

        public static bool HasKey(string key) {
            lock (s_Lock) {
                return key != null && s_Values.ContainsKey(key);
            }
        }

        public static void DeleteAll() {
            lock (s_Lock) {
                s_Values.Clear();
            }
        }

        private static void Set(string key, object value) {
            if (key == null) {
                throw new System.ArgumentNullException("key");
            }
            lock (s_Lock) {
                s_Values[key] = value;
            }
        }

        private static object Get(string key) {
            lock (s_Lock) {
                object value;
                return key != null && s_Values.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
