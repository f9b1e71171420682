/*
 * Builds a StaticTweenTemplate from the shared generator values and passes the string Data through
 * as the member's type name. Unlike the instance tween, it sets no input field type for a target.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator;

record StaticTweenGenerator : ScriptGenerator<string>
{
    protected override TemplateBase GetTemplate()
    {
        var template = new StaticTweenTemplate
        {
            ScriptName = ScriptName,
            MovedFrom = MovedFrom,
            MenuName = ScriptDisplayInfo.GetMenuName(),
            MemberIconKind = MemberIconKind,
            Path = LocationInfo.AssetPath,
            Index = LocationInfo.Index,
            Member = (Member as FieldIdentifierBase)!,
            DeclaringTypeCodingStyleName = TargetTypeName,
            MemberTypeName = Data
        };

        return template;
    }
}
