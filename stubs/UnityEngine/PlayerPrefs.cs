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
            var env = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH");
            return !string.IsNullOrEmpty(env) ? System.IO.Path.GetFullPath(env)
                : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game", "playerprefs.json");
        }

        internal static void Load()
        {
            path = Path();
            store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), Options) ?? new Store() : new Store();
        }

        static Store S { get { if (store == null) Load(); return store; } }

        public static int GetInt(string key, int defaultValue = 0) { return S.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return S.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return S.strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { DeleteKey(key); S.ints[key] = value; }
        public static void SetFloat(string key, float value) { DeleteKey(key); S.floats[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); S.strings[key] = value ?? ""; }
        public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            S.ints.Remove(key);
            S.floats.Remove(key);
            S.strings.Remove(key);
        }

        public static void DeleteAll() { store = new Store(); }

        public static void Save()
        {
            var s = S;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(s, Options));
            File.Move(path + ".tmp", path, true);
        }
    }
}
