/*
 * Emits an ActionComponent subclass whose OnAction assigns ValueField's value to one field or
 * property. The member belongs to a target for instance members, or to the declaring type for
 * static ones. Fields are declared in this order: target, output, value. The body null-checks
 * reference targets before assigning.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class SetPropertyTemplate : TemplateBase
    {
        public FieldIdentifierBase Member;
        public string DeclaringTypeCodingStyleName;
        public bool DontUseCompute;
        public string RecomputeModeAttribute;
        public GenerationField TargetField;
        public GenerationField ValueField;
        public GenerationField OutputField;

        protected override void OnGenerateAttributes()
        {
            if (DontUseCompute)
                WriteLine($"    [DontUseCompute]");
            else if (!string.IsNullOrEmpty(RecomputeModeAttribute))
                WriteLine($"    [{RecomputeModeAttribute}]");
        }

        protected override string GetBaseType() => "ActionComponent";

        protected override void OnGenerateMembers()
        {
            if (!Member.IsStatic)
                WriteDeclareField(TargetField);
            // OutputField may be null. In that case WriteDeclareField writes nothing, and the
            // write-back after the assignment is also skipped.
            WriteDeclareField(OutputField);
            WriteDeclareField(ValueField);
            WriteLine(
$@"        protected override void OnAction()
        {{");
            if (!Member.IsStatic)
            {
                WriteLine($@"            var target = {TargetField.FieldName}.Value;");
                if (!Member.DeclaringType.IsValueType)
                {
                    WriteLine(
$@"            if( target == null )
                return;");
                }
                WriteLine();
            }
            var instance = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
            WriteLine($@"            {instance}.{Member.Name} = {ValueField.FieldName}.Value;");
            // For a struct target, the assignment changed only the local copy, so that copy is
            // sent out through OutputField.
            if (OutputField != null)
                WriteLine($"            {OutputField.FieldName}.SetValue(in target);");
            WriteLine(
@"        }");
        }
    }
}
