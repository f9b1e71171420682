// Stand-in for Unity's UnityEditor.PackageManager: the packages of the project are the folders
// "Packages/<name>/" holding a package.json ({"name", "version", "displayName"}); a package holds the
// assemblies whose .asmdef lies in its folder. A host may also declare a package installed with the
// editor (EditorHost.RegisterPackage: name, version and its assemblies), found at "Packages/<name>" in
// the project folder, as an embedded package is. PackageManager.UI.Window.Open records what it was asked.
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

        // Packages the host declared: name → (display name, version, the assemblies it holds).
        static readonly Dictionary<string, (string displayName, string version, System.Reflection.Assembly[] assemblies)> s_Declared =
            new Dictionary<string, (string, string, System.Reflection.Assembly[])>(StringComparer.Ordinal);

        internal static void Declare(string name, string displayName, string version, System.Reflection.Assembly[] assemblies) =>
            s_Declared[name] = (displayName ?? name, version ?? "0.0.0", assemblies ?? Array.Empty<System.Reflection.Assembly>());

        /// <summary>Whether an asset path lies in a package the host declared ("Packages/&lt;name&gt;/…").</summary>
        internal static bool IsDeclaredPackagePath(string assetPath) =>
            assetPath != null && assetPath.StartsWith("Packages/", StringComparison.Ordinal)
                              && s_Declared.ContainsKey(assetPath.Substring("Packages/".Length).Split('/')[0]);

        static PackageInfo Declared(string name)
        {
            var (displayName, version, _) = s_Declared[name];
            return new PackageInfo
            {
                name = name,
                displayName = displayName,
                version = version,
                description = string.Empty,
                assetPath = "Packages/" + name,
                resolvedPath = Path.GetFullPath(Path.Combine(PackagesFolder, name)),
            };
        }

        public static PackageInfo[] GetAllRegisteredPackages()
        {
            var found = Directory.Exists(PackagesFolder) ? Directory.GetDirectories(PackagesFolder).Select(Read).Where(p => p != null) : Enumerable.Empty<PackageInfo>();
            // Unity's list also holds built-in module packages and packages resolved from a
            // registry. Here only package.json folders under Packages and packages the host
            // declared appear, and a declared package replaces a folder of the same name.
            return found.Where(p => !s_Declared.ContainsKey(p.name)).Concat(s_Declared.Keys.Select(Declared))
                .OrderBy(p => p.name, StringComparer.Ordinal).ToArray();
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
            foreach (var declared in s_Declared)
                if (declared.Value.assemblies.Contains(assembly)) return Declared(declared.Key);
            foreach (var package in GetAllRegisteredPackages())
            {
                if (!Directory.Exists(package.resolvedPath)) continue;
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
