/*
 * Incremental Roslyn source generator that pairs each additional text with the current
 * compilation, turns matching JSON generator files into one generator per script, and emits each
 * of them separately. Failures are caught at three levels: while reading the whole file, while
 * building a single script, and while emitting. Each failure becomes a diagnostic tied to a file
 * path and script index, so one bad input does not stop the rest. The helpers convert between
 * system paths and the '/'-separated asset paths.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;

namespace LogicToolkit.ScriptGenerator
{
    [Generator]
    public class Generator : IIncrementalGenerator
    {
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            // Combining with CompilationProvider re-runs selection for every additional text when
            // the compilation changes. SelectMany flattens each file's array so every script
            // generator is a separate item for RegisterSourceOutput.
            var provider = context.AdditionalTextsProvider.Combine(context.CompilationProvider)
                                  .SelectMany(SelectScripts);

            context.RegisterSourceOutput(provider, Emit);
        }

        const char UnityDirectorySeparatorChar = '/';

        static ImmutableArray<GeneratorBase> SelectScripts((AdditionalText first, Compilation second) pair, CancellationToken token)
        {
            var file = pair.first;
            var compilation = pair.second;
            var assemblyName = compilation.AssemblyName;
            token.ThrowIfCancellationRequested();
            var path = file.Path; //path is system depended ( / or \ )
            // The path is normalised to the system separator first so the "Assets" search below
            // matches whether the input uses '/' or '\'.
            var assetPath = ToSystemPath(path);
            // For example, "C:\Proj\Assets\Gen\a.json" matches at "\Assets\". Substring(index + 1)
            // keeps "Assets\Gen\a.json", which becomes "Assets/Gen/a.json". With no Assets
            // segment, assetPath stays the full system path.
            var index = assetPath.LastIndexOf(Path.DirectorySeparatorChar + "Assets" + Path.DirectorySeparatorChar);
            if (index >= 0)
            {
                assetPath = assetPath.Substring(index + 1);
                assetPath = ToUnityPath(assetPath);//assetPath convert to Unity path
            }
            try
            {
                var fileName = Path.GetFileName(path);
                // Files whose name fails the check for this assembly produce no generators at all.
                if (!GeneratorFile.IsValidFileName(fileName, assemblyName))
                    return ImmutableArray<GeneratorBase>.Empty;
                // GetText can return null, and in that case null is passed on to Deserialize.
                var json = file.GetText(token)?.ToString();
                var generatorFile = GeneratorFile.Deserialize(json);
                var compilationContext = new CompilationContext(compilation);
                var scripts = GetScripts(generatorFile, path, assetPath, compilationContext, token);
                return ImmutableArray.Create(scripts);
            }
            catch (Exception e)
            {
                // A file-level failure is reported as a single diagnostic-only generator at script
                // index 0.
                int index1 = 0;
                var scripts = new[] { new GeneratorBase { LocationInfo = new LocationInfo(path, assetPath, index1), DiagnosticInfos = new DiagnosticInfo[] { new ScriptExceptionDiagnosticInfo(e.ToString()) } } };
                return ImmutableArray.Create(scripts);
            }
        }

        static string ToSystemPath(string path)
        {
            // On platforms whose separator is already '/', the path is returned unchanged.
            return Path.DirectorySeparatorChar == UnityDirectorySeparatorChar ? path : path.Replace(UnityDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        static string ToUnityPath(string path)
        {
            return Path.DirectorySeparatorChar == UnityDirectorySeparatorChar ? path : path.Replace(Path.DirectorySeparatorChar, UnityDirectorySeparatorChar);
        }

        static GeneratorBase[] GetScripts(GeneratorFile generatorFile, string path, string assetPath, CompilationContext compilationContext, CancellationToken token)
        {
            ScriptBase[] scripts = generatorFile.Scripts;
            var scriptGenerators = new GeneratorBase[scripts.Length];
            for (var index = 0; index < scripts.Length; index++)
            {
                token.ThrowIfCancellationRequested();
                // The index is the script's position within the file. It lets diagnostics point at
                // that specific entry.
                var locationInfo = new LocationInfo(path, assetPath, index);
                var script = scripts[index];
                try
                {
                    scriptGenerators[index] = ScriptGeneratorBuilder.Build(compilationContext, script, locationInfo, token);
                }
                catch (Exception e)
                {
                    // A failing script fills its own slot with a diagnostic-only generator, and
                    // the loop goes on with the remaining scripts.
                    scriptGenerators[index] = new GeneratorBase
                    {
                        LocationInfo = locationInfo,
                        DiagnosticInfos = new DiagnosticInfo[] { new ScriptExceptionDiagnosticInfo(e.ToString()) }
                    };
                }
            }

            return scriptGenerators;
        }

        static void Emit(SourceProductionContext context, GeneratorBase scriptGenerator)
        {
            try
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                scriptGenerator.Generate(context);
            }
            catch (Exception e)
            {
                // An exception during generation is reported as a diagnostic at the script's
                // location instead of escaping from the output callback.
                Location location = scriptGenerator.LocationInfo.ToLocation();
                context.ReportDiagnostic(Diagnostic.Create(DiagnosticDescriptors.ScriptGeneratorExceptionMethod,
                                                           location, e));
            }
        }

        static bool IsMethodAsync(IMethodSymbol methodSymbol)
        {
            if (methodSymbol == null)
            {
                return false;
            }
            // Only the first declaring syntax is checked. A method that has no source syntax, such
            // as one that comes only from metadata, counts as not async.
            var syntax = methodSymbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
            if (syntax is MethodDeclarationSyntax methodDeclarationSyntax)
                return methodDeclarationSyntax.Modifiers.Any(SyntaxKind.AsyncKeyword);
            return false;
        }

    }
}
