// Stand-in for the engine's PlayerPrefs (UnityEngine): int/float/string values kept in memory and saved to a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error)
        {
        }
    }

    public static partial class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";
        private static readonly object gate = new object();
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private static string loadedFrom;
        private static bool dirty;
        private static bool exitHooked;

        static PlayerPrefs()
        {
            // EngineHost.Reset is a restart: unsaved values are written (as on quit) and the file is read again on next use.
            EngineHost.ResetHooks += () =>
            {
                lock (gate)
                {
                    try { Save(); } catch (Exception) { }
                    loadedFrom = null;
                    values.Clear();
                }
            };
        }

        /// <summary>The file the values are kept in (under Application.persistentDataPath).</summary>
        public static string HostFilePath
        {
            // Values are kept here in a tab-separated text file under the persistent data path.
            // Unity instead keeps PlayerPrefs in a platform store, such as the registry on Windows
            // or a plist file on macOS.
            get { return Path.Combine(Application.persistentDataPath ?? string.Empty, FileName); }
        }

        /// <summary>Loads the file when first used, and again when the persistent data path has changed.</summary>
        private static void EnsureLoaded()
        {
            string path = HostFilePath;
            if (loadedFrom == path)
            {
                return;
            }
            loadedFrom = path;
            values.Clear();
            dirty = false;
            if (!exitHooked)
            {
                exitHooked = true;
                AppDomain.CurrentDomain.ProcessExit += (s, e) =>
                {
                    try { Save(); } catch (Exception) { }
                };
            }
            if (!File.Exists(path))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                string raw = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "i":
                        int i;
                        if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
                        break;
                    case "f":
                        float f;
                        if (float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) values[key] = f;
                        break;
                    case "s":
                        values[key] = raw;
                        break;
                }
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (gate)
            {
                EnsureLoaded();
                values[key] = value;
                dirty = true;
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

        public static int GetInt(string key, int defaultValue)
        {
            lock (gate)
            {
                EnsureLoaded();
                object v;
                return key != null && values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
            }
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (gate)
            {
                EnsureLoaded();
                object v;
                return key != null && values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                EnsureLoaded();
                return key != null && values.ContainsKey(key);
            }
        }

        /// <summary>Writes the values to the file (the engine also does this when the player quits).</summary>
        public static void Save()
        {
            lock (gate)
            {
                EnsureLoaded();
                if (!dirty)
                {
                    return;
                }
                var sb = new StringBuilder();
                foreach (var kv in values)
                {
                    string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string raw = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture)
                        : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(raw)).Append('\n');
                }
                try
                {
                    string dir = Path.GetDirectoryName(loadedFrom);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllText(loadedFrom, sb.ToString(), Encoding.UTF8);
                    dirty = false;
                }
                catch (IOException e)
                {
                    throw new PlayerPrefsException("Could not save the preferences: " + e.Message);
                }
            }
        }
    }
}
