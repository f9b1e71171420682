// Stand-in for Unity's UnityEditor.EditorPrefs: editor preferences kept as a JSON object in
// "<project>/Library/EditorPrefs.json", read when first used and written on Save (the host saves on quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEditor.StandIn;

namespace UnityEditor
{
    public sealed class EditorPrefs
    {
        static Dictionary<string, string> s_Values;
        static bool s_Changed;

        /// <summary>
        /// Preferences live in the project's Library folder here, unlike Unity, which keeps them
        /// per user and machine and shares them across all projects.
        /// </summary>
        static string FilePath => Path.Combine(EditorHost.ProjectFolder ?? Directory.GetCurrentDirectory(), "Library", "EditorPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>(StringComparer.Ordinal);
                try
                {
                    if (File.Exists(FilePath))
                        s_Values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? s_Values;
                }
                catch (JsonException) { }
                return s_Values;
            }
        }

        internal static void Save()
        {
            if (!s_Changed || s_Values == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values, new JsonSerializerOptions { WriteIndented = true }));
            s_Changed = false;
        }

        /// <summary>Forgets the values read so far (the next use reads the file of the current project).</summary>
        internal static void Reload()
        {
            s_Values = null;
            s_Changed = false;
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            s_Changed = true;
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) s_Changed = true;
        }

        public static void DeleteAll()
        {
            Values.Clear();
            s_Changed = true;
        }

        public static string GetString(string key) => GetString(key, string.Empty);

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out var value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue) =>
            Values.TryGetValue(key, out var value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static bool GetBool(string key) => GetBool(key, false);

        public static bool GetBool(string key, bool defaultValue) => Values.TryGetValue(key, out var value) ? value == "1" || value == "True" : defaultValue;

        public static void SetBool(string key, bool value) => Set(key, value ? "1" : "0");
    }
}
