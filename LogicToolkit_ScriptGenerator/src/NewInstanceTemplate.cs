/*
 * Emits an ActionComponent subclass whose OnAction constructs an instance of the declaring type
 * from parameter fields and stores it in OutputField. Each parameter is declared as a field. It
 * gets a local when it has a declaration statement, and is passed to the constructor in order. Ref
 * and out arguments are copied back to their fields afterwards.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class NewInstanceTemplate : TemplateBase
    {
        public string DisplayName;
        public ConstructorIdentifier Member;
        public string DeclaringTypeCodingStyleName;
        public bool DontUseCompute;
        public string RecomputeModeAttribute;
        public GenerationField OutputField;
        public GenerationParameter[] Parameters;

        protected override void OnGenerateAttributes()
        {
            WriteLine($"    [System.ComponentModel.DisplayName({ToLiteral(DisplayName)})]");
            if (DontUseCompute)
                WriteLine($"    [DontUseCompute]");
            else if (!string.IsNullOrEmpty(RecomputeModeAttribute))
                WriteLine($"    [{RecomputeModeAttribute}]");
        }

        protected override string GetBaseType() => "ActionComponent";

        protected override void OnGenerateMembers()
        {
            WriteDeclareField(OutputField);
            foreach (var parameter in Parameters)
                WriteDeclareField(parameter.ParameterField);
            WriteLine(
$@"        protected override void OnAction()
        {{");
            foreach (var parameter in Parameters)
            {
                var declaration = parameter.LocalVariableDeclarationStatement;
                if (!string.IsNullOrEmpty(declaration))
                    WriteLine($@"            {declaration}");
            }
            Write($@"            ");
            // Arguments are comma-separated. For example, parameters x and y with type name T give
            // "var instance_ = new T(x, y);".
            Write($@"var instance_ = new {DeclaringTypeCodingStyleName}(");
            for (int i = 0; i < Parameters.Length; ++i)
            {
                var parameter = Parameters[i];
                if (i != 0)
                    Write($", ");
                Write(parameter.ArgumentStatement);
            }
            WriteLine($@");");
            // One blank line separates the constructor call from the stores that follow, and the
            // flag then stops the write-back loop from adding another.
            var newLine = false;
            if (!newLine)
            {
                WriteLine();
                newLine = true;
            }
            WriteLine($"            {OutputField.FieldName}.SetValue(in instance_);");
            if (Parameters.Length > 0)
            {
                foreach (var parameter in Parameters)
                {
                    // Only ref and out arguments may be altered by the constructor, so only those
                    // are written back, after the instance has been stored.
                    if (parameter.RefKind == RefKind.Out || parameter.RefKind == RefKind.Ref)
                    {
                        if (!newLine)
                        {
                            WriteLine();
                            newLine = true;
                        }
                        WriteLine($"            this.{parameter.ParameterField.FieldName}.SetValue(in {parameter.ParameterField.FieldName});");
                    }
                }
            }
            WriteLine(
@"        }");
        }
    }
}
