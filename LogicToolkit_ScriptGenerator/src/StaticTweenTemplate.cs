/*
 * Emits a TweenComponentBase subclass for a static field or property. GetFromValue reads the
 * current value and SetValue assigns each new value, both through the declaring type name.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class StaticTweenTemplate : TemplateBase
    {
        public FieldIdentifierBase Member;
        public string DeclaringTypeCodingStyleName;
        public string MemberTypeName;

        protected override string GetBaseType() => $"TweenComponentBase<{MemberTypeName}>";

        protected override void OnGenerateMembers()
        {
            WriteLine(
$@"        protected override {MemberTypeName} GetFromValue()
        {{
            return {DeclaringTypeCodingStyleName}.{Member.Name};
        }}

        protected override void SetValue({MemberTypeName} value)
        {{
            {DeclaringTypeCodingStyleName}.{Member.Name} = value;
        }}");
        }
    }
}
