// Stand-in for Unity's UnityEditor.EditorUtility: dirty flags, object lookup by instance id, copying
// serialized values, and dialogs / file panels that answer at once (a dialog answers its default
// "ok" button, a save panel a path under the project folder), recording what they were asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEditor.StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class EditorUtility
    {
        sealed class DirtyCount { public int Value; }

        static readonly ConditionalWeakTable<Object, DirtyCount> s_Dirty = new ConditionalWeakTable<Object, DirtyCount>();

        /// <summary>The dialogs and panels shown, as "Title: message" lines (the host can print them).</summary>
        public static readonly List<string> shownDialogs = new List<string>();

        public static void SetDirty(Object target)
        {
            if (target == null) return;
            s_Dirty.GetOrCreateValue(target).Value++;
            AssetDatabase.MarkDirty(target);
        }

        public static bool IsDirty(Object target) => target != null && s_Dirty.TryGetValue(target, out var count) && count.Value > 0;

        public static bool IsDirty(int instanceID) => IsDirty(InstanceIDToObject(instanceID));

        public static int GetDirtyCount(Object target) => target != null && s_Dirty.TryGetValue(target, out var count) ? count.Value : 0;

        public static void ClearDirty(Object target)
        {
            if (target != null && s_Dirty.TryGetValue(target, out var count)) count.Value = 0;
        }

        internal static void ClearDirtyFlag(IEnumerable<Object> targets)
        {
            foreach (var target in targets) ClearDirty(target);
        }

        public static Object InstanceIDToObject(int instanceID) => instanceID == 0 ? null : EngineBridge.FindObject(instanceID);

        public static bool IsPersistent(Object target) => AssetDatabase.Contains(target);

        public static void CopySerialized(Object source, Object dest)
        {
            if (source == null || dest == null) return;
            var snapshot = EngineBridge.TakeSnapshot(source);
            var name = dest.name;
            EngineBridge.RestoreSnapshot(dest, snapshot);
            dest.name = name;
            SetDirty(dest);
        }

        /// <summary>Copies the serialized fields of one plain object onto another of the same type.</summary>
        public static void CopySerializedManagedFieldsOnly(object source, object dest)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (dest == null) throw new ArgumentNullException(nameof(dest));
            if (source is Object || dest is Object) throw new ArgumentException("CopySerializedManagedFieldsOnly works on plain objects, not UnityEngine.Object.");
            if (source.GetType() != dest.GetType()) throw new ArgumentException("Source and destination must be of the same type.");
            var clone = EngineBridge.CloneValue(source);
            foreach (var field in EngineBridge.GetSerializedFields(source.GetType()))
                field.SetValue(dest, field.GetValue(clone));
        }

        public static bool DisplayDialog(string title, string message, string ok) => DisplayDialog(title, message, ok, string.Empty);

        /// <summary>
        /// Returns true at once, as if ok were pressed; Unity shows a modal dialog and returns
        /// false when the user cancels.
        /// </summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel)
        {
            shownDialogs.Add(title + ": " + message);
            return true;
        }

        /// <summary>Answers 0, the "ok" button.</summary>
        public static int DisplayDialogComplex(string title, string message, string ok, string cancel, string alt)
        {
            shownDialogs.Add(title + ": " + message);
            return 0;
        }

        /// <summary>
        /// Shows nothing, where Unity draws a progress bar; the cancelable form below never reports
        /// a cancel.
        /// </summary>
        public static void DisplayProgressBar(string title, string info, float progress) { }

        public static bool DisplayCancelableProgressBar(string title, string info, float progress) => false;

        public static void ClearProgressBar() { }

        /// <summary>Answers "&lt;directory or project&gt;/&lt;defaultName&gt;.&lt;extension&gt;".</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            shownDialogs.Add(title + ": " + defaultName);
            var folder = string.IsNullOrEmpty(directory) ? ProjectFolder : Path.GetFullPath(Path.Combine(ProjectFolder, directory));
            return Path.Combine(folder, WithExtension(defaultName, extension)).Replace('\\', '/');
        }

        /// <summary>Answers a free "Assets/&lt;defaultName&gt;.&lt;extension&gt;" path.</summary>
        public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message) =>
            SaveFilePanelInProject(title, defaultName, extension, message, "Assets");

        public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message, string path)
        {
            shownDialogs.Add(title + ": " + message);
            var folder = string.IsNullOrEmpty(path) ? "Assets" : AssetDatabase.Normalize(path);
            return AssetDatabase.GenerateUniqueAssetPath(folder + "/" + WithExtension(defaultName, extension));
        }

        public static string SaveFolderPanel(string title, string folder, string defaultName)
        {
            shownDialogs.Add(title + ": " + defaultName);
            return Path.Combine(string.IsNullOrEmpty(folder) ? ProjectFolder : folder, defaultName ?? string.Empty).Replace('\\', '/');
        }

        public static string OpenFolderPanel(string title, string folder, string defaultName)
        {
            shownDialogs.Add(title + ": " + defaultName);
            return (string.IsNullOrEmpty(folder) ? ProjectFolder : folder).Replace('\\', '/');
        }

        /// <summary>
        /// Always answers an empty path, which Unity's OpenFilePanel gives only when the user
        /// cancels.
        /// </summary>
        public static string OpenFilePanel(string title, string directory, string extension)
        {
            shownDialogs.Add(title + ": " + extension);
            return string.Empty;
        }

        static string ProjectFolder => EditorHost.ProjectFolder ?? Directory.GetCurrentDirectory();

        static string WithExtension(string name, string extension)
        {
            name = string.IsNullOrEmpty(name) ? "New" : name;
            if (string.IsNullOrEmpty(extension) || name.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase)) return name;
            return name + "." + extension;
        }

        /// <summary>
        /// Both do nothing here; Unity focuses the Project window and asks for a script reload.
        /// </summary>
        public static void FocusProjectWindow() { }

        public static void RequestScriptReload() { }

        /// <summary>
        /// Only selects the object, where Unity opens a floating property editor window for it.
        /// </summary>
        public static void OpenPropertyEditor(Object obj)
        {
            if (obj != null) Selection.activeObject = obj;
        }

        /// <summary>
        /// Opens no file browser as Unity does; it only hands a file URL of the full path to
        /// Help.Record.
        /// </summary>
        public static void RevealInFinder(string path) => Help.Record("file://" + Path.GetFullPath(path).Replace('\\', '/'));

        public static string FormatBytes(long bytes) => bytes < 1024 ? bytes + " B" : bytes < 1024 * 1024 ? (bytes / 1024.0).ToString("0.0") + " KB" : (bytes / (1024.0 * 1024.0)).ToString("0.0") + " MB";
    }

    /// <summary>Unity's JsonUtility for editor use: also writes object references.</summary>
    public static class EditorJsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>
        /// Forwards to JsonUtility, where Unity's EditorJsonUtility uses its own serializer.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) => JsonUtility.ToJson(obj, prettyPrint);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonUtility.FromJsonOverwrite(json, objectToOverwrite);
    }

    /// <summary>A managed reference whose class could not be found.</summary>
    public struct ManagedReferenceMissingType : IEquatable<ManagedReferenceMissingType>
    {
        internal string m_AssemblyName;
        internal string m_ClassName;
        internal string m_NamespaceName;
        internal long m_ReferenceId;
        internal string m_SerializedData;

        public string assemblyName => m_AssemblyName;
        public string className => m_ClassName;
        public string namespaceName => m_NamespaceName;
        public long referenceId => m_ReferenceId;
        public string serializedData => m_SerializedData;

        public bool Equals(ManagedReferenceMissingType other) => m_ReferenceId == other.m_ReferenceId && m_ClassName == other.m_ClassName;
        public override bool Equals(object obj) => obj is ManagedReferenceMissingType other && Equals(other);
        public override int GetHashCode() => m_ReferenceId.GetHashCode();
    }

    public sealed class SerializationUtility
    {
        /// <summary>The managed references of the object whose class the serializer could not find.</summary>
        public static ManagedReferenceMissingType[] GetManagedReferencesWithMissingTypes(Object obj) =>
            EngineBridge.MissingTypes(obj);

        public static bool HasManagedReferencesWithMissingTypes(Object obj) => GetManagedReferencesWithMissingTypes(obj).Length > 0;

        public static bool ClearAllManagedReferencesWithMissingTypes(Object obj) => EngineBridge.ClearMissingTypes(obj);
    }
}
