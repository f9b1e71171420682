/*
 * Emits an ActionComponent subclass whose OnAction reads one field or property and stores the
 * value in OutputField. Instance members take their object from TargetField, and static ones are
 * read through the declaring type name.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
    internal class GetPropertyTemplate : TemplateBase
    {
        public FieldIdentifierBase Member;
        public string DeclaringTypeCodingStyleName;
        public bool DontUseCompute;
        public string RecomputeModeAttribute;
        public GenerationField TargetField;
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
            // OutputField is declared for both static and instance members. WriteDeclareField
            // writes nothing if it is null.
            WriteDeclareField(OutputField);
            WriteLine(
$@"        protected override void OnAction()
        {{");
            if (!Member.IsStatic)
            {
                WriteLine($@"            var target = {TargetField.FieldName}.Value;");
                // A null reference-type target ends the action early and leaves OutputField
                // unchanged.
                if (!Member.DeclaringType.IsValueType)
                {
                    WriteLine(
$@"            if( target == null )
                return;
");
                }
            }
            var instance = Member.IsStatic ? DeclaringTypeCodingStyleName : "target";
            WriteLine($@"            {OutputField.FieldName}.SetValue({instance}.{Member.Name});
        }}");
        }
    }
}
