// Stand-in for Unity's UnityEngine.PlayerPrefs (engine stand-in): kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void SetInt(string key, int value)
        {
            lock (s_Values)
            {
                s_Values[key] = value;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (s_Values)
            {
                s_Values[key] = value ?? "";
            }
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            return TryGet(key, out object v) && v is int i ? i : defaultValue;
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            return TryGet(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return TryGet(key, out _);
        }

        public static void DeleteKey(string key)
        {
            lock (s_Values)
            {
                s_Values.Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (s_Values)
            {
                s_Values.Clear();
            }
        }

        private static bool TryGet(string key, out object value)
        {
            lock (s_Values)
            {
                return s_Values.TryGetValue(key ?? "", out value);
            }
        }
    }
}
