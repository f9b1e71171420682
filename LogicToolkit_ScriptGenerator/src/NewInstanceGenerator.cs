/*
 * Builds the template for a script that creates a new instance through a constructor. It uses the
 * shared values from the base generator, the constructor as the member, and the converted
 * parameters. It also adds an output port typed by the target type itself, which carries the
 * created value.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator;

record NewInstanceGenerator : ScriptGenerator<NewInstanceData>
{
    protected override TemplateBase? GetTemplate()
    {
        var constructor = Member as ConstructorIdentifier;

        string targetTypeName = TargetTypeName;
        string typeName = targetTypeName;
        // For example, TargetTypeName "Vector3" gives field type "OutputDataPort<Vector3>" and
        // default value "new OutputDataPort<Vector3>()".
        string fieldTypeName = "OutputDataPort<" + typeName + ">";

        var template = new NewInstanceTemplate
        {
            ScriptName = ScriptName,
            MovedFrom = MovedFrom,
            MenuName = ScriptDisplayInfo.GetMenuName(Data.Parameters),
            Path = LocationInfo.AssetPath,
            Index = LocationInfo.Index,
            DeclaringTypeCodingStyleName = targetTypeName,
            DisplayName = ScriptDisplayInfo.GetDisplayName(),
            MemberIconKind = MemberIconKind,
            Member = constructor!,
            DontUseCompute = Data.DontUseCompute,
            RecomputeModeAttribute = Data.RecomputeModeAttribute,
            OutputField = new GenerationField
            {
                TypeName = typeName,
                FieldTypeName = fieldTypeName,
                FieldName = "m_Output",
                DefaultValue = "new " + fieldTypeName + "()"
            },
            Parameters = ToParameters(Data.Parameters)
        };

        return template;
    }
}
