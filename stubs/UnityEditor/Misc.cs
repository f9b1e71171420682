// Stand-in for Unity's smaller editor services: MonoScript, DragAndDrop, ProjectWindowUtil, Help,
// L10n, Unsupported, PrefabUtility, ObjectFactory, HierarchyProperty, DefaultAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor.StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>The script asset of a class; one exists for each MonoBehaviour / ScriptableObject class loaded.</summary>
    public class MonoScript : TextAsset
    {
        static readonly Dictionary<Type, MonoScript> s_ByType = new Dictionary<Type, MonoScript>();

        Type m_Class;

        public MonoScript()
        {
        }

        internal MonoScript(string text) : base(text)
        {
        }

        public Type GetClass() => m_Class;

        public static MonoScript FromMonoBehaviour(MonoBehaviour behaviour) => behaviour == null ? null : FromType(behaviour.GetType());

        public static MonoScript FromScriptableObject(ScriptableObject scriptableObject) => scriptableObject == null ? null : FromType(scriptableObject.GetType());

        internal static MonoScript FromType(Type type)
        {
            if (type == null) return null;
            lock (s_ByType)
            {
                if (s_ByType.TryGetValue(type, out var script) && script != null) return script;
                script = new MonoScript();
                script.m_Class = type;
                script.name = type.Name;
                script.hideFlags = HideFlags.NotEditable;
                EngineBridge.Remember(script);
                s_ByType[type] = script;
                return script;
            }
        }

        /// <summary>The script asset of a .cs file: its class is the loaded class named like the file.</summary>
        internal static MonoScript FromFile(string path, string text)
        {
            var className = Path.GetFileNameWithoutExtension(path);
            var type = EditorAssemblies.Types.FirstOrDefault(t => t.Name == className && !t.IsNested);
            if (type != null && (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)))
                return FromType(type);
            var script = new MonoScript(text) { name = className, m_Class = type };
            EngineBridge.Remember(script);
            return script;
        }

        /// <summary>Makes the script assets of the loaded MonoBehaviour and ScriptableObject classes.</summary>
        internal static void CreateAll()
        {
            foreach (var type in EditorAssemblies.Types)
            {
                if (type.IsGenericTypeDefinition || type.IsNested && !type.IsNestedPublic && !type.IsNestedAssembly) continue;
                if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    if (type.Assembly == typeof(Object).Assembly || type.Assembly == typeof(MonoScript).Assembly) continue;
                    FromType(type);
                }
            }
        }
    }

    /// <summary>A folder (or a file without an importer of its own) in the project.</summary>
    public class DefaultAsset : Object
    {
    }

    public enum DragAndDropVisualMode
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Move = 16,
        Generic = 4,
        Rejected = 32,
    }

    /// <summary>The drag in progress: objects, paths and generic data set by the drag source.</summary>
    public class DragAndDrop
    {
        static readonly Dictionary<string, object> s_GenericData = new Dictionary<string, object>();

        public static Object[] objectReferences { get; set; } = Array.Empty<Object>();

        public static string[] paths { get; set; } = Array.Empty<string>();

        public static DragAndDropVisualMode visualMode { get; set; }

        public static int activeControlID { get; set; }

        /// <summary>The title given to StartDrag while a drag is in progress, null otherwise.</summary>
        public static string dragTitle { get; private set; }

        /// <summary>Whether the current drag was accepted by a drop target.</summary>
        public static bool accepted { get; private set; }

        public static void PrepareStartDrag()
        {
            objectReferences = Array.Empty<Object>();
            paths = Array.Empty<string>();
            s_GenericData.Clear();
            visualMode = DragAndDropVisualMode.None;
            accepted = false;
            dragTitle = null;
        }

        /// <summary>
        /// Only stores the title. Unity's StartDrag also begins the drag with the objects, paths
        /// and data set since PrepareStartDrag.
        /// </summary>
        public static void StartDrag(string title) => dragTitle = title ?? string.Empty;

        public static void AcceptDrag() => accepted = true;

        public static object GetGenericData(string type) => s_GenericData.TryGetValue(type, out var value) ? value : null;

        public static void SetGenericData(string type, object data) => s_GenericData[type] = data;
    }

    public class ProjectWindowUtil
    {
        /// <summary>The folder new assets go to: the selected folder, the selected asset's folder, or Assets.</summary>
        internal static string ActiveFolder
        {
            get
            {
                var path = AssetDatabase.GetAssetPath(Selection.activeObject);
                if (string.IsNullOrEmpty(path)) return "Assets";
                return AssetDatabase.IsValidFolder(path) ? path : Path.GetDirectoryName(path)?.Replace('\\', '/') ?? "Assets";
            }
        }

        /// <summary>Writes a new script from the template into the active folder (#SCRIPTNAME# and #NOTRIM# handled as Unity does) and selects it.</summary>
        public static void CreateScriptAssetFromTemplateFile(string pathName, string defaultNewFileName)
        {
            if (!File.Exists(pathName))
            {
                Debug.LogError("The template file \"" + pathName + "\" could not be found.");
                return;
            }
            // The file is written at once under the default name. Unity first lets the user edit
            // the name in the Project window and only writes the script once the name is
            // confirmed.
            var path = AssetDatabase.GenerateUniqueAssetPath(ActiveFolder + "/" + defaultNewFileName);
            var className = Path.GetFileNameWithoutExtension(path).Replace(" ", string.Empty).Replace("-", "_");
            var text = File.ReadAllText(pathName)
                .Replace("#SCRIPTNAME#", className)
                .Replace("#SCRIPTNAME_LOWER#", className.Length > 0 ? char.ToLowerInvariant(className[0]) + className.Substring(1) : className)
                .Replace("#NOTRIM#", string.Empty);
            File.WriteAllText(AssetDatabase.FullPath(path), text);
            AssetDatabase.ImportAsset(path);
            lastCreatedAssetPath = path;
            ShowCreatedAsset(AssetDatabase.LoadMainAssetAtPath(path));
        }

        /// <summary>The path of the asset the last Create… call wrote.</summary>
        public static string lastCreatedAssetPath { get; private set; }

        public static void CreateAsset(Object asset, string pathName)
        {
            var path = pathName.Contains("/") ? pathName : ActiveFolder + "/" + pathName;
            path = AssetDatabase.GenerateUniqueAssetPath(path);
            AssetDatabase.CreateAsset(asset, path);
            lastCreatedAssetPath = path;
            ShowCreatedAsset(asset);
        }

        public static void ShowCreatedAsset(Object o)
        {
            if (o != null) Selection.activeObject = o;
        }
    }

    public class Help
    {
        internal static readonly List<string> s_Opened = new List<string>();

        internal static void Record(string url) => s_Opened.Add(url ?? string.Empty);

        /// <summary>Records the URL (nothing is opened; EditorHost.OpenedUrls lists them).</summary>
        public static void BrowseURL(string url) => Record(url);

        public static bool HasHelpForObject(Object obj) => obj != null && obj.GetType().IsDefined(typeof(HelpURLAttribute), true);

        public static void ShowHelpForObject(Object obj)
        {
            var attribute = obj?.GetType().GetCustomAttributes(typeof(HelpURLAttribute), true).FirstOrDefault() as HelpURLAttribute;
            if (attribute != null) Record(attribute.URL);
        }
    }

    /// <summary>Editor localization: with no localized tables here, a text is its own translation.</summary>
    /// <summary>Names the localization group of an assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class LocalizationAttribute : Attribute
    {
        public string locGroupName { get; }

        public LocalizationAttribute(string locGroupName = null) => this.locGroupName = locGroupName;
    }

    public static class L10n
    {
        public static string Tr(string str) => str;

        public static string Tr(string str, string groupName) => str;

        public static string[] Tr(string[] str_list) => str_list;

        public static string[] Tr(string[] str_list, string groupName) => str_list;

        public static string TrPath(string path) => path;

        public static GUIContent TextContent(string text, string tooltip = null, Texture icon = null) => new GUIContent(text, icon, tooltip);
    }

    public static class Unsupported
    {
        /// <summary>The menu paths declared under the given menu ("CONTEXT/Object" …).</summary>
        public static string[] GetSubmenus(string menuPath) => Menus.Submenus(menuPath);

        /// <summary>The command of each path GetSubmenus returns (here: the path itself).</summary>
        public static string[] GetSubmenusCommands(string menuPath) => Menus.Submenus(menuPath);

        /// <summary>Puts the serialized fields back to the values a new instance of the class has.</summary>
        public static void SmartReset(Object obj)
        {
            // Anything but a ScriptableObject is left unchanged in this stub. Unity's SmartReset
            // also resets components.
            if (!(obj is ScriptableObject)) return;
            var fresh = ScriptableObject.CreateInstance(obj.GetType());
            var name = obj.name;
            EngineBridge.RestoreSnapshot(obj, EngineBridge.TakeSnapshot(fresh));
            obj.name = name;
            Object.DestroyImmediate(fresh);
            Messages.Send(obj, "Reset");
            EditorUtility.SetDirty(obj);
        }

        /// <summary>
        /// Always false in this stub, whatever the editor state. Unity returns true when the editor
        /// runs in its internal developer mode.
        /// </summary>
        public static bool IsDeveloperMode() => false;
    }

    public sealed class PrefabUtility
    {
        /// <summary>Prefab assets are GameObjects saved as assets (here: GameObjects held by an asset file).</summary>
        public static bool IsPartOfPrefabAsset(Object componentOrGameObject)
        {
            if (componentOrGameObject == null) return false;
            var gameObject = componentOrGameObject as GameObject ?? (componentOrGameObject as Component)?.gameObject;
            return gameObject != null && AssetDatabase.Contains(gameObject);
        }

        /// <summary>
        /// Only prefab assets count here, because instances are never detected. Unity's
        /// IsPartOfAnyPrefab is also true for objects that are part of a prefab instance in a
        /// scene.
        /// </summary>
        public static bool IsPartOfAnyPrefab(Object componentOrGameObject) => IsPartOfPrefabAsset(componentOrGameObject);

        /// <summary>
        /// The argument is ignored and the result is always false. Unity returns true for a
        /// GameObject or component that is part of a prefab instance.
        /// </summary>
        public static bool IsPartOfPrefabInstance(Object componentOrGameObject) => false;
    }

    public static class ObjectFactory
    {
        public static event Action<Object> componentWasAdded;

        public static Object CreateInstance(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            Object obj;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) obj = ScriptableObject.CreateInstance(type);
            else if (type == typeof(GameObject)) obj = new GameObject();
            else throw new ArgumentException("ObjectFactory.CreateInstance cannot create a " + type);
            Undo.RegisterCreatedObjectUndo(obj, "Create " + type.Name);
            return obj;
        }

        public static T CreateInstance<T>() where T : Object => (T)CreateInstance(typeof(T));

        public static GameObject CreateGameObject(string name, params Type[] types)
        {
            var gameObject = new GameObject(name);
            foreach (var type in types ?? Array.Empty<Type>())
            {
                var component = gameObject.AddComponent(type);
                componentWasAdded?.Invoke(component);
            }
            Undo.RegisterCreatedObjectUndo(gameObject, "Create " + name);
            EditorApplication.RaiseHierarchyChanged();
            EditorWindow.SendToAll("OnHierarchyChange");
            return gameObject;
        }

        /// <summary>Puts the new object under the parent (when given) and selects it.</summary>
        public static void PlaceGameObject(GameObject go, GameObject parent = null)
        {
            if (go == null) return;
            if (parent != null) go.transform.SetParent(parent.transform);
            Selection.activeObject = go;
        }
    }

    public enum HierarchyType
    {
        Assets = 1,
        GameObjects = 2,
    }

    /// <summary>A cursor over the project's assets (under a root folder) or the scene's GameObjects.</summary>
    public sealed class HierarchyProperty
    {
        sealed class Entry
        {
            public string Name;
            public int Depth;
            public Object Object;
            public string Path;
            public bool IsFolder;
            public bool IsMain = true;
            public bool HasChildren;
        }

        readonly List<Entry> m_Entries = new List<Entry>();
        int m_Index = -1;
        readonly Entry m_Root;

        public HierarchyProperty(HierarchyType hierarchyType) : this(hierarchyType, false) { }

        public HierarchyProperty(HierarchyType hierarchyType, bool forceImport)
        {
            if (hierarchyType == HierarchyType.Assets)
            {
                m_Root = new Entry { Name = "Assets", Depth = -1, Path = "Assets", IsFolder = true };
                AddFolder("Assets", 0);
            }
            else
            {
                m_Root = new Entry { Name = string.Empty, Depth = -1 };
                foreach (var gameObject in Resources.FindObjectsOfTypeAll<GameObject>())
                {
                    if (gameObject == null || AssetDatabase.Contains(gameObject) || (gameObject.hideFlags & HideFlags.HideInHierarchy) != 0) continue;
                    if (gameObject.transform != null && gameObject.transform.parent != null) continue;
                    AddGameObject(gameObject, 0);
                }
            }
            m_Root.HasChildren = m_Entries.Count > 0;
        }

        public HierarchyProperty(string rootPath) : this(rootPath, false) { }

        public HierarchyProperty(string rootPath, bool forceImport)
        {
            rootPath = AssetDatabase.Normalize(rootPath);
            m_Root = new Entry { Name = System.IO.Path.GetFileName(rootPath), Depth = 0, Path = rootPath, IsFolder = true };
            if (AssetDatabase.IsValidFolder(rootPath)) AddFolder(rootPath, 1);
            m_Root.HasChildren = m_Entries.Count > 0;
        }

        void AddGameObject(GameObject gameObject, int depth)
        {
            var entry = new Entry { Name = gameObject.name, Depth = depth, Object = gameObject };
            m_Entries.Add(entry);
            var transform = gameObject.transform;
            if (transform == null) return;
            for (int i = 0; i < transform.childCount; i++)
            {
                entry.HasChildren = true;
                AddGameObject(transform.GetChild(i).gameObject, depth + 1);
            }
        }

        void AddFolder(string folder, int depth)
        {
            var full = AssetDatabase.FullPath(folder);
            foreach (var directory in Directory.GetDirectories(full).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                var path = AssetDatabase.Normalize(directory);
                var name = System.IO.Path.GetFileName(path);
                if (name.StartsWith(".", StringComparison.Ordinal) || name.EndsWith("~", StringComparison.Ordinal)) continue;
                var entry = new Entry { Name = name, Depth = depth, Path = path, IsFolder = true, Object = FolderObject(path) };
                m_Entries.Add(entry);
                var before = m_Entries.Count;
                AddFolder(path, depth + 1);
                entry.HasChildren = m_Entries.Count > before;
            }
            foreach (var file in Directory.GetFiles(full).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                var path = AssetDatabase.Normalize(file);
                var name = System.IO.Path.GetFileName(path);
                if (name.StartsWith(".", StringComparison.Ordinal)) continue;
                var objects = AssetDatabase.LoadAllAssetsAtPath(path);
                var main = objects.FirstOrDefault();
                var entry = new Entry { Name = main != null ? main.name : System.IO.Path.GetFileNameWithoutExtension(path), Depth = depth, Path = path, Object = main };
                m_Entries.Add(entry);
                foreach (var sub in objects.Skip(1))
                {
                    if (sub == null || (sub.hideFlags & HideFlags.HideInHierarchy) != 0) continue;
                    entry.HasChildren = true;
                    m_Entries.Add(new Entry { Name = sub.name, Depth = depth + 1, Path = path, Object = sub, IsMain = false });
                }
            }
        }

        static readonly Dictionary<string, DefaultAsset> s_Folders = new Dictionary<string, DefaultAsset>(StringComparer.Ordinal);

        static DefaultAsset FolderObject(string path)
        {
            if (!s_Folders.TryGetValue(path, out var folder) || folder == null)
            {
                folder = new DefaultAsset { name = System.IO.Path.GetFileName(path), hideFlags = HideFlags.DontSave };
                EngineBridge.Remember(folder);
                s_Folders[path] = folder;
            }
            return folder;
        }

        Entry Current => m_Index >= 0 && m_Index < m_Entries.Count ? m_Entries[m_Index] : m_Root;

        /// <summary>
        /// The expanded argument is ignored, so every entry is visited in order, including the
        /// children of collapsed entries. Unity's Next skips the children of any entry whose
        /// instance ID is not in expanded.
        /// </summary>
        public bool Next(int[] expanded)
        {
            if (m_Index + 1 >= m_Entries.Count) return false;
            m_Index++;
            return true;
        }

        /// <summary>
        /// The expanded argument is ignored here too, so only the depth limit ends the walk. Unity
        /// also skips the children of entries that are not expanded.
        /// </summary>
        public bool NextWithDepthCheck(int[] expanded, int minDepth)
        {
            if (m_Index + 1 >= m_Entries.Count) return false;
            if (m_Entries[m_Index + 1].Depth <= minDepth) return false;
            m_Index++;
            return true;
        }

        public void Reset() => m_Index = -1;

        public int depth => Current.Depth;

        public string name => Current.Name;

        public Object pptrValue => Current.Object;

        public int instanceID => Current.Object != null ? Current.Object.GetInstanceID() : 0;

        public string guid => Current.Path != null ? AssetDatabase.AssetPathToGUID(Current.Path) : string.Empty;

        public bool hasChildren => Current.HasChildren;

        public bool isFolder => Current.IsFolder;

        public bool isMainRepresentation => Current.IsMain;

        public Texture2D icon => Current.Object != null ? Icons.Placeholder("icon:" + Current.Object.GetType().Name) : Icons.Placeholder(Current.IsFolder ? "icon:Folder" : "icon:DefaultAsset");
    }
}
