/*
 * Emits a TweenComponent subclass for an instance field or property. The generic arguments name
 * the target type, the input field type and the member type. The two overrides read and write the
 * member on the target that is passed to them.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
    internal class TweenTemplate : TemplateBase
    {
        public FieldIdentifierBase Member;
        public string DeclaringTypeCodingStyleName;
        public string InputFieldTypeName;
        public string MemberTypeName;

        protected override string GetBaseType() => $"TweenComponent<{DeclaringTypeCodingStyleName}, {InputFieldTypeName}, {MemberTypeName}>";

        protected override void OnGenerateMembers()
        {
            WriteLine(
$@"        protected override {MemberTypeName} GetFromValue({DeclaringTypeCodingStyleName} target)
        {{
            return target.{Member.Name};
        }}

        protected override void SetValue({DeclaringTypeCodingStyleName} target, {MemberTypeName} value)
        {{
            target.{Member.Name} = value;
        }}");
        }
    }
}
