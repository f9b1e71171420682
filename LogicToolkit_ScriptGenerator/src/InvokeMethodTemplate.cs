/*
 * Emits an ActionComponent subclass whose OnAction calls one method, or applies one operator, and
 * then publishes the results. The return value goes to ReturnField, a mutated struct target goes
 * to OutputField, and ref/out arguments go back to their fields. Field declarations are written
 * first, then the body. When ReturnField is null, no result_ local is declared and the call's
 * value is discarded.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class InvokeMethodTemplate : TemplateBase
    {
        public string DisplayName;
        public MethodIdentifier Member;
        public string DeclaringTypeCodingStyleName;
        public bool DontUseCompute;
        public string RecomputeModeAttribute;
        public GenerationField TargetField;
        public GenerationField OutputField;
        public GenerationParameter[] Parameters;
        public GenerationField ReturnField;
        public string Operator;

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
            if (!Member.IsStatic)
            {
                WriteDeclareField(TargetField);
                // For struct declarers the method runs on a local copy, so OutputField exists to
                // pass that copy on after the call.
                if (Member.DeclaringType.IsValueType)
                    WriteDeclareField(OutputField);
            }
            WriteDeclareField(ReturnField);
            foreach (var parameter in Parameters)
                WriteDeclareField(parameter.ParameterField);
            WriteLine(
$@"        protected override void OnAction()
        {{");
            if (!Member.IsStatic)
            {
                WriteLine($@"            var target = this.{TargetField.FieldName}.Value;");
                if (!Member.DeclaringType.IsValueType)
                {
                    WriteLine(
$@"            if( target == null )
                return;
");
                }
            }
            foreach (var parameter in Parameters)
            {
                var declaration = parameter.LocalVariableDeclarationStatement;
                if (!string.IsNullOrEmpty(declaration))
                    WriteLine($@"            {declaration}");
            }
            Write($@"            ");
            // result_ is declared only when a ReturnField exists. The ref and readonly modifiers
            // mirror the method's return, so a by-ref return becomes a ref local.
            if (ReturnField != null)
            {
                if (Member.Return.IsByRef)
                    Write($@"ref ");
                if (Member.Return.IsReadOnly)
                    Write($@"readonly ");
                Write($@"var result_ = ");
            }
            if (!string.IsNullOrEmpty(Operator))
            {
                // A single-parameter operator is written prefix, e.g. "-" with x gives "-x".
                // Otherwise the operator goes between each pair of arguments, e.g. "*" with a, b
                // and c gives "a * b * c".
                if (Parameters.Length == 1)
                {
                    Write(Operator);
                    Write(Parameters[0].ArgumentStatement);
                }
                else
                {
                    for (int i = 0; i < Parameters.Length; ++i)
                    {
                        var parameter = Parameters[i];
                        if (i != 0)
                        {
                            Write(" ");
                            Write(Operator);
                            Write(" ");
                        }
                        Write(parameter.ArgumentStatement);
                    }
                }
                WriteLine(";");
            }
            else
            {
                // A by-ref return needs ref on the call expression as well. Together with the ref
                // written before var, the line reads "ref var result_ = ref target.M(...);".
                if (ReturnField != null && Member.Return.IsByRef)
                    Write("ref ");
                var instance = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
                Write($@"{instance}.{Member.Name}(");
                for (int i = 0; i < Parameters.Length; ++i)
                {
                    var parameter = Parameters[i];
                    if (i != 0)
                        Write($", ");
                    Write(parameter.ArgumentStatement);
                }
                WriteLine($@");");
            }
            // The newLine flag puts exactly one blank line before the first write-back statement.
            // No blank line is written when there are no write-backs.
            var newLine = false;
            if (!Member.IsStatic && Member.DeclaringType.IsValueType)
            {
                if (!newLine)
                {
                    WriteLine();
                    newLine = true;
                }
                WriteLine($"            {OutputField.FieldName}.SetValue(in target);");
            }
            // The write-backs follow a fixed order: the struct target, then the return value, then
            // the ref/out arguments in parameter order.
            if (ReturnField != null)
            {
                if (!newLine)
                {
                    WriteLine();
                    newLine = true;
                }
                WriteLine($"            {ReturnField.FieldName}.SetValue(in result_);");
            }
            if (Parameters.Length > 0)
            {
                foreach (var parameter in Parameters)
                {
                    // Only ref and out arguments can be changed by the call, so in and by-value
                    // parameters are not written back.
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
