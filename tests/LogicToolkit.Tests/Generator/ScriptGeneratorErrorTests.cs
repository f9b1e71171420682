/*
 * Runs three faulty generator files through the helper's Run and checks that each yields exactly
 * one error diagnostic, no generated source and no exception on the run. The cases cover a member
 * its declaring type lacks, a method that can't be awaited, and text that isn't well-formed XML.
 * Every diagnostic must point at the first line of the additional file's default path.
 */
using System.Collections.Generic;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;
using Xunit;
using static LogicToolkit.Tests.Generator.GeneratorTestHelper;

namespace LogicToolkit.Tests.Generator
{
    public class ScriptGeneratorErrorTests
    {
        /// <summary>
        /// Each case holds the file text, the expected diagnostic id and a fragment of its message;
        /// the first two are built with Serialize, while the third is raw XML cut off after its
        /// opening tags.
        /// </summary>
        public static IEnumerable<object[]> Cases()
        {
            // A member the declaring type doesn't have.
            yield return new object[]
            {
                Serialize(new SetPropertyScript
                {
                    ScriptName = "Set_Player_Nope",
                    Member = new FieldIdentifier { Name = "Nope", DeclaringType = Player },
                }),
                "LT_CS1061",
                "'Player' does not contain a definition for 'Nope'",
            };
            // A method whose return type can't be awaited: the generator's own diagnostic, not an exception.
            yield return new object[]
            {
                Serialize(new AwaitScript
                {
                    ScriptName = "Await_Player_NotAwaitable",
                    Member = new MethodIdentifier
                    {
                        Name = "NotAwaitable",
                        DeclaringType = Player,
                        Parameters = new ParameterIdentifier[0],
                        Return = new ReturnIdentifier { ReturnType = Type("System", "Int32", true) },
                    },
                }),
                "LT0003",
                "'Player.NotAwaitable' is not an awaitable method",
            };
            // A file that isn't well-formed XML is reported once, as an exception.
            yield return new object[]
            {
                "<GeneratorFile><Scripts>",
                "LT0001",
                "There is an error in XML document",
            };
        }

        [Theory]
        [MemberData(nameof(Cases))]
        public void ReportsOneDiagnosticAndGeneratesNothing(string file, string id, string message)
        {
            // No path is passed, so the additional file sits at FilePath, the path the location
            // check below expects.
            GeneratorRunResult result = Run(file);

            // Even the malformed XML case must come back as a diagnostic; an exception escaping
            // the generator would appear here instead.
            Assert.Null(result.Exception);
            Assert.Empty(result.GeneratedSources);
            Diagnostic diagnostic = Assert.Single(result.Diagnostics);
            Assert.Equal(id, diagnostic.Id);
            Assert.Equal(DiagnosticSeverity.Error, diagnostic.Severity);
            Assert.Contains(message, diagnostic.GetMessage());
            // The location is the additional file, not a generated or source file, and its line is
            // zero-based, so 0 means the file's first line.
            Assert.Equal(FilePath, diagnostic.Location.GetLineSpan().Path);
            Assert.Equal(0, diagnostic.Location.GetLineSpan().StartLinePosition.Line);
        }
    }
}
