// Stand-in for Unity's UnityEditor.PackageManager: the packages of the project are the folders
// "Packages/<name>/" holding a package.json ({"name", "version", "displayName"}); a package holds the
// assemblies whose .asmdef lies in its folder. PackageManager.UI.Window.Open records what it was asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEditor.StandIn;

namespace UnityEditor.PackageManager
{
    public sealed class PackageInfo
    {
        public string name { get; private set; }
        public string displayName { get; private set; }
        public string version { get; private set; }
        public string packageId => name + "@" + version;
        /// <summary>"Packages/&lt;name&gt;".</summary>
        public string assetPath { get; private set; }
        public string resolvedPath { get; private set; }
        public string description { get; private set; }

        static PackageInfo Read(string folder)
        {
            var manifest = Path.Combine(folder, "package.json");
            if (!File.Exists(manifest)) return null;
            try
            {
                using (var document = JsonDocument.Parse(File.ReadAllText(manifest)))
                {
                    var root = document.RootElement;
                    string Get(string key) => root.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
                    var name = Get("name") ?? Path.GetFileName(folder);
                    return new PackageInfo
                    {
                        name = name,
                        displayName = Get("displayName") ?? name,
                        version = Get("version") ?? "0.0.0",
                        description = Get("description") ?? string.Empty,
                        assetPath = "Packages/" + name,
                        resolvedPath = Path.GetFullPath(folder),
                    };
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static string PackagesFolder => Path.Combine(EditorHost.ProjectFolder ?? Directory.GetCurrentDirectory(), "Packages");

        public static PackageInfo[] GetAllRegisteredPackages()
        {
            if (!Directory.Exists(PackagesFolder)) return Array.Empty<PackageInfo>();
            return Directory.GetDirectories(PackagesFolder).Select(Read).Where(p => p != null).OrderBy(p => p.name, StringComparer.Ordinal).ToArray();
        }

        public static PackageInfo FindForAssetPath(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            var path = assetPath.Replace('\\', '/');
            if (Path.IsPathRooted(path))
            {
                foreach (var package in GetAllRegisteredPackages())
                {
                    var root = package.resolvedPath.Replace('\\', '/').TrimEnd('/') + "/";
                    if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase) || path == root.TrimEnd('/')) return package;
                }
                return null;
            }
            if (!path.StartsWith("Packages/", StringComparison.Ordinal)) return null;
            var name = path.Substring("Packages/".Length).Split('/')[0];
            return GetAllRegisteredPackages().FirstOrDefault(p => p.name == name);
        }

        public static PackageInfo FindForAssembly(Assembly assembly)
        {
            if (assembly == null) return null;
            var assemblyName = assembly.GetName().Name;
            foreach (var package in GetAllRegisteredPackages())
            {
                foreach (var asmdef in Directory.EnumerateFiles(package.resolvedPath, "*.asmdef", SearchOption.AllDirectories))
                {
                    if (Compilation.CompilationPipeline.ReadAsmdefName(asmdef) == assemblyName) return package;
                }
            }
            return null;
        }
    }
}

namespace UnityEditor.PackageManager.UI
{
    public static class Window
    {
        /// <summary>Records the package (or URL) the Package Manager window was asked to show.</summary>
        public static void Open(string packageToSelect) => Help.Record("packagemanager:" + (packageToSelect ?? string.Empty));
    }
}
