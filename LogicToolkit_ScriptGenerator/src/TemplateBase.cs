/*
 * Base for all script templates. Generate writes the shared file layout and calls subclass hooks
 * for the base type, extra attributes and class members. The writer exists only during Generate,
 * so Write, WriteLine and WriteDeclareField work only from hooks called inside it.
 */
using System;
using System.IO;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis.CSharp;

namespace LogicToolkit.ScriptGenerator
{
    internal abstract class TemplateBase
    {
        /// <summary>
        /// Set for the duration of Generate and reset to null in finally, so the same template
        /// instance can be generated again.
        /// </summary>
        private StringWriter _Writer;

        public string ScriptName;
        public MovedFromIdentifier MovedFrom;
        public string MemberIconKind;
        public string MenuName;
        public string Path;
        public int Index;

        public string Generate()
        {
            using (var writer = new StringWriter())
            {
                _Writer = writer;
                try
                {
                    // Forces LF for WriteLine output, whatever the platform default newline is.
                    writer.NewLine = "\n";
                    WriteLine(
$@"using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0612
#pragma warning disable 0618

namespace {ScriptBase.DefaultNamespace}
{{
    [System.Serializable]
    [ScriptGenerated({ToLiteral(Path)}, {Index})]
    [MenuName({ToLiteral(MenuName)})]");
                    if (!string.IsNullOrEmpty(MemberIconKind))
                        WriteLine($"    [MemberIconAttribute({MemberIconKind})]");
                    if (MovedFrom != null)
                        WriteLine($"    [UnityEngine.Scripting.APIUpdating.MovedFrom(false, {ToLiteral(MovedFrom.Namespace)}, {ToLiteral(MovedFrom.AssemblyName)}, {ToLiteral(MovedFrom.TypeName)})]");
                    // Subclass attributes come after ScriptGenerated, MenuName and the optional
                    // icon and MovedFrom attributes, all before the class declaration.
                    OnGenerateAttributes();
                    Write($"    internal sealed class {ScriptName}");
                    var baseType = GetBaseType();
                    // A null or empty base type leaves the generated class without a base list.
                    if (!string.IsNullOrEmpty(baseType))
                        Write($" : {baseType}");
                    WriteLine();
                    WriteLine("    {");
                    OnGenerateMembers();
                    Write(
@"    }
}");
                    return writer.ToString();
                }
                finally
                {
                    _Writer = null;
                }
            }
        }

        protected abstract string GetBaseType();

        protected abstract void OnGenerateMembers();

        protected virtual void OnGenerateAttributes()
        {
        }

        /// <summary>
        /// Produces a quoted, escaped C# string literal; for example, the text a"b becomes "a\"b".
        /// Null becomes the keyword null, so the emitted attribute still compiles.
        /// </summary>
        public static string ToLiteral(string text) => text != null ? SymbolDisplay.FormatLiteral(text, true) : "null";

        protected void WriteLine() => _Writer.WriteLine();

        protected void WriteLine(string text) => _Writer.WriteLine(text);

        protected void Write(string text) => _Writer.Write(text);

        protected void WriteDeclareField(GenerationField field)
        {
            // Null fields are skipped, so templates can pass optional fields unconditionally.
            if (field == null)
                return;
            if (field.IsSerializeField)
                WriteLine("        [SerializeField]");
            WriteLine($"        {field.DeclarationStatement}");
            WriteLine();
        }
    }
}
