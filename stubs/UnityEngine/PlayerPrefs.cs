// Stand-in for UnityEngine.PlayerPrefs: ints, floats and strings by key, kept in a JSON file
// (PLAYERPREFS_PATH, else playerprefs.json under the user's local application data) and written
// on Save, on pause and on quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
        static Store store;
        static string path;

        internal static string Path()
        {
            string variable = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
            return !string.IsNullOrEmpty(variable) ? System.IO.Path.GetFullPath(variable)
                : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game", "playerprefs.json");
        }

        internal static void Load()
        {
            path = Path();
            store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Options) ?? new Store() : new Store();
        }

        static Store LoadedStore
        {
            get
            {
                if (store == null)
                {
                    Load();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return LoadedStore.ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return LoadedStore.floats.TryGetValue(key, out float value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return LoadedStore.strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            LoadedStore.ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            LoadedStore.floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            LoadedStore.strings[key] = value ?? "";
        }

        public static void DeleteKey(string key)
        {
            LoadedStore.ints.Remove(key);
            LoadedStore.floats.Remove(key);
            LoadedStore.strings.Remove(key);
        }

        public static void Save()
        {
            Store current = LoadedStore;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(current, Options));
            File.Move(path + ".tmp", path, true);
        }
    }
}
