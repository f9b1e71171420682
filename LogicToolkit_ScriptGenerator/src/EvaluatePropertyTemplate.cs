/*
 * Emits an EvaluateComponent subclass whose OnEvaluate returns the value of one field or property,
 * read from a target or from the declaring type. TemplateBase.Generate supplies the file header.
 * This template adds the optional compute attribute, the target field for instance members, and
 * the body.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
    internal class EvaluatePropertyTemplate : TemplateBase
    {
        public FieldIdentifierBase Member;
        public string DeclaringTypeCodingStyleName;
        public bool DontUseCompute;
        public string RecomputeModeAttribute;
        public GenerationField TargetField;

        protected override void OnGenerateAttributes()
        {
            if (DontUseCompute)
                WriteLine($"    [DontUseCompute]");
            else if (!string.IsNullOrEmpty(RecomputeModeAttribute))
                WriteLine($"    [{RecomputeModeAttribute}]");
        }

        protected override string GetBaseType() => "EvaluateComponent";

        protected override void OnGenerateMembers()
        {
            if (!Member.IsStatic)
                WriteDeclareField(TargetField);
            WriteLine(
$@"        protected override bool OnEvaluate()
        {{");
            if (!Member.IsStatic)
            {
                WriteLine($@"            var target = {TargetField.FieldName}.Value;");
                // Reference-type targets are null-checked, so a missing input returns false
                // instead of accessing a member on null.
                if (!Member.DeclaringType.IsValueType)
                {
                    WriteLine(
$@"            if( target == null )
                return false;");
                }
            }
            var instance = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
            WriteLine(
$@"            return {instance}.{Member.Name};
        }}");
        }
    }
}
