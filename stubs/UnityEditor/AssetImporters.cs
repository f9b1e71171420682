// Stand-in for Unity's asset import side: AssetImporter / PluginImporter (settings of an imported
// file), AssetPostprocessor (OnPostprocessAllAssets called after imports, deletes and moves) and the
// [OnOpenAsset] handlers asked when an asset is opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor.Callbacks;
using UnityEditor.StandIn;

namespace UnityEditor
{
    public class AssetImporter : UnityEngine.Object
    {
        internal string m_AssetPath;

        public string assetPath => m_AssetPath;

        public string userData { get; set; } = string.Empty;

        public static AssetImporter GetAtPath(string path)
        {
            path = AssetDatabase.Normalize(path);
            var full = AssetDatabase.FullPath(path);
            if (!File.Exists(full) && !Directory.Exists(full)) return null;
            var extension = Path.GetExtension(path).ToLowerInvariant();
            // Only these four extensions give a PluginImporter and every other file or folder gets
            // a plain AssetImporter, whereas Unity returns the importer for the asset's type, such
            // as a TextureImporter for an image.
            if (extension == ".dll" || extension == ".so" || extension == ".dylib" || extension == ".bundle")
                return new PluginImporter { m_AssetPath = path, name = Path.GetFileNameWithoutExtension(path) };
            return new AssetImporter { m_AssetPath = path, name = Path.GetFileNameWithoutExtension(path) };
        }

        public void SaveAndReimport() => AssetDatabase.ImportAsset(m_AssetPath);
    }

    /// <summary>Settings of a plugin (a .dll and the like) under Assets/.</summary>
    public sealed class PluginImporter : AssetImporter
    {
        bool? m_IsNative;

        /// <summary>A plugin is native unless it is a .NET assembly (it has CLI metadata).</summary>
        public bool isNativePlugin
        {
            get
            {
                if (m_IsNative == null)
                {
                    try
                    {
                        System.Reflection.AssemblyName.GetAssemblyName(AssetDatabase.FullPath(m_AssetPath));
                        m_IsNative = false;
                    }
                    catch (Exception)
                    {
                        m_IsNative = true;
                    }
                }
                return m_IsNative.Value;
            }
        }

        public string[] DefineConstraints { get; set; } = Array.Empty<string>();

        readonly Dictionary<string, string> m_PlatformData = new Dictionary<string, string>(StringComparer.Ordinal);

        public string GetPlatformData(BuildTarget platform, string key) =>
            m_PlatformData.TryGetValue(platform + "/" + key, out var value) ? value : string.Empty;

        public void SetPlatformData(BuildTarget platform, string key, string value) => m_PlatformData[platform + "/" + key] = value;

        /// <summary>
        /// Always true here, whereas Unity's answer depends on the plugin's platform settings.
        /// </summary>
        public bool ShouldIncludeInBuild() => true;

        /// <summary>
        /// The platform is ignored and every plugin is returned, whereas Unity's list depends on
        /// the platform.
        /// </summary>
        public static PluginImporter[] GetImporters(BuildTarget platform) => GetAllImporters();

        public static PluginImporter[] GetAllImporters() =>
            AssetDatabase.GetAllAssetPaths().Select(AssetImporter.GetAtPath).OfType<PluginImporter>().ToArray();
    }

    /// <summary>Derived classes get OnPostprocessAllAssets(imported, deleted, moved, movedFrom) after asset changes.</summary>
    public class AssetPostprocessor
    {
        public string assetPath { get; set; }

        public virtual int GetPostprocessOrder() => 0;

        internal static void RunAll(string[] imported, string[] deleted, string[] moved, string[] movedFrom)
        {
            foreach (var type in EditorAssemblies.Types.Where(t => typeof(AssetPostprocessor).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(AssetPostprocessor)))
            {
                var method = type.GetMethod("OnPostprocessAllAssets", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null) continue;
                var parameters = method.GetParameters();
                var args = parameters.Length == 5
                    ? new object[] { imported, deleted, moved, movedFrom, false }
                    : new object[] { imported, deleted, moved, movedFrom };
                if (parameters.Length != args.Length) continue;
                try { method.Invoke(null, args); }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    internal static class OpenAssetHandlers
    {
        public static bool Open(int instanceID, int line, int column)
        {
            var handlers = EditorAssemblies.MethodsWith<OnOpenAssetAttribute>()
                .Where(m => m.IsStatic && m.ReturnType == typeof(bool))
                .OrderBy(m => m.GetCustomAttribute<OnOpenAssetAttribute>().callbackOrder)
                .ToList();
            foreach (var method in handlers)
            {
                var parameters = method.GetParameters();
                object[] args;
                if (parameters.Length == 1) args = new object[] { instanceID };
                else if (parameters.Length == 2) args = new object[] { instanceID, line };
                else if (parameters.Length == 3) args = new object[] { instanceID, line, column };
                else continue;
                try
                {
                    if ((bool)method.Invoke(null, args)) return true;
                }
                catch (TargetInvocationException e)
                {
                    UnityEngine.Debug.LogException(e.InnerException ?? e);
                }
            }
            return false;
        }
    }
}
