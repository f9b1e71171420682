// Stand-in for Unity's UnityEditor.ScriptableSingleton<T>: one editor-wide instance, read from the file
// named by its [FilePath] (a JSON text of its serialized fields under the project folder, or under
// Library/Preferences for PreferencesFolder) when first used, and written there by Save. The instances
// belong to one run of the editor: when the editor starts again they are gone and are read anew.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;

namespace UnityEditor
{
    public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        static T s_Instance;

        protected ScriptableSingleton()
        {
            if (s_Instance != null)
                Debug.LogError("ScriptableSingleton already exists. Did you query the singleton in a constructor?");
            else
                s_Instance = this as T;
        }

        public static T instance
        {
            get
            {
                if (s_Instance == null) CreateAndLoad();
                return s_Instance;
            }
        }

        static void CreateAndLoad()
        {
            var path = GetFilePath();
            var created = CreateInstance<T>();
            if (s_Instance == null) s_Instance = created;
            s_Instance.hideFlags = HideFlags.HideAndDontSave;
            ScriptableSingletons.Register(Forget);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try { JsonUtility.FromJsonOverwrite(File.ReadAllText(path), s_Instance); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Forget()
        {
            if (s_Instance != null) DestroyImmediate(s_Instance);
            s_Instance = null;
        }

        protected virtual void Save(bool saveAsText)
        {
            if (s_Instance == null)
            {
                Debug.LogError("Cannot save ScriptableSingleton: no instance!");
                return;
            }
            var path = GetFilePath();
            if (string.IsNullOrEmpty(path)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonUtility.ToJson(s_Instance, true));
        }

        protected static string GetFilePath()
        {
            var attribute = typeof(T).GetCustomAttribute<FilePathAttribute>(true);
            if (attribute == null) return null;
            var root = EditorHost.ProjectFolder ?? Directory.GetCurrentDirectory();
            if (attribute.m_Location == FilePathAttribute.Location.PreferencesFolder)
                root = Path.Combine(root, "Library", "Preferences");
            return Path.Combine(root, attribute.m_RelativePath.Replace('/', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>The singletons made in this run of the editor; the editor's start forgets them (destroys them).</summary>
    internal static class ScriptableSingletons
    {
        static readonly List<Action> s_Forget = new List<Action>();

        internal static void Register(Action forget) => s_Forget.Add(forget);

        internal static void ForgetAll()
        {
            var forget = s_Forget.ToArray();
            s_Forget.Clear();
            foreach (var action in forget) action();
        }
    }
}
