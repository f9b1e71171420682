/*
 * Emits the C# source of an EvaluateComponent subclass. Its generated OnEvaluate calls one method,
 * or applies one operator, and returns the result as its bool outcome. TemplateBase.Generate
 * writes the class header, calls OnGenerateAttributes for the attribute lines, then calls
 * OnGenerateMembers for the fields and the method body. All text goes through the writer that
 * TemplateBase holds for the duration of Generate. The public fields must be set before Generate
 * runs, because each emitted line reads them directly.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class EvaluateMethodTemplate : TemplateBase
    {
        public string DisplayName;
        public MethodIdentifier Member;
        public string DeclaringTypeCodingStyleName;
        public bool DontUseCompute;
        public string RecomputeModeAttribute;
        public GenerationField TargetField;
        public GenerationField OutputField;
        public GenerationParameter[] Parameters;
        public string Operator;

        /// <summary>
        /// The DisplayName attribute is always written, quoted through ToLiteral so that a null
        /// name becomes the literal null. DontUseCompute takes precedence over
        /// RecomputeModeAttribute, so at most one of the two appears.
        /// </summary>
        protected override void OnGenerateAttributes()
        {
            WriteLine($"    [System.ComponentModel.DisplayName({ToLiteral(DisplayName)})]");
            if (DontUseCompute)
                WriteLine($"    [DontUseCompute]");
            else if (!string.IsNullOrEmpty(RecomputeModeAttribute))
                WriteLine($"    [{RecomputeModeAttribute}]");
        }

        protected override string GetBaseType() => "EvaluateComponent";

        protected override void OnGenerateMembers()
        {
            // Instance methods need a target input field. For value-type declarers the call runs
            // on a local copy of the struct, so an extra OutputField is declared to hand the
            // changed copy back out.
            if (!Member.IsStatic)
            {
                WriteDeclareField(TargetField);
                if (Member.DeclaringType.IsValueType)
                    WriteDeclareField(OutputField);
            }
            foreach (var parameter in Parameters)
                WriteDeclareField(parameter.ParameterField);
            WriteLine(
$@"        protected override bool OnEvaluate()
        {{");
            if (!Member.IsStatic)
            {
                WriteLine($@"            var target = this.{TargetField.FieldName}.Value;");
                // Only reference types can be null. A null target makes the evaluation return
                // false without calling the member.
                if (!Member.DeclaringType.IsValueType)
                {
                    WriteLine(
$@"            if( target == null )
                return false;
");
                }
            }
            // A parameter whose LocalVariableDeclarationStatement is empty gets no local. Its
            // ArgumentStatement alone is written into the call.
            foreach (var parameter in Parameters)
            {
                var declaration = parameter.LocalVariableDeclarationStatement;
                if (!string.IsNullOrEmpty(declaration))
                    WriteLine($@"            {declaration}");
            }
            Write($@"            ");
            if (Member.Return.IsByRef)
                Write($@"ref ");
            if (Member.Return.IsReadOnly)
                Write($@"readonly ");
            // With an Operator, a single parameter gives a prefix expression, e.g. "!" with a
            // gives "var result_ = !a;". Two or more parameters are joined infix, e.g. "+" with a
            // and b gives "var result_ = a + b;".
            if (!string.IsNullOrEmpty(Operator))
            {
                Write($@"var result_ = ");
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
                var instance = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
                // The ref before the call binds a by-ref return to the ref local. Static members
                // are called through the declaring type name, and instance members through the
                // local target.
                Write($@"var result_ = {(Member.Return.IsByRef ? "ref " : "")}{instance}.{Member.Name}(");
                for (int i = 0; i < Parameters.Length; ++i)
                {
                    var parameter = Parameters[i];
                    if (i != 0)
                        Write($", ");
                    Write(parameter.ArgumentStatement);
                }
                WriteLine($@");");
            }
            WriteLine();
            // The call ran on the local struct copy, so the possibly mutated copy is written back
            // through OutputField.
            if (!Member.IsStatic && Member.DeclaringType.IsValueType)
                WriteLine($"            {OutputField.FieldName}.SetValue(in target);");
            // Ref and out arguments are stored back into their fields after the call. Each store
            // reads the local with the same name as the field.
            foreach (var parameter in Parameters)
            {
                if (parameter.RefKind == RefKind.Out || parameter.RefKind == RefKind.Ref)
                {
                    WriteLine($"            this.{parameter.ParameterField.FieldName}.SetValue(in {parameter.ParameterField.FieldName});");
                }
            }
            WriteLine(
$@"            return result_;
        }}");
        }
    }
}
