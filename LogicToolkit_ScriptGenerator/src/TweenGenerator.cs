/*
 * Builds a TweenTemplate from the shared generator values and uses the string Data as the member's
 * type name.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator;

record TweenGenerator : ScriptGenerator<string>
{
    protected override TemplateBase GetTemplate()
    {
        var template = new TweenTemplate
        {
            ScriptName = ScriptName,
            MovedFrom = MovedFrom,
            MenuName = ScriptDisplayInfo.GetMenuName(),
            MemberIconKind = MemberIconKind,
            Path = LocationInfo.AssetPath,
            Index = LocationInfo.Index,
            Member = (Member as FieldIdentifierBase)!,
            DeclaringTypeCodingStyleName = TargetTypeName,
            InputFieldTypeName = GetTargetInputFieldTypeName(),
            MemberTypeName = Data
        };

        return template;
    }
}
