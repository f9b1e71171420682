// Stand-in for Unity (the stand-in's own machinery, no Unity counterpart): asset files, one JSON text per asset under the project folder's Assets/
// (e.g. Assets/Graphs/Hello.asset). The player loads assets through it; the editor stand-in's
// AssetDatabase reads and writes through it.
//
// File format:
//   {
//     "guid": "0f8c...",                       // 32 hex digits, made when the file is first saved
//     "objects": [                             // the main object first (fileID 1), then sub-objects
//       { "fileID": 1, "type": "Namespace.Type, Assembly", "name": "Hello", "hideFlags": 0,
//         "data": { ...serialized fields..., "references": [ ...managed references... ] } },
//       { "fileID": 2, ... }
//     ]
//   }
// "data" is the serializer's data of the object (see Serializer.cs). References to Unity objects in it
// are { "fileID": 2 } for an object of the same file, { "asset": "Assets/Other.asset", "fileID": 1 }
// for an object of another asset file, and { "fileID": 0 } for null (or an object that is not an asset).
//
// A GameObject asset (a prefab) is the GameObject as main object, with "active": true|false, and its
// components (Transform aside) as the next objects, each with "gameObject": <fileID of its GameObject>
// and, for a Behaviour, "enabled". A loaded prefab is a template: it stays inactive and its components
// get no messages; Object.Instantiate makes the live copy with the stored active state.
//
// Loading is cached: a path gives the same objects until they are destroyed or the file is unloaded.
// Loaded ScriptableObjects get Awake and OnEnable once all objects of the file are read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine.StandIn
{
    public static class AssetFiles
    {
        private sealed class AssetEntry
        {
            public string path;
            public string guid;
            public readonly SortedDictionary<long, Object> objects = new();
        }

        private readonly struct Location
        {
            public Location(AssetEntry entry, long fileId)
            {
                Entry = entry;
                FileId = fileId;
            }

            public AssetEntry Entry { get; }
            public long FileId { get; }
        }

        /// <summary>References written as fileIDs within the file and asset paths across files.</summary>
        private sealed class AssetReferences : Serializer.IObjectReferences
        {
            private readonly AssetEntry m_Entry;

            public AssetReferences(AssetEntry entry)
            {
                m_Entry = entry;
            }

            public JsonNode Write(Object target)
            {
                if (target == null || !s_Locations.TryGetValue(target, out var location)) return new JsonObject { ["fileID"] = 0 };
                var node = new JsonObject();
                if (location.Entry != m_Entry) node["asset"] = location.Entry.path;
                node["fileID"] = location.FileId;
                return node;
            }

            public Object Read(JsonNode node, Type expectedType)
            {
                if (node is not JsonObject json) return null;
                long fileId = json["fileID"] is JsonValue idValue ? idValue.GetValue<long>() : 0;
                if (fileId == 0) return null;
                var entry = m_Entry;
                if (json["asset"] is JsonValue assetValue)
                {
                    var path = assetValue.GetValue<string>();
                    entry = LoadEntry(path);
                    if (entry == null)
                    {
                        Debug.LogWarning($"The asset '{path}' referenced from '{m_Entry.path}' is missing.");
                        return null;
                    }
                }
                return entry.objects.TryGetValue(fileId, out var obj) && obj != null && expectedType.IsInstanceOfType(obj) ? obj : null;
            }
        }

        private static readonly Dictionary<string, AssetEntry> s_Entries = new(StringComparer.Ordinal);
        private static readonly Dictionary<Object, Location> s_Locations = new(ReferenceEqualityComparer.Instance);
        /// <summary>The active state stored for each loaded prefab's GameObject (the template itself stays inactive).</summary>
        private static readonly Dictionary<GameObject, bool> s_PrefabActive = new(ReferenceEqualityComparer.Instance);
        private static readonly JsonSerializerOptions s_WriteOptions = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static string s_ProjectFolder = Directory.GetCurrentDirectory();

        /// <summary>The folder that holds Assets/ (the current directory unless set). Setting it clears the cache.</summary>
        public static string ProjectFolder
        {
            get => s_ProjectFolder;
            set
            {
                s_ProjectFolder = Path.GetFullPath(value);
                s_Entries.Clear();
                s_Locations.Clear();
                s_PrefabActive.Clear();
            }
        }

        /// <summary>The active state a loaded prefab's GameObject was saved with, or null if it is not one.</summary>
        public static bool? GetPrefabActive(GameObject gameObject) =>
            (object)gameObject != null && s_PrefabActive.TryGetValue(gameObject, out var active) ? active : null;

        /// <summary>"Assets/..." with forward slashes, from a project-relative or absolute path.</summary>
        public static string NormalizePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            var fullProject = Path.GetFullPath(s_ProjectFolder);
            if (Path.IsPathRooted(path))
            {
                var full = Path.GetFullPath(path);
                if (full.StartsWith(fullProject, StringComparison.Ordinal)) path = full.Substring(fullProject.Length).TrimStart(Path.DirectorySeparatorChar, '/');
            }
            return path.Replace('\\', '/');
        }

        /// <summary>The file system path of an "Assets/..." path.</summary>
        public static string GetFullPath(string path) => Path.GetFullPath(Path.Combine(s_ProjectFolder, NormalizePath(path)));

        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(GetFullPath(path));

        /// <summary>The main object of the asset file (loaded once, then cached), or null if there is no such file.</summary>
        public static Object Load(string path) => LoadAll(path).FirstOrDefault();

        public static T Load<T>(string path) where T : Object => LoadAll(path).OfType<T>().FirstOrDefault();

        /// <summary>The objects of the asset file: the main object first, then its sub-objects.</summary>
        public static Object[] LoadAll(string path)
        {
            var entry = LoadEntry(path);
            return entry == null ? Array.Empty<Object>() : entry.objects.Values.Where(o => o != null).ToArray();
        }

        /// <summary>The "Assets/..." path of an asset's object (main or sub-object), or null if it is not an asset.</summary>
        public static string GetPath(Object obj)
        {
            if (obj == null || !s_Locations.TryGetValue(obj, out var location)) return null;
            return location.Entry.path;
        }

        public static bool IsMainAsset(Object obj) => obj != null && s_Locations.TryGetValue(obj, out var location) && location.FileId == 1;

        public static long GetFileId(Object obj) => obj != null && s_Locations.TryGetValue(obj, out var location) ? location.FileId : 0;

        /// <summary>The asset's guid (kept in its file; made when it is first saved), or null.</summary>
        public static string GetGuid(string path) => LoadEntry(path)?.guid;

        /// <summary>The path of the asset file with this guid (looked for in every file under Assets/), or null.</summary>
        public static string FindPathByGuid(string guid)
        {
            foreach (var entry in s_Entries.Values)
            {
                if (entry.guid == guid) return entry.path;
            }
            foreach (var path in FindAll())
            {
                if (ReadGuid(path) == guid) return path;
            }
            return null;
        }

        /// <summary>The "Assets/..." paths of every asset file (*.asset) under Assets/.</summary>
        public static string[] FindAll(string extension = ".asset")
        {
            var root = Path.Combine(s_ProjectFolder, "Assets");
            if (!Directory.Exists(root)) return Array.Empty<string>();
            return Directory.EnumerateFiles(root, "*" + extension, SearchOption.AllDirectories)
                .Select(NormalizePath).OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Writes the object as the main object of the asset at path (with the sub-objects already
        /// added to that asset) and caches it. An object that was another asset's moves here.
        /// </summary>
        public static void Save(Object obj, string path)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            path = NormalizePath(path);
            if (s_Locations.TryGetValue(obj, out var previous) && previous.Entry.path != path) Forget(previous.Entry, obj);

            if (!s_Entries.TryGetValue(path, out var entry))
            {
                entry = Exists(path) ? LoadEntry(path) ?? NewEntry(path) : NewEntry(path);
            }
            if (entry.objects.TryGetValue(1, out var main) && !ReferenceEquals(main, obj)) Forget(main);
            entry.objects[1] = obj;
            s_Locations[obj] = new Location(entry, 1);
            if (obj is GameObject gameObject)
            {
                // A prefab: its components are saved with it, in place of those of a GameObject saved there before.
                foreach (var pair in entry.objects.Where(p => p.Value is Component c && !ReferenceEquals(c.gameObject, gameObject)).ToArray())
                {
                    entry.objects.Remove(pair.Key);
                    Forget(pair.Value);
                }
                foreach (var component in gameObject.m_Components)
                {
                    if (component is Transform || component.m_Destroyed || s_Locations.ContainsKey(component)) continue;
                    long fileId = entry.objects.Keys.Max() + 1;
                    entry.objects[fileId] = component;
                    s_Locations[component] = new Location(entry, fileId);
                }
            }
            WriteEntry(entry);
        }

        /// <summary>Adds an object to the asset at path as a sub-object and rewrites the file.</summary>
        public static void AddObject(Object obj, string path)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var entry = LoadEntry(path) ?? throw new ArgumentException($"There is no asset at '{path}'.", nameof(path));
            if (s_Locations.TryGetValue(obj, out var previous))
            {
                if (previous.Entry == entry) return;
                Forget(previous.Entry, obj);
            }
            long fileId = entry.objects.Count == 0 ? 1 : entry.objects.Keys.Max() + 1;
            entry.objects[fileId] = obj;
            s_Locations[obj] = new Location(entry, fileId);
            WriteEntry(entry);
        }

        /// <summary>Removes a sub-object from its asset and rewrites the file.</summary>
        public static void RemoveObject(Object obj)
        {
            if (obj == null || !s_Locations.TryGetValue(obj, out var location)) return;
            Forget(location.Entry, obj);
            WriteEntry(location.Entry);
        }

        /// <summary>Rewrites the asset file of this object (all objects of the file) from their current data.</summary>
        public static void Save(Object obj)
        {
            if (obj != null && s_Locations.TryGetValue(obj, out var location)) WriteEntry(location.Entry);
        }

        /// <summary>Rewrites the asset file at path from its cached objects.</summary>
        public static void SaveAsset(string path)
        {
            if (s_Entries.TryGetValue(NormalizePath(path), out var entry)) WriteEntry(entry);
        }

        /// <summary>Drops the cached objects of the file (they stay alive, but are no longer assets).</summary>
        public static void Unload(string path)
        {
            path = NormalizePath(path);
            if (!s_Entries.TryGetValue(path, out var entry)) return;
            foreach (var obj in entry.objects.Values) Forget(obj);
            s_Entries.Remove(path);
        }

        public static bool Delete(string path)
        {
            Unload(path);
            var full = GetFullPath(path);
            if (!File.Exists(full)) return false;
            File.Delete(full);
            return true;
        }

        public static bool Move(string oldPath, string newPath)
        {
            oldPath = NormalizePath(oldPath);
            newPath = NormalizePath(newPath);
            var oldFull = GetFullPath(oldPath);
            var newFull = GetFullPath(newPath);
            if (!File.Exists(oldFull) || File.Exists(newFull)) return false;
            Directory.CreateDirectory(Path.GetDirectoryName(newFull));
            File.Move(oldFull, newFull);
            if (s_Entries.Remove(oldPath, out var entry))
            {
                entry.path = newPath;
                s_Entries[newPath] = entry;
                WriteEntry(entry);
                // Files that refer to the asset by its old path are rewritten.
                foreach (var other in s_Entries.Values.ToArray())
                {
                    if (other != entry) WriteEntry(other);
                }
            }
            return true;
        }

        private static AssetEntry NewEntry(string path)
        {
            var entry = new AssetEntry { path = path, guid = Guid.NewGuid().ToString("N") };
            s_Entries[path] = entry;
            return entry;
        }

        private static void Forget(AssetEntry entry, Object obj)
        {
            foreach (var pair in entry.objects.Where(p => ReferenceEquals(p.Value, obj)).ToArray()) entry.objects.Remove(pair.Key);
            Forget(obj);
        }

        private static void Forget(Object obj)
        {
            s_Locations.Remove(obj);
            if (obj is GameObject gameObject) s_PrefabActive.Remove(gameObject);
        }

        private static string ReadGuid(string path)
        {
            try
            {
                return (JsonNode.Parse(File.ReadAllText(GetFullPath(path))) as JsonObject)?["guid"]?.GetValue<string>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static AssetEntry LoadEntry(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = NormalizePath(path);
            if (s_Entries.TryGetValue(path, out var cached))
            {
                if (!cached.objects.TryGetValue(1, out var main) || main != null) return cached;
                // The main object was destroyed: the file is read again.
                foreach (var obj in cached.objects.Values) Forget(obj);
                s_Entries.Remove(path);
            }

            var full = GetFullPath(path);
            if (!File.Exists(full)) return null;
            var root = JsonNode.Parse(File.ReadAllText(full)) as JsonObject
                       ?? throw new FormatException($"The asset file '{path}' is not a JSON object.");

            var entry = new AssetEntry { path = path, guid = root["guid"]?.GetValue<string>() ?? Guid.NewGuid().ToString("N") };
            s_Entries[path] = entry;

            // Every object of the file is made first, so references between them (and back from other
            // files loaded meanwhile) find their targets.
            var items = new List<(Object, JsonObject)>();
            if (root["objects"] is JsonArray objects)
            {
                foreach (var node in objects)
                {
                    if (node is not JsonObject item) continue;
                    long fileId = item["fileID"]?.GetValue<long>() ?? 0;
                    var typeName = item["type"]?.GetValue<string>();
                    var type = Serializer.ResolveType(typeName);
                    bool isComponent = type != null && typeof(Component).IsAssignableFrom(type) && type != typeof(Transform);
                    long gameObjectId = item["gameObject"]?.GetValue<long>() ?? 0;
                    if (type == null || !typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform)
                        || (isComponent && !(entry.objects.TryGetValue(gameObjectId, out var owner) && owner is GameObject)))
                    {
                        Debug.LogError($"The object {fileId} of '{path}' has a type that cannot be loaded: {typeName}.");
                        continue;
                    }
                    Object obj;
                    if (type == typeof(GameObject))
                    {
                        // The template of a prefab: inactive, so nothing of it runs.
                        var gameObject = new GameObject(item["name"]?.GetValue<string>() ?? "", false);
                        s_PrefabActive[gameObject] = item["active"]?.GetValue<bool>() ?? true;
                        obj = gameObject;
                    }
                    else if (isComponent)
                    {
                        var component = ((GameObject)entry.objects[gameObjectId]).AddComponentWithoutMessages(type);
                        if ((object)component == null) continue;
                        if (component is Behaviour behaviour) behaviour.m_Enabled = item["enabled"]?.GetValue<bool>() ?? true;
                        obj = component;
                    }
                    else
                    {
                        obj = typeof(ScriptableObject).IsAssignableFrom(type)
                            ? ScriptableObject.CreateInstanceWithoutMessages(type)
                            : (Object)Activator.CreateInstance(type, true);
                    }
                    if (obj == null) continue;
                    obj.name = item["name"]?.GetValue<string>() ?? Path.GetFileNameWithoutExtension(path);
                    obj.hideFlags = (HideFlags)(item["hideFlags"]?.GetValue<int>() ?? 0);
                    entry.objects[fileId] = obj;
                    s_Locations[obj] = new Location(entry, fileId);
                    items.Add((obj, item["data"] as JsonObject));
                }
            }

            var references = new AssetReferences(entry);
            foreach (var (obj, data) in items)
            {
                if (data != null) Serializer.Read(data, obj, references);
            }
            foreach (var (obj, _) in items)
            {
                if (obj is ScriptableObject scriptableObject) scriptableObject.AwakeAndEnable();
            }
            return entry;
        }

        private static void WriteEntry(AssetEntry entry)
        {
            var references = new AssetReferences(entry);
            var objects = new JsonArray();
            foreach (var pair in entry.objects)
            {
                var obj = pair.Value;
                if (obj == null) continue;
                var item = new JsonObject
                {
                    ["fileID"] = pair.Key,
                    ["type"] = Serializer.GetTypeName(obj.GetType()),
                    ["name"] = obj.name,
                    ["hideFlags"] = (int)obj.hideFlags
                };
                if (obj is GameObject gameObject) item["active"] = GetPrefabActive(gameObject) ?? gameObject.activeSelf;
                if (obj is Component component)
                {
                    item["gameObject"] = s_Locations.TryGetValue(component.gameObject, out var owner) && owner.Entry == entry ? owner.FileId : 0;
                    if (obj is Behaviour behaviour) item["enabled"] = behaviour.m_Enabled;
                }
                item["data"] = Serializer.Write(obj, references);
                objects.Add(item);
            }
            var root = new JsonObject { ["guid"] = entry.guid, ["objects"] = objects };
            var full = GetFullPath(entry.path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, root.ToJsonString(s_WriteOptions) + "\n");
        }
    }
}
