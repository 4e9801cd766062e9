// Stands in for UnityEngine.PlayerPrefs: keyed ints, floats and strings kept in a file,
// playerprefs.json in the folder that ZOMBIENS_PREFS_DIR names (default ~/.zombiens). Set writes to
// memory; Save (and EngineLoop.Quit) writes the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Stored
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        /// <summary>
        /// The lock lets any thread read and write the values in this stub, unlike Unity, where
        /// PlayerPrefs may only be called from the main thread.
        /// </summary>
        private static readonly object s_lock = new object();
        private static Stored s_stored;

        private static string FilePath
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("ZOMBIENS_PREFS_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zombiens");
                }
                return Path.Combine(folder, "playerprefs.json");
            }
        }

        private static Stored Prefs
        {
            get
            {
                if (s_stored == null)
                {
                    var path = FilePath;
                    s_stored = File.Exists(path) ? JsonSerializer.Deserialize<Stored>(File.ReadAllText(path)) : new Stored();
                }
                return s_stored;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (s_lock) { DeleteKey(key); Prefs.Ints[key] = value; }
        }

        public static void SetFloat(string key, float value)
        {
            lock (s_lock) { DeleteKey(key); Prefs.Floats[key] = value; }
        }

        public static void SetString(string key, string value)
        {
            lock (s_lock) { DeleteKey(key); Prefs.Strings[key] = value; }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (s_lock) { int value; return Prefs.Ints.TryGetValue(key, out value) ? value : defaultValue; }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (s_lock) { float value; return Prefs.Floats.TryGetValue(key, out value) ? value : defaultValue; }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (s_lock) { string value; return Prefs.Strings.TryGetValue(key, out value) ? value : defaultValue; }
        }

        public static bool HasKey(string key)
        {
            lock (s_lock) { return Prefs.Ints.ContainsKey(key) || Prefs.Floats.ContainsKey(key) || Prefs.Strings.ContainsKey(key); }
        }

        public static void DeleteKey(string key)
        {
            lock (s_lock)
            {
                Prefs.Ints.Remove(key);
                Prefs.Floats.Remove(key);
                Prefs.Strings.Remove(key);
            }
        }

        public static void Save()
        {
            lock (s_lock)
            {
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(Prefs));
            }
        }

        /// <summary>Forgets the values in memory, so the next use reads the file again (from the folder the variable names then).</summary>
        internal static void Unload()
        {
            lock (s_lock) { s_stored = null; }
        }
    }
}
