// Stand-in for UnityEngine (engine core): PlayerPrefs kept in a JSON file under Application.persistentDataPath (written on each change).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;

        private static string FilePath
        {
            get { return Path.Combine(PlayerLoop.DataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
                        if (stored != null)
                        {
                            foreach (var pair in stored)
                            {
                                _values[pair.Key] = pair.Value is long number ? (object)(int)number : pair.Value;
                            }
                        }
                    }
                }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is int number ? number : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is string text ? text : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        /// <summary>
        /// The emptied prefs reach the file at once here, while Unity writes them to disk only on
        /// Save or when the application quits.
        /// </summary>
        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(PlayerLoop.DataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        internal static void Reset()
        {
            _values = null;
        }
    }
}
