// Stand-in for Unity's UnityEditor.Compilation: the project's script assemblies are the assemblies
// loaded in the editor (those built on UnityEngine, other than the stand-ins themselves); their
// assembly definitions are the .asmdef files under Assets/ and Packages/. Nothing is compiled here,
// so the compilation events are raised only when the host reports a compilation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEditor.StandIn;

namespace UnityEditor.Compilation
{
    public enum AssembliesType
    {
        Editor = 0,
        Player = 1,
        PlayerWithoutTestAssemblies = 2,
    }

    [Flags]
    public enum AssemblyFlags
    {
        None = 0,
        EditorAssembly = 1,
    }

    public class ScriptCompilerOptions
    {
        public string[] RoslynAnalyzerDllPaths { get; set; } = Array.Empty<string>();
        public string[] RoslynAdditionalFilePaths { get; set; } = Array.Empty<string>();
        public bool AllowUnsafeCode { get; set; }
        public string[] AdditionalCompilerArguments { get; set; } = Array.Empty<string>();
    }

    public class Assembly
    {
        public Assembly(string name, string outputPath, string[] sourceFiles, string[] defines, Assembly[] assemblyReferences,
            string[] compiledAssemblyReferences, AssemblyFlags flags, ScriptCompilerOptions compilerOptions)
        {
            this.name = name;
            this.outputPath = outputPath;
            this.sourceFiles = sourceFiles ?? Array.Empty<string>();
            this.defines = defines ?? Array.Empty<string>();
            this.assemblyReferences = assemblyReferences ?? Array.Empty<Assembly>();
            this.compiledAssemblyReferences = compiledAssemblyReferences ?? Array.Empty<string>();
            this.flags = flags;
            this.compilerOptions = compilerOptions ?? new ScriptCompilerOptions();
        }

        public string name { get; }
        public string outputPath { get; }
        public string[] sourceFiles { get; }
        public string[] defines { get; }
        public Assembly[] assemblyReferences { get; internal set; }
        public string[] compiledAssemblyReferences { get; }
        public AssemblyFlags flags { get; }
        public ScriptCompilerOptions compilerOptions { get; }
        public string[] allReferences => compiledAssemblyReferences.Concat(assemblyReferences.Select(a => a.outputPath)).ToArray();
    }

    public enum CompilerMessageType
    {
        Error = 0,
        Warning = 1,
        Info = 2,
    }

    public struct CompilerMessage
    {
        public string message;
        public string file;
        public int line;
        public int column;
        public CompilerMessageType type;
    }

    public static class CompilationPipeline
    {
        public enum PrecompiledAssemblySources
        {
            UserAssembly = 1,
            UnityEngine = 2,
            UnityEditor = 4,
            SystemAssembly = 8,
            UnityAssembly = UnityEngine | UnityEditor,
            All = ~0,
        }

        public static event Action<object> compilationStarted;
        public static event Action<object> compilationFinished;
        public static event Action<string, CompilerMessage[]> assemblyCompilationStarted;
        public static event Action<string, CompilerMessage[]> assemblyCompilationFinished;

        /// <summary>Reports a compilation made outside (the host calls it): raises the events in Unity's order.</summary>
        public static void ReportCompilation(object context, IEnumerable<(string outputPath, CompilerMessage[] messages)> assemblies)
        {
            compilationStarted?.Invoke(context);
            foreach (var (outputPath, messages) in assemblies ?? Enumerable.Empty<(string, CompilerMessage[])>())
                assemblyCompilationFinished?.Invoke(outputPath, messages ?? Array.Empty<CompilerMessage>());
            compilationFinished?.Invoke(context);
        }

        public static void RequestScriptCompilation() => RequestScriptCompilation(RequestScriptCompilationOptions.None);

        /// <summary>
        /// The options are ignored and nothing is compiled: compilationStarted and
        /// compilationFinished fire at once with a null context, whereas Unity only schedules a
        /// recompilation and raises its events when that compilation runs.
        /// </summary>
        public static void RequestScriptCompilation(RequestScriptCompilationOptions options) => ReportCompilation(null, null);

        static string ProjectFolder => EditorHost.ProjectFolder ?? Directory.GetCurrentDirectory();

        static bool IsStandIn(System.Reflection.Assembly assembly) =>
            assembly == typeof(UnityEngine.Object).Assembly || assembly == typeof(CompilationPipeline).Assembly;

        public static Assembly[] GetAssemblies() => GetAssemblies(AssembliesType.Editor);

        public static Assembly[] GetAssemblies(AssembliesType assembliesType)
        {
            var editorName = typeof(CompilationPipeline).Assembly.GetName().Name;
            var loaded = EditorAssemblies.All.Where(a => !IsStandIn(a) && !string.IsNullOrEmpty(a.Location)).ToList();
            var result = new List<(System.Reflection.Assembly source, Assembly assembly)>();
            foreach (var assembly in loaded)
            {
                var isEditor = assembly.GetReferencedAssemblies().Any(r => r.Name == editorName);
                if (assembliesType != AssembliesType.Editor && isEditor) continue;
                var name = assembly.GetName().Name;
                // Source files are left empty and the output path is the loaded assembly's own
                // file, whereas Unity lists each assembly's scripts and gives its output path
                // under Library/ScriptAssemblies.
                result.Add((assembly, new Assembly(name, assembly.Location, Array.Empty<string>(),
                    EditorUserBuildSettings.activeScriptCompilationDefines,
                    null,
                    CompiledReferences(assembly, loaded),
                    isEditor ? AssemblyFlags.EditorAssembly : AssemblyFlags.None,
                    new ScriptCompilerOptions())));
            }
            foreach (var (source, assembly) in result)
            {
                var references = source.GetReferencedAssemblies().Select(r => r.Name).ToHashSet();
                assembly.assemblyReferences = result.Where(other => references.Contains(other.assembly.name)).Select(other => other.assembly).ToArray();
            }
            return result.Select(r => r.assembly).ToArray();
        }

        /// <summary>The files of the referenced assemblies that are not script assemblies themselves.</summary>
        static string[] CompiledReferences(System.Reflection.Assembly assembly, List<System.Reflection.Assembly> scriptAssemblies)
        {
            var all = AppDomain.CurrentDomain.GetAssemblies();
            return assembly.GetReferencedAssemblies()
                .Where(r => scriptAssemblies.All(l => l.GetName().Name != r.Name))
                .Select(r => all.FirstOrDefault(a => a.GetName().Name == r.Name))
                .Where(a => a != null && !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => a.Location)
                .ToArray();
        }

        internal static string ReadAsmdefName(string fullPath)
        {
            try
            {
                using (var document = JsonDocument.Parse(File.ReadAllText(fullPath)))
                    return document.RootElement.TryGetProperty("name", out var name) ? name.GetString() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        static IEnumerable<string> AsmdefFiles()
        {
            foreach (var folder in new[] { "Assets", "Packages" })
            {
                var full = Path.Combine(ProjectFolder, folder);
                if (!Directory.Exists(full)) continue;
                foreach (var file in Directory.EnumerateFiles(full, "*.asmdef", SearchOption.AllDirectories))
                    yield return file;
            }
        }

        static string ToProjectPath(string fullPath)
        {
            var root = ProjectFolder.Replace('\\', '/').TrimEnd('/') + "/";
            var path = fullPath.Replace('\\', '/');
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? path.Substring(root.Length) : path;
        }

        /// <summary>The "Assets/…/X.asmdef" path of the assembly definition with this name, or null.</summary>
        public static string GetAssemblyDefinitionFilePathFromAssemblyName(string assemblyName)
        {
            foreach (var file in AsmdefFiles())
                if (ReadAsmdefName(file) == assemblyName)
                    return ToProjectPath(file);
            return null;
        }

        public static string GetAssemblyDefinitionFilePathFromScriptPath(string sourceFilePath)
        {
            var folder = Path.GetDirectoryName(Path.Combine(ProjectFolder, sourceFilePath ?? string.Empty));
            var root = Path.GetFullPath(ProjectFolder);
            while (!string.IsNullOrEmpty(folder) && Path.GetFullPath(folder).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                var asmdef = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.asmdef").FirstOrDefault() : null;
                if (asmdef != null) return ToProjectPath(asmdef);
                if (Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) == root.TrimEnd(Path.DirectorySeparatorChar)) break;
                folder = Path.GetDirectoryName(folder);
            }
            return null;
        }

        /// <summary>The assembly a script goes into: its nearest .asmdef's name, else Assembly-CSharp(-Editor).</summary>
        public static string GetAssemblyNameFromScriptPath(string sourceFilePath)
        {
            if (string.IsNullOrEmpty(sourceFilePath)) return null;
            var asmdef = GetAssemblyDefinitionFilePathFromScriptPath(sourceFilePath);
            if (asmdef != null) return ReadAsmdefName(Path.Combine(ProjectFolder, asmdef)) + ".dll";
            var parts = sourceFilePath.Replace('\\', '/').Split('/');
            // Only an Editor folder is checked here, whereas Unity also puts scripts under Plugins
            // or Standard Assets into Assembly-CSharp-firstpass and its Editor variant.
            return parts.Contains("Editor") ? "Assembly-CSharp-Editor.dll" : "Assembly-CSharp.dll";
        }

        /// <summary>An assembly definition reference by GUID: "GUID:&lt;guid&gt;".</summary>
        public static string GUIDToAssemblyDefinitionReferenceGUID(string guid) => "GUID:" + guid;

        public static string AssemblyDefinitionReferenceGUIDToGUID(string reference) =>
            reference != null && reference.StartsWith("GUID:", StringComparison.Ordinal) ? reference.Substring(5) : reference;

        public static string[] GetPrecompiledAssemblyPaths(PrecompiledAssemblySources precompiledAssemblySources)
        {
            var result = new List<string>();
            if ((precompiledAssemblySources & PrecompiledAssemblySources.UnityEngine) != 0)
                result.Add(typeof(UnityEngine.Object).Assembly.Location);
            if ((precompiledAssemblySources & PrecompiledAssemblySources.UnityEditor) != 0)
                result.Add(typeof(CompilationPipeline).Assembly.Location);
            if ((precompiledAssemblySources & PrecompiledAssemblySources.UserAssembly) != 0)
            {
                foreach (var importer in PluginImporter.GetAllImporters())
                    if (!importer.isNativePlugin) result.Add(Path.GetFullPath(AssetDatabase.FullPath(importer.assetPath)));
            }
            if ((precompiledAssemblySources & PrecompiledAssemblySources.SystemAssembly) != 0)
            {
                var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
                if (runtime != null) result.AddRange(Directory.GetFiles(runtime, "System*.dll").Concat(Directory.GetFiles(runtime, "netstandard.dll")));
            }
            return result.Where(p => !string.IsNullOrEmpty(p)).Distinct().ToArray();
        }

        public static string GetPrecompiledAssemblyPathFromAssemblyName(string assemblyName)
        {
            var name = assemblyName != null && assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? assemblyName : assemblyName + ".dll";
            return GetPrecompiledAssemblyPaths(PrecompiledAssemblySources.All)
                .FirstOrDefault(p => string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Each constraint ("A", "!A", "A || B") must hold for the defines.</summary>
        public static bool IsDefineConstraintsCompatible(string[] defines, string[] defineConstraints)
        {
            if (defineConstraints == null || defineConstraints.Length == 0) return true;
            var set = new HashSet<string>(defines ?? Array.Empty<string>(), StringComparer.Ordinal);
            foreach (var constraint in defineConstraints)
            {
                if (string.IsNullOrWhiteSpace(constraint)) continue;
                var any = constraint.Split(new[] { "||" }, StringSplitOptions.None).Select(s => s.Trim()).Any(term =>
                    term.StartsWith("!", StringComparison.Ordinal) ? !set.Contains(term.Substring(1)) : set.Contains(term));
                if (!any) return false;
            }
            return true;
        }
    }

    [Flags]
    public enum RequestScriptCompilationOptions
    {
        None = 0,
        CleanBuildCache = 1,
    }
}
