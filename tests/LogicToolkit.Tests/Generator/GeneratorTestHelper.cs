/*
 * Builds a compilation named "Game" from one parsed source string plus every trusted platform
 * assembly of the running process, then runs the script generator over it through Roslyn's
 * generator driver, with one additional file held in memory. Tests build the file's text with
 * Serialize from scripts whose type identifiers come from Type, Player and Parameter, call Run,
 * and read either the run's diagnostics or, through Sources, its generated code keyed by hint
 * name. Unless a path is passed, the additional file sits at FilePath, whose file name is built
 * from the compilation's assembly name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace LogicToolkit.Tests.Generator
{
    /// <summary>
    /// Runs the script generator through Roslyn's generator driver over a small compilation
    /// named "Game", with the generator's additional file given as text.
    /// </summary>
    internal static class GeneratorTestHelper
    {
        /// <summary>
        /// Used both as the compilation's name and as the assembly name Type gives every non-System
        /// type, so the identifiers in a serialized file match the types the compilation declares.
        /// </summary>
        public const string AssemblyName = "Game";

        /// <summary>The file-name rule: the compilation's assembly name + ".LogicToolkit_ScriptGenerator.additionalfile".</summary>
        public static readonly string FileName = AssemblyName + "." + GeneratorFile.generatorAssemblyName + ".additionalfile";

        /// <summary>
        /// The default path Run gives the additional file; diagnostics located in that file report
        /// this path.
        /// </summary>
        public static readonly string FilePath = "/proj/Assets/Generated/" + FileName;

        /// <summary>
        /// Test types the scripts point at, with the few UnityEngine types the generator looks up
        /// by name (Component, UnityEventBase, AsyncOperation).
        /// </summary>
        private const string Source = @"
using System;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object { }
    public class Component : Object { }
    public class MonoBehaviour : Component { }
    public class GameObject : Object { }
    public class AsyncOperation { }
    namespace Events { public abstract class UnityEventBase { } }
}

namespace Game
{
    public class Player : UnityEngine.MonoBehaviour
    {
        public float Speed;
        public int Health { get; set; }
        public event Action<int> Damaged;
        public int Add(int a, int b) => a + b;
        public Task WaitAsync(float seconds) => Task.Delay((int)(seconds * 1000));
        public int NotAwaitable() => 0;
        private bool _Alive;
        public ref bool Alive() => ref _Alive;
        public event Asked Questioned;
    }

    public delegate void Asked(out int answer);

    public struct Vec
    {
        public float X;
        public Vec(float x) { X = x; }
        public static Vec operator +(Vec a, Vec b) => new Vec(a.X + b.X);
    }
}
";

        /// <summary>
        /// The assembly name is chosen from the namespace alone: "System" gives "mscorlib", any
        /// other namespace gives "Game". For example, Type("System", "Int32", true) describes Int32
        /// in mscorlib as a value type. IsValueType is not inferred, so callers must pass it for
        /// structs.
        /// </summary>
        public static TypeIdentifier Type(string ns, string name, bool valueType = false) => new TypeIdentifier
        {
            TypeName = name,
            Namespace = ns,
            AssemblyName = ns == "System" ? "mscorlib" : AssemblyName,
            IsValueType = valueType,
        };

        public static TypeIdentifier Player => Type("Game", "Player");

        public static ParameterIdentifier Parameter(string name, TypeIdentifier type) => new ParameterIdentifier { Name = name, ParameterType = type };

        public static string Serialize(params ScriptBase[] scripts) => new GeneratorFile { Scripts = scripts }.Serialize();

        public static CSharpCompilation CreateCompilation()
        {
            // The host runtime lists its assemblies as one string joined by the platform's path
            // separator; referencing all of them gives the compilation System types such as Task
            // and Action without naming each one.
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES"))
                .Split(Path.PathSeparator)
                .Select(path => MetadataReference.CreateFromFile(path));
            return CSharpCompilation.Create(AssemblyName,
                new[] { CSharpSyntaxTree.ParseText(Source) },
                references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        }

        public static GeneratorRunResult Run(string fileText, string filePath = null)
        {
            // Only one generator and one additional file go to the driver, so every run sees
            // exactly that file's text.
            GeneratorDriver driver = CSharpGeneratorDriver.Create(
                new[] { new LogicToolkit.ScriptGenerator.Generator().AsSourceGenerator() },
                new AdditionalText[] { new TextFile(filePath ?? FilePath, fileText) });
            // The driver is immutable and RunGenerators returns a new one holding the run's
            // results; without the reassignment, GetRunResult would be read from the driver that
            // never ran.
            driver = driver.RunGenerators(CreateCompilation());
            // One generator was given, so there is one result; Single throws if that ever differs.
            return driver.GetRunResult().Results.Single();
        }

        /// <summary>
        /// Keys are hint names, which Roslyn keeps unique within one generator's output, so
        /// ToDictionary does not meet duplicates.
        /// </summary>
        public static Dictionary<string, string> Sources(GeneratorRunResult result) =>
            result.GeneratedSources.ToDictionary(source => source.HintName, source => source.SourceText.ToString());

        /// <summary>
        /// An additional text with a fixed path whose content comes from a string; GetText wraps
        /// the stored string in a new SourceText on each call and ignores the cancellation token.
        /// </summary>
        private sealed class TextFile : AdditionalText
        {
            private readonly string _Text;

            public TextFile(string path, string text)
            {
                Path = path;
                _Text = text;
            }

            public override string Path { get; }

            public override SourceText GetText(CancellationToken cancellationToken = default) => SourceText.From(_Text);
        }
    }
}
