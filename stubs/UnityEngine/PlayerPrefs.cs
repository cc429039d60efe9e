// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Small key/value settings. Each key holds one int, float or string. Every change is written
    /// to PlayerPrefs.json in Application.persistentDataPath; Engine.Reset() reads the file again.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string k_fileName = "PlayerPrefs.json";
        private const string k_typeInt = "int";
        private const string k_typeString = "string";

        private sealed class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        private static Dictionary<string, Entry> s_entries;
        private static string s_filePath;

        public static void SetInt(string key, int value)
        {
            Set(key, k_typeInt, value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int defaultValue)
        {
            Entry entry = Find(key, k_typeInt);
            int value;
            if (entry != null && int.TryParse(entry.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, k_typeString, value ?? string.Empty);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            Entry entry = Find(key, k_typeString);
            return entry != null ? entry.Value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return key != null && Entries.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (key != null && Entries.Remove(key))
            {
                Save();
            }
        }

        /// <summary>Writes the file (it is also written on every change).</summary>
        public static void Save()
        {
            try
            {
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string json = JsonSerializer.Serialize(Entries, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(path, json);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>Forgets what is in memory and reads the file again (from the current persistentDataPath).</summary>
        internal static void Reload()
        {
            s_entries = null;
            s_filePath = null;
        }

        private static string FilePath
        {
            get
            {
                if (s_filePath == null)
                {
                    s_filePath = Path.Combine(Application.persistentDataPath, k_fileName);
                }
                return s_filePath;
            }
        }

        private static Dictionary<string, Entry> Entries
        {
            get
            {
                if (s_entries == null)
                {
                    s_entries = Read();
                }
                return s_entries;
            }
        }

        private static Dictionary<string, Entry> Read()
        {
            string path = FilePath;
            if (File.Exists(path))
            {
                try
                {
                    var read = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path));
                    if (read != null)
                    {
                        return read;
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + exception.Message);
                }
            }
            return new Dictionary<string, Entry>();
        }

        private static Entry Find(string key, string type)
        {
            Entry entry;
            if (key != null && Entries.TryGetValue(key, out entry) && entry != null && entry.Type == type)
            {
                return entry;
            }
            return null;
        }

        private static void Set(string key, string type, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            Entries[key] = new Entry { Type = type, Value = value };
            // Every change is written to the file at once. Unity keeps changes in memory and
            // writes them only on Save() or when the application quits.
            Save();
        }
    }
}
