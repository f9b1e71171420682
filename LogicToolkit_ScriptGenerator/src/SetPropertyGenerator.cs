/*
 * Builds the template for a script that assigns a value to a member of a target. It combines three
 * fields. The target input field comes from the base helpers. The value input field takes its type
 * from Data and its name from the member name. An output port of the target type is added only
 * when Data marks a compute component.
 */
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator;

record struct SetPropertyData(
    string RecomputeModeAttribute,
    bool DontUseCompute,
    bool IsComputeComponent,
    TypeKind FieldTypeKind,
    string FieldTypeName);

record SetPropertyGenerator : ScriptGenerator<SetPropertyData>
{
    protected override TemplateBase? GetTemplate()
    {
        GenerationField targetField = GetTargetField();
        GenerationField? outputField = null;

        // Without IsComputeComponent, outputField stays null and the template gets no output port.
        if (Data.IsComputeComponent)
        {
            string computeTypeName = targetField.TypeName;
            string computeFieldTypeName = "OutputDataPort<" + computeTypeName + ">";
            outputField = new GenerationField
            {
                TypeName = computeTypeName,
                FieldTypeName = computeFieldTypeName,
                FieldName = "m_Output",
                DefaultValue = "new " + computeFieldTypeName + "()"
            };
        }

        string fieldTypeName = Data.FieldTypeName;
        // For example, FieldTypeKind Quaternion gives "InputQuaternion" whatever FieldTypeName
        // holds, so TypeName below keeps the real value type.
        string inputFieldTypeName = GetInputFieldName(fieldTypeName, Data.FieldTypeKind);
        var valueField = new GenerationField
        {
            TypeName = fieldTypeName,
            FieldTypeName = inputFieldTypeName,
            FieldName = GetParameterFieldName(Member.Name),
            DefaultValue = "new " + inputFieldTypeName + "()"
        };

        var template = new SetPropertyTemplate
        {
            ScriptName = ScriptName,
            MovedFrom = MovedFrom,
            MenuName = ScriptDisplayInfo.GetMenuName(),
            MemberIconKind = MemberIconKind,
            Path = LocationInfo.AssetPath,
            Index = LocationInfo.Index,
            Member = (Member as FieldIdentifierBase)!,
            DeclaringTypeCodingStyleName = targetField.TypeName,
            DontUseCompute = Data.DontUseCompute,
            RecomputeModeAttribute = Data.RecomputeModeAttribute,
            TargetField = targetField,
            ValueField = valueField,
            OutputField = outputField
        };

        return template;
    }
}
