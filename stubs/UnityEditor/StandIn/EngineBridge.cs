// Stand-in for the Unity editor's link to the engine: the few engine-side services the editor
// stand-in needs (which fields are serialized, managed-reference ids, snapshots of an object,
// object ids), gathered in one place so that each goes through the engine stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace UnityEditor.StandIn
{
    internal static class EngineBridge
    {
        // ---- field rules (the engine stand-in's serializer) ---------------------------------

        public static IReadOnlyList<FieldInfo> GetSerializedFields(Type type) => Serializer.GetSerializedFields(type);

        public static bool IsSerializeReference(FieldInfo field) => field != null && Serializer.IsManagedReferenceField(field);

        public static bool IsArrayType(Type type) =>
            type != null && ((type.IsArray && type.GetArrayRank() == 1) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)));

        public static Type ElementType(Type type) => type == null ? null : Serializer.GetCollectionElementType(type);

        /// <summary>A class or struct whose fields are properties of their own (Generic in SerializedPropertyType).</summary>
        public static bool IsGenericType(Type type) =>
            type != null && !type.IsPrimitive && !type.IsEnum && type != typeof(string) && !typeof(Object).IsAssignableFrom(type)
            && SerializedPropertyTypes.Of(type, false) == SerializedPropertyType.Generic;

        public static object CreateDefault(Type type)
        {
            if (type == null || typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return null;
            return Serializer.CreateInstance(type);
        }

        /// <summary>A deep copy of a plain serializable value (Unity copies such values when an array grows).</summary>
        public static object CloneValue(object value)
        {
            if (value == null) return null;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Object) return value;
            if (value is IList list && IsArrayType(type))
            {
                var elementType = ElementType(type);
                if (type.IsArray)
                {
                    var copy = Array.CreateInstance(elementType, list.Count);
                    for (int i = 0; i < list.Count; i++) copy.SetValue(CloneValue(list[i]), i);
                    return copy;
                }
                var newList = (IList)Activator.CreateInstance(type);
                foreach (var item in list) newList.Add(CloneValue(item));
                return newList;
            }
            return Serializer.ReadNew(Serializer.Write(value), type);
        }

        // ---- managed references -------------------------------------------------------------

        public const long RefIdNull = Serializer.RefIdNull;

        public static long GetManagedReferenceId(Object host, object value) => Serializer.GetManagedReferenceId(host, value);

        public static object GetManagedReference(Object host, long id) => Serializer.GetManagedReference(host, id);

        // ---- snapshots (Undo, CopySerialized) -----------------------------------------------

        public static string TakeSnapshot(Object target) => target == null ? null : Serializer.Write(target).ToJsonString();

        public static void RestoreSnapshot(Object target, string snapshot)
        {
            if (target == null || snapshot == null) return;
            Serializer.Read((JsonObject)JsonNode.Parse(snapshot), target);
        }

        /// <summary>The serializer keeps no managed reference whose class is missing, so there are none to list.</summary>
        public static ManagedReferenceMissingType[] MissingTypes(Object obj) => Array.Empty<ManagedReferenceMissingType>();

        public static bool ClearMissingTypes(Object obj) => false;

        // ---- asset files --------------------------------------------------------------------

        static void AssetFilesStart(string projectFolder) => AssetFiles.ProjectFolder = projectFolder;

        /// <summary>Files kept by the engine's asset files (JSON objects) rather than plain files.</summary>
        public static bool IsAssetFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (path.EndsWith(".asset", StringComparison.OrdinalIgnoreCase)) return true;
            var full = AssetFiles.GetFullPath(path);
            if (!System.IO.File.Exists(full)) return false;
            try
            {
                using (var reader = new System.IO.StreamReader(full))
                {
                    var buffer = new char[256];
                    var read = reader.Read(buffer, 0, buffer.Length);
                    var head = new string(buffer, 0, read).TrimStart();
                    return head.StartsWith("{", StringComparison.Ordinal) && head.Contains("\"guid\"") || head.StartsWith("{", StringComparison.Ordinal) && head.Contains("\"objects\"");
                }
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        // ---- objects ------------------------------------------------------------------------

        static readonly Dictionary<int, WeakReference<Object>> s_Objects = new Dictionary<int, WeakReference<Object>>();

        public static void Remember(Object obj)
        {
            if (obj == null) return;
            lock (s_Objects) s_Objects[obj.GetInstanceID()] = new WeakReference<Object>(obj);
        }

        public static Object FindObject(int instanceId)
        {
            lock (s_Objects)
            {
                if (s_Objects.TryGetValue(instanceId, out var weak) && weak.TryGetTarget(out var obj) && obj != null) return obj;
            }
            var found = UnityEngine.StandIn.Engine.FindObject(instanceId);
            return found != null ? found : null;
        }

        // ---- editor start, play mode ------------------------------------------------------------

        public static void StartEditor(string projectFolder)
        {
            UnityEngine.Application.isEditor = true;
            // The editor's thread is the main thread: what is awaited there continues on it, on a tick.
            UnityEngine.StandIn.Engine.UseCurrentThreadAsMainThread();
            AssetFilesStart(projectFolder);
            EditorPrefs.Reload();
        }

        public static void SetPlaying(bool playing)
        {
            if (playing) UnityEngine.StandIn.Engine.Start();
            else UnityEngine.StandIn.Engine.Quit();
        }

        public static void RunFrame() => UnityEngine.StandIn.Engine.RunFrame();

        /// <summary>Runs the continuations posted to the main thread (out of play mode, where no frame runs them).</summary>
        public static void RunPendingContinuations() => UnityEngine.StandIn.Engine.RunPendingContinuations();

        // ---- UIElements ---------------------------------------------------------------------

        static readonly Dictionary<UnityEngine.UIElements.VisualElement, UnityEngine.UIElements.Panel> s_Panels =
            new Dictionary<UnityEngine.UIElements.VisualElement, UnityEngine.UIElements.Panel>();

        /// <summary>A window's root element, in a panel of its own (so attach/detach events run).</summary>
        public static UnityEngine.UIElements.VisualElement CreatePanelRoot(string name)
        {
            var panel = UnityEngine.UIElements.UIElementsHost.CreatePanel(UnityEngine.UIElements.ContextType.Editor, name);
            var root = new UnityEngine.UIElements.VisualElement();
            panel.visualTree.Add(root);
            s_Panels[root] = panel;
            return root;
        }

        public static void SetOwner(UnityEngine.UIElements.VisualElement root, object owner)
        {
            if (s_Panels.TryGetValue(root, out var panel)) panel.ownerObject = owner;
        }

        public static void ReleasePanelRoot(UnityEngine.UIElements.VisualElement root)
        {
            if (!s_Panels.TryGetValue(root, out var panel)) return;
            s_Panels.Remove(root);
            panel.Dispose();
        }

        public static void SetLayout(UnityEngine.UIElements.VisualElement root, UnityEngine.Rect rect)
        {
            if (s_Panels.TryGetValue(root, out var panel)) panel.visualTree.layout = rect;
            root.layout = rect;
        }

        public static void TickScheduler(long nowMs) => UnityEngine.UIElements.UIElementsHost.Tick();
    }
}
