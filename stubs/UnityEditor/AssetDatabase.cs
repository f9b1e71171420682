// Stand-in for Unity's UnityEditor.AssetDatabase: the project's assets are the files under the
// project folder's Assets/. Asset files are read and written through the engine stand-in's asset
// files (one object per path, sub-assets with it); each asset has a GUID kept in a "<file>.meta"
// text file next to it (made from the path when missing). Assets made dirty are written by SaveAssets.
// The textures and style sheets of a package the host declared are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEditor.StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [Flags]
    public enum ForceReserializeAssetsOptions
    {
        ReserializeAssets = 1,
        ReserializeMetadata = 2,
        ReserializeAssetsAndMetadata = ReserializeAssets | ReserializeMetadata,
    }

    public sealed class AssetDatabase
    {
        // Plain files (scripts, text, images …): path ("Assets/…") → the objects made for them.
        // Asset files (JSON objects) are kept by the engine stand-in's AssetFiles.
        static readonly Dictionary<string, List<Object>> s_Loaded = new Dictionary<string, List<Object>>(StringComparer.Ordinal);
        static readonly Dictionary<Object, string> s_PathOf = new Dictionary<Object, string>();
        static readonly Dictionary<string, string> s_GuidToPath = new Dictionary<string, string>(StringComparer.Ordinal);
        static readonly Dictionary<string, string> s_PathToGuid = new Dictionary<string, string>(StringComparer.Ordinal);
        static readonly HashSet<Object> s_Dirty = new HashSet<Object>();

        static string ProjectFolder => EditorHost.ProjectFolder ?? Directory.GetCurrentDirectory();

        internal static string FullPath(string assetPath) =>
            Path.GetFullPath(Path.Combine(ProjectFolder, Normalize(assetPath).Replace('/', Path.DirectorySeparatorChar)));

        internal static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            path = path.Replace('\\', '/');
            if (Path.IsPathRooted(path))
            {
                var root = ProjectFolder.Replace('\\', '/').TrimEnd('/') + "/";
                if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase)) path = path.Substring(root.Length);
            }
            while (path.StartsWith("./", StringComparison.Ordinal)) path = path.Substring(2);
            return path.TrimEnd('/');
        }

        static bool IsAssetPath(string path) => path == "Assets" || path.StartsWith("Assets/", StringComparison.Ordinal)
                                                  || path == "Packages" || path.StartsWith("Packages/", StringComparison.Ordinal);

        /// <summary>Reads the GUIDs of the files already in the project (the host's start calls it).</summary>
        internal static void ScanProject()
        {
            var assets = FullPath("Assets");
            if (!Directory.Exists(assets)) return;
            foreach (var path in GetAllAssetPaths())
                AssetPathToGUID(path);
        }

        // ---- GUIDs --------------------------------------------------------------------------

        public static string AssetPathToGUID(string path)
        {
            path = Normalize(path);
            if (!IsAssetPath(path)) return string.Empty;
            if (s_PathToGuid.TryGetValue(path, out var guid)) return guid;
            var full = FullPath(path);
            if (!File.Exists(full) && !Directory.Exists(full)) return string.Empty;
            guid = File.Exists(full) && EngineBridge.IsAssetFile(path) ? UnityEngine.StandIn.AssetFiles.GetGuid(path) : ReadMetaGuid(full);
            if (guid == null)
            {
                guid = GuidFromPath(path);
                WriteMeta(full, guid);
            }
            Register(path, guid);
            return guid;
        }

        /// <summary>
        /// The option is ignored in this stub, so IncludeRecentlyDeletedAssets gives an empty
        /// string for a deleted path just as OnlyExistingAssets does; in Unity it can still return
        /// the GUID of a recently deleted asset.
        /// </summary>
        public static string AssetPathToGUID(string path, AssetPathToGUIDOptions options) => AssetPathToGUID(path);

        public static string GUIDToAssetPath(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return string.Empty;
            if (s_GuidToPath.TryGetValue(guid, out var path) && (File.Exists(FullPath(path)) || Directory.Exists(FullPath(path)))) return path;
            foreach (var p in GetAllAssetPaths())
                if (AssetPathToGUID(p) == guid) return p;
            return string.Empty;
        }

        public static string GUIDToAssetPath(GUID guid) => GUIDToAssetPath(guid.ToString());

        public static GUID GUIDFromAssetPath(string path) => new GUID(AssetPathToGUID(path));

        static void Register(string path, string guid)
        {
            if (s_PathToGuid.TryGetValue(path, out var old)) s_GuidToPath.Remove(old);
            s_PathToGuid[path] = guid;
            s_GuidToPath[guid] = path;
        }

        /// <summary>
        /// In this stub a path with no .meta gets the MD5 of the path as its GUID, so a given path
        /// always gets the same GUID, for example after its asset is deleted and made again; Unity
        /// makes a new GUID unrelated to the path.
        /// </summary>
        static string GuidFromPath(string path)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(path));
                var builder = new StringBuilder(32);
                foreach (var b in hash) builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }

        static string ReadMetaGuid(string fullPath)
        {
            var meta = fullPath + ".meta";
            if (!File.Exists(meta)) return null;
            foreach (var line in File.ReadAllLines(meta))
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("guid:", StringComparison.Ordinal))
                    return trimmed.Substring(5).Trim();
            }
            return null;
        }

        static void WriteMeta(string fullPath, string guid)
        {
            // The .meta written here holds only the format version and the GUID; Unity's also
            // carries the importer's settings.
            try { File.WriteAllText(fullPath + ".meta", "fileFormatVersion: 2\nguid: " + guid + "\n"); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        // ---- loading ------------------------------------------------------------------------

        static List<Object> LoadFile(string path)
        {
            path = Normalize(path);
            var full = FullPath(path);
            if (!File.Exists(full))
            {
                if (!IsValidFolder(path)) return null;
                if (!s_Loaded.TryGetValue(path, out var folder) || folder.Count == 0 || folder[0] == null)
                {
                    var folderAsset = new DefaultAsset { name = Path.GetFileName(path) };
                    s_Loaded[path] = folder = new List<Object> { folderAsset };
                    s_PathOf[folderAsset] = path;
                    EngineBridge.Remember(folderAsset);
                }
                return folder;
            }
            if (EngineBridge.IsAssetFile(path))
            {
                var all = UnityEngine.StandIn.AssetFiles.LoadAll(path);
                if (all.Length == 0) return null;
                foreach (var obj in all) EngineBridge.Remember(obj);
                return all.ToList();
            }
            if (s_Loaded.TryGetValue(path, out var objects))
            {
                objects.RemoveAll(o => o == null);
                if (objects.Count > 0) return objects;
                s_Loaded.Remove(path);
            }
            var made = PlainFiles.Make(path, full);
            if (made == null) return null;
            objects = new List<Object> { made };
            s_Loaded[path] = objects;
            s_PathOf[made] = path;
            EngineBridge.Remember(made);
            return objects;
        }

        public static Object LoadMainAssetAtPath(string assetPath) => LoadFile(assetPath)?.FirstOrDefault();

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            var objects = LoadFile(assetPath) ?? PackageArt(Normalize(assetPath), type);
            if (objects == null) return null;
            type = type ?? typeof(Object);
            return objects.FirstOrDefault(type.IsInstanceOfType);
        }

        /// <summary>
        /// The art (textures, style sheets) of a package the host declared: its files are not here, so
        /// each one asked for is a blank placeholder, one per path.
        /// </summary>
        static List<Object> PackageArt(string path, Type type)
        {
            if (type == null || !(typeof(Texture).IsAssignableFrom(type) || typeof(UnityEngine.UIElements.StyleSheet).IsAssignableFrom(type))) return null;
            if (!PackageManager.PackageInfo.IsDeclaredPackagePath(path) || File.Exists(FullPath(path))) return null;
            if (s_Loaded.TryGetValue(path, out var objects) && objects.Count > 0 && objects[0] != null && type.IsInstanceOfType(objects[0])) return objects;
            Object made = typeof(Texture).IsAssignableFrom(type)
                ? new Texture2D(1, 1)
                : (Object)ScriptableObject.CreateInstance(typeof(UnityEngine.UIElements.ThemeStyleSheet).IsAssignableFrom(type) ? typeof(UnityEngine.UIElements.ThemeStyleSheet) : typeof(UnityEngine.UIElements.StyleSheet));
            made.name = Path.GetFileNameWithoutExtension(path);
            objects = new List<Object> { made };
            s_Loaded[path] = objects;
            s_PathOf[made] = path;
            EngineBridge.Remember(made);
            return objects;
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => (T)LoadAssetAtPath(assetPath, typeof(T));

        public static Object[] LoadAllAssetsAtPath(string assetPath) => LoadFile(assetPath)?.ToArray() ?? Array.Empty<Object>();

        public static Object[] LoadAllAssetRepresentationsAtPath(string assetPath) => LoadFile(assetPath)?.Skip(1).ToArray() ?? Array.Empty<Object>();

        public static Type GetMainAssetTypeAtPath(string assetPath) => LoadMainAssetAtPath(assetPath)?.GetType();

        // ---- paths of objects ---------------------------------------------------------------

        public static string GetAssetPath(Object assetObject)
        {
            if (assetObject == null) return string.Empty;
            if (s_PathOf.TryGetValue(assetObject, out var path)) return path;
            var enginePath = UnityEngine.StandIn.AssetFiles.GetPath(assetObject);
            return string.IsNullOrEmpty(enginePath) ? string.Empty : Normalize(enginePath);
        }

        public static string GetAssetPath(int instanceID) => GetAssetPath(EditorUtility.InstanceIDToObject(instanceID));

        public static bool Contains(Object obj) => !string.IsNullOrEmpty(GetAssetPath(obj));

        public static bool Contains(int instanceID) => !string.IsNullOrEmpty(GetAssetPath(instanceID));

        public static bool IsMainAsset(Object obj) =>
            UnityEngine.StandIn.AssetFiles.IsMainAsset(obj) || (obj != null && s_PathOf.ContainsKey(obj));

        public static bool IsSubAsset(Object obj) => Contains(obj) && !IsMainAsset(obj);

        public static bool TryGetGUIDAndLocalFileIdentifier(Object obj, out string guid, out long localId)
        {
            var path = GetAssetPath(obj);
            guid = path.Length > 0 ? AssetPathToGUID(path) : string.Empty;
            localId = path.Length == 0 ? 0 : s_PathOf.ContainsKey(obj) ? 1 : UnityEngine.StandIn.AssetFiles.GetFileId(obj);
            return path.Length > 0;
        }

        /// <summary>
        /// In this stub only Assets and what lies under it are listed; Unity's list also holds the
        /// paths of packages.
        /// </summary>
        public static string[] GetAllAssetPaths()
        {
            var root = FullPath("Assets");
            if (!Directory.Exists(root)) return Array.Empty<string>();
            var result = new List<string> { "Assets" };
            foreach (var entry in Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories))
            {
                if (entry.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                var name = Path.GetFileName(entry);
                if (name.StartsWith(".", StringComparison.Ordinal) || name.EndsWith("~", StringComparison.Ordinal)) continue;
                result.Add(Normalize(entry));
            }
            result.Sort(StringComparer.Ordinal);
            return result.ToArray();
        }

        // ---- finding ------------------------------------------------------------------------

        public static string[] FindAssets(string filter) => FindAssets(filter, null);

        /// <summary>Unity's search filter: "t:Type" (type or base type of an object in the asset), "l:label" (no labels here), plain words in the file name.</summary>
        public static string[] FindAssets(string filter, string[] searchInFolders)
        {
            var types = new List<string>();
            var words = new List<string>();
            // Filters differ from Unity here: any l: term makes the whole search return nothing,
            // since this stub keeps no labels, and other terms with a colon, such as a:, are
            // dropped instead of applied; Unity matches labels and honours those filters.
            foreach (var part in (filter ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part.StartsWith("t:", StringComparison.OrdinalIgnoreCase)) types.Add(part.Substring(2));
                else if (part.StartsWith("l:", StringComparison.OrdinalIgnoreCase)) return Array.Empty<string>();
                else if (!part.Contains(":")) words.Add(part);
            }
            var folders = (searchInFolders == null || searchInFolders.Length == 0 ? new[] { "Assets" } : searchInFolders).Select(Normalize).ToArray();
            var result = new List<string>();
            foreach (var path in GetAllAssetPaths())
            {
                if (path == "Assets") continue;
                if (!folders.Any(f => path.StartsWith(f + "/", StringComparison.Ordinal))) continue;
                var name = Path.GetFileNameWithoutExtension(path);
                if (!words.All(w => name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                if (types.Count > 0 && !types.Any(t => HasType(path, t))) continue;
                result.Add(AssetPathToGUID(path));
            }
            return result.ToArray();
        }

        static bool HasType(string path, string typeName)
        {
            if (IsValidFolder(path)) return typeName.Equals("Folder", StringComparison.OrdinalIgnoreCase) || typeName.Equals("DefaultAsset", StringComparison.OrdinalIgnoreCase);
            var objects = LoadFile(path);
            if (objects == null) return false;
            foreach (var obj in objects)
                for (var t = obj.GetType(); t != null; t = t.BaseType)
                    if (t.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase) || (t.FullName ?? string.Empty).Equals(typeName, StringComparison.OrdinalIgnoreCase))
                        return true;
            return false;
        }

        // ---- creating, saving ---------------------------------------------------------------

        public static void CreateAsset(Object asset, string path)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            path = Normalize(path);
            if (!path.StartsWith("Assets/", StringComparison.Ordinal)) throw new ArgumentException("Asset path must start with Assets/: " + path);
            if (Contains(asset)) throw new InvalidOperationException("Object is already an asset: " + GetAssetPath(asset));
            var full = FullPath(path);
            if (!Directory.Exists(Path.GetDirectoryName(full))) throw new DirectoryNotFoundException("The folder of " + path + " does not exist.");
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileNameWithoutExtension(path);
            EngineBridge.Remember(asset);
            UnityEngine.StandIn.AssetFiles.Save(asset, path);
            s_Dirty.Remove(asset);
            EditorUtility.ClearDirty(asset);
            s_PathToGuid.Remove(path);
            AssetPathToGUID(path);
            Postprocess(new[] { path }, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>());
        }

        static string NewMeta(string full, string path)
        {
            var guid = GuidFromPath(path);
            WriteMeta(full, guid);
            return guid;
        }

        public static void AddObjectToAsset(Object objectToAdd, Object assetObject) => AddObjectToAsset(objectToAdd, GetAssetPath(assetObject));

        public static void AddObjectToAsset(Object objectToAdd, string path)
        {
            path = Normalize(path);
            if (LoadFile(path) == null || !EngineBridge.IsAssetFile(path)) throw new ArgumentException("There is no asset at " + path);
            EngineBridge.Remember(objectToAdd);
            UnityEngine.StandIn.AssetFiles.AddObject(objectToAdd, path);
        }

        public static void RemoveObjectFromAsset(Object objectToRemove)
        {
            if (objectToRemove == null) return;
            UnityEngine.StandIn.AssetFiles.RemoveObject(objectToRemove);
            s_Dirty.Remove(objectToRemove);
        }

        static void WriteFile(string path)
        {
            if (!EngineBridge.IsAssetFile(path)) return;
            UnityEngine.StandIn.AssetFiles.SaveAsset(path);
            foreach (var obj in UnityEngine.StandIn.AssetFiles.LoadAll(path))
            {
                s_Dirty.Remove(obj);
                EditorUtility.ClearDirty(obj);
            }
        }

        internal static void MarkDirty(Object obj)
        {
            if (obj != null && Contains(obj)) s_Dirty.Add(obj);
        }

        public static void SaveAssets()
        {
            var paths = s_Dirty.Where(o => o != null).Select(GetAssetPath).Where(p => p.Length > 0).Distinct().ToList();
            s_Dirty.Clear();
            foreach (var path in paths) WriteFile(path);
        }

        public static void SaveAssetIfDirty(Object obj)
        {
            var path = GetAssetPath(obj);
            if (path.Length == 0) return;
            if (UnityEngine.StandIn.AssetFiles.LoadAll(path).Any(o => s_Dirty.Contains(o) || EditorUtility.IsDirty(o))) WriteFile(path);
        }

        public static void SaveAssetIfDirty(GUID guid) => SaveAssetIfDirty(LoadMainAssetAtPath(GUIDToAssetPath(guid)));

        public static void ForceReserializeAssets() => ForceReserializeAssets(GetAllAssetPaths());

        public static void ForceReserializeAssets(IEnumerable<string> assetPaths, ForceReserializeAssetsOptions options = ForceReserializeAssetsOptions.ReserializeAssetsAndMetadata)
        {
            foreach (var raw in assetPaths ?? Enumerable.Empty<string>())
            {
                var path = Normalize(raw);
                if (IsValidFolder(path) || !File.Exists(FullPath(path))) continue;
                var isAssetFile = EngineBridge.IsAssetFile(path);
                if ((options & ForceReserializeAssetsOptions.ReserializeAssets) != 0 && isAssetFile && LoadFile(path) != null)
                    WriteFile(path);
                if ((options & ForceReserializeAssetsOptions.ReserializeMetadata) != 0 && !isAssetFile)
                    WriteMeta(FullPath(path), AssetPathToGUID(path));
            }
        }

        // ---- import, refresh ----------------------------------------------------------------

        public static void ImportAsset(string path) => ImportAsset(path, ImportAssetOptions.Default);

        /// <summary>
        /// The options are ignored in this stub; ForceUpdate, for instance, does not make an asset
        /// file's objects be read again as a reimport in Unity would.
        /// </summary>
        public static void ImportAsset(string path, ImportAssetOptions options)
        {
            path = Normalize(path);
            if (!File.Exists(FullPath(path)) && !Directory.Exists(FullPath(path))) return;
            // A plain file is read again on its next load; an asset file's objects stay as they are.
            if (s_Loaded.TryGetValue(path, out var objects))
            {
                foreach (var obj in objects) s_PathOf.Remove(obj);
                s_Loaded.Remove(path);
            }
            AssetPathToGUID(path);
            Postprocess(new[] { path }, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>());
        }

        public static void Refresh() => Refresh(ImportAssetOptions.Default);

        /// <summary>
        /// The options are ignored in this stub, and only paths with no GUID recorded yet count as
        /// imported, so a change to a file already known is not noticed; Unity reimports modified
        /// assets on Refresh.
        /// </summary>
        public static void Refresh(ImportAssetOptions options)
        {
            var imported = new List<string>();
            foreach (var path in GetAllAssetPaths())
            {
                if (!s_PathToGuid.ContainsKey(path)) imported.Add(path);
                AssetPathToGUID(path);
            }
            var deleted = s_PathToGuid.Keys.Where(p => !File.Exists(FullPath(p)) && !Directory.Exists(FullPath(p))).ToList();
            foreach (var path in deleted)
            {
                s_GuidToPath.Remove(s_PathToGuid[path]);
                s_PathToGuid.Remove(path);
            }
            if (imported.Count > 0 || deleted.Count > 0)
                Postprocess(imported.ToArray(), deleted.ToArray(), Array.Empty<string>(), Array.Empty<string>());
        }

        /// <summary>
        /// Does nothing in this stub: the imports and notifications of calls made after it run at
        /// once, whereas Unity holds them until StopAssetEditing.
        /// </summary>
        public static void StartAssetEditing() { }

        /// <summary>
        /// Does nothing in this stub, so it neither resumes nor runs any held imports as Unity's
        /// does.
        /// </summary>
        public static void StopAssetEditing() { }

        static void Postprocess(string[] imported, string[] deleted, string[] moved, string[] movedFrom)
        {
            AssetPostprocessor.RunAll(imported, deleted, moved, movedFrom);
            EditorApplication.RaiseProjectChanged();
            EditorWindow.SendToAll("OnProjectChange");
        }

        // ---- files and folders --------------------------------------------------------------

        public static bool IsValidFolder(string path)
        {
            path = Normalize(path);
            return IsAssetPath(path) && Directory.Exists(FullPath(path));
        }

        public static string CreateFolder(string parentFolder, string newFolderName)
        {
            parentFolder = Normalize(parentFolder);
            if (!IsValidFolder(parentFolder)) return string.Empty;
            var path = GenerateUniqueAssetPath(parentFolder + "/" + newFolderName);
            Directory.CreateDirectory(FullPath(path));
            var guid = NewMeta(FullPath(path), path);
            Register(path, guid);
            Postprocess(new[] { path }, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>());
            return guid;
        }

        public static string[] GetSubFolders(string path)
        {
            path = Normalize(path);
            if (!IsValidFolder(path)) return Array.Empty<string>();
            return Directory.GetDirectories(FullPath(path)).Select(Normalize).OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        public static string GenerateUniqueAssetPath(string path)
        {
            path = Normalize(path);
            if (!File.Exists(FullPath(path)) && !Directory.Exists(FullPath(path))) return path;
            var folder = Path.GetDirectoryName(path)?.Replace('\\', '/') ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var number = 1;
            var match = System.Text.RegularExpressions.Regex.Match(name, @"^(.*) (\d+)$");
            if (match.Success)
            {
                name = match.Groups[1].Value;
                number = int.Parse(match.Groups[2].Value) + 1;
            }
            while (true)
            {
                var candidate = (folder.Length > 0 ? folder + "/" : string.Empty) + name + " " + number + extension;
                if (!File.Exists(FullPath(candidate)) && !Directory.Exists(FullPath(candidate))) return candidate;
                number++;
            }
        }

        public static bool DeleteAsset(string path)
        {
            path = Normalize(path);
            var full = FullPath(path);
            if (!IsAssetPath(path) || (!File.Exists(full) && !Directory.Exists(full))) return false;
            var objects = File.Exists(full) ? LoadFile(path) ?? new List<Object>() : new List<Object>();
            s_Loaded.Remove(path);
            if (File.Exists(full) && EngineBridge.IsAssetFile(path)) UnityEngine.StandIn.AssetFiles.Unload(path);
            foreach (var obj in objects)
            {
                s_PathOf.Remove(obj);
                s_Dirty.Remove(obj);
                if (obj != null) Object.DestroyImmediate(obj, true);
            }
            if (Directory.Exists(full)) Directory.Delete(full, true);
            else File.Delete(full);
            if (File.Exists(full + ".meta")) File.Delete(full + ".meta");
            if (s_PathToGuid.TryGetValue(path, out var guid))
            {
                s_PathToGuid.Remove(path);
                s_GuidToPath.Remove(guid);
            }
            Postprocess(Array.Empty<string>(), new[] { path }, Array.Empty<string>(), Array.Empty<string>());
            return true;
        }

        /// <summary>
        /// In this stub the asset and its .meta are deleted for good; Unity moves them to the
        /// operating system's trash.
        /// </summary>
        public static bool MoveAssetToTrash(string path) => DeleteAsset(path);

        public static string ValidateMoveAsset(string oldPath, string newPath)
        {
            oldPath = Normalize(oldPath);
            newPath = Normalize(newPath);
            if (!File.Exists(FullPath(oldPath)) && !Directory.Exists(FullPath(oldPath))) return "Source asset does not exist: " + oldPath;
            if (File.Exists(FullPath(newPath)) || Directory.Exists(FullPath(newPath))) return "Destination path name does already exist: " + newPath;
            if (!Directory.Exists(Path.GetDirectoryName(FullPath(newPath)))) return "Parent directory is not in asset database";
            return string.Empty;
        }

        /// <summary>Moves (or renames) an asset and its .meta, keeping its GUID; returns an error or an empty string.</summary>
        public static string MoveAsset(string oldPath, string newPath)
        {
            var error = ValidateMoveAsset(oldPath, newPath);
            if (error.Length > 0) return error;
            oldPath = Normalize(oldPath);
            newPath = Normalize(newPath);
            var guid = AssetPathToGUID(oldPath);
            var oldFull = FullPath(oldPath);
            var newFull = FullPath(newPath);
            if (Directory.Exists(oldFull))
            {
                Directory.Move(oldFull, newFull);
                // The asset files inside are read again from their new place.
                UnityEngine.StandIn.AssetFiles.ProjectFolder = UnityEngine.StandIn.AssetFiles.ProjectFolder;
            }
            else if (EngineBridge.IsAssetFile(oldPath))
            {
                LoadFile(oldPath);
                UnityEngine.StandIn.AssetFiles.Move(oldPath, newPath);
                var main = UnityEngine.StandIn.AssetFiles.Load(newPath);
                if (main != null && main.name != Path.GetFileNameWithoutExtension(newPath))
                {
                    // The main object is named after its file, as Unity does.
                    main.name = Path.GetFileNameWithoutExtension(newPath);
                    WriteFile(newPath);
                }
            }
            else
            {
                File.Move(oldFull, newFull);
                if (s_Loaded.TryGetValue(oldPath, out var objects))
                {
                    s_Loaded.Remove(oldPath);
                    s_Loaded[newPath] = objects;
                    foreach (var obj in objects) s_PathOf[obj] = newPath;
                }
            }
            if (File.Exists(oldFull + ".meta")) File.Move(oldFull + ".meta", newFull + ".meta");
            s_PathToGuid.Remove(oldPath);
            Register(newPath, guid);
            Postprocess(Array.Empty<string>(), Array.Empty<string>(), new[] { newPath }, new[] { oldPath });
            return string.Empty;
        }

        public static string RenameAsset(string pathName, string newName)
        {
            pathName = Normalize(pathName);
            var folder = Path.GetDirectoryName(pathName)?.Replace('\\', '/') ?? string.Empty;
            return MoveAsset(pathName, folder + "/" + newName + Path.GetExtension(pathName));
        }

        public static bool CopyAsset(string path, string newPath)
        {
            path = Normalize(path);
            newPath = Normalize(newPath);
            if (!File.Exists(FullPath(path)) || File.Exists(FullPath(newPath))) return false;
            if (EngineBridge.IsAssetFile(path))
            {
                // A copy is a new asset: copies of the objects, with a GUID of its own.
                var objects = LoadFile(path) ?? new List<Object>();
                if (objects.Count == 0) return false;
                var copies = objects.Select(o => { var c = Object.Instantiate(o); c.name = o.name; return c; }).ToList();
                copies[0].name = Path.GetFileNameWithoutExtension(newPath);
                UnityEngine.StandIn.AssetFiles.Save(copies[0], newPath);
                foreach (var sub in copies.Skip(1)) UnityEngine.StandIn.AssetFiles.AddObject(sub, newPath);
                AssetPathToGUID(newPath);
            }
            else
            {
                File.Copy(FullPath(path), FullPath(newPath));
                Register(newPath, NewMeta(FullPath(newPath), newPath));
            }
            Postprocess(new[] { newPath }, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>());
            return true;
        }

        // ---- opening, icons -----------------------------------------------------------------

        public static bool OpenAsset(Object target) => OpenAsset(target, -1);

        public static bool OpenAsset(Object target, int lineNumber) => OpenAsset(target, lineNumber, -1);

        /// <summary>Asks the [OnOpenAsset] handlers in callback order; the first that returns true handles it.</summary>
        public static bool OpenAsset(Object target, int lineNumber, int columnNumber)
        {
            if (target == null) return false;
            return OpenAssetHandlers.Open(target.GetInstanceID(), lineNumber, columnNumber);
        }

        public static bool OpenAsset(int instanceID) => OpenAsset(instanceID, -1);

        public static bool OpenAsset(int instanceID, int lineNumber) => OpenAssetHandlers.Open(instanceID, lineNumber, -1);

        /// <summary>
        /// In this stub the asset itself is not looked at: the texture comes from Icons.Placeholder
        /// with a key made from the path alone, whereas Unity returns the icon for the asset.
        /// </summary>
        public static Texture GetCachedIcon(string path) => Icons.Placeholder("asset:" + Normalize(path));
    }

    public enum ImportAssetOptions
    {
        Default = 0,
        ForceUpdate = 1,
        ForceSynchronousImport = 8,
        ImportRecursive = 256,
        DontDownloadFromCacheServer = 8192,
        ForceUncompressedImport = 16384,
    }

    public enum AssetPathToGUIDOptions
    {
        IncludeRecentlyDeletedAssets,
        OnlyExistingAssets,
    }
}
