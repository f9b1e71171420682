/*
 * Builds the InvokeMethodTemplate that describes a generated script for calling a method.
 * GetTemplate takes the target field from the base generator, adds an output port typed like that
 * target, and adds a return port only when Data gives a return type name. The parameters, menu
 * name, recompute settings and operator come from Data.
 */
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

internal record struct InvokeMethodData (
    string RecomputeModeAttribute,
    bool DontUseCompute,
    ParameterInfo[] Parameters,
    string MethodOp,
    string ReturnTypeName
);

internal record InvokeMethodGenerator : ScriptGenerator<InvokeMethodData>
{
    protected override TemplateBase GetTemplate()
    {
        // When Member is not a MethodIdentifier, this is null and is passed to the template as
        // null.
        MethodIdentifier? member = Member as MethodIdentifier;
        GenerationField targetField = GetTargetField();
        string inputTypeName = targetField.TypeName;
        // The output port has the target's type, so a target type Foo gives OutputDataPort<Foo>.
        string inputPortTypeName = $"OutputDataPort<{inputTypeName}>";
        string returnType = Data.ReturnTypeName;

        GenerationField? returnField = null;
        // A null or empty ReturnTypeName leaves returnField null, so the template gets no m_Return
        // port.
        if (!string.IsNullOrEmpty(returnType))
        {
            string returnPortType = $"OutputDataPort<{returnType}>";
            returnField = new GenerationField
            {
                TypeName = returnType,
                FieldTypeName = returnPortType,
                FieldName = "m_Return",
                DefaultValue = $"new {returnPortType}()"
            };
        }
        
        return new InvokeMethodTemplate
        {
            ScriptName = ScriptName,
            MenuName = ScriptDisplayInfo.GetMenuName(Data.Parameters),
            MovedFrom = MovedFrom,
            MemberIconKind = MemberIconKind,
            Path = LocationInfo.AssetPath,
            Index = LocationInfo.Index,
            DeclaringTypeCodingStyleName = targetField.TypeName,
            DisplayName = ScriptDisplayInfo.GetDisplayName(),
            Member = member,
            DontUseCompute = Data.DontUseCompute,
            RecomputeModeAttribute = Data.RecomputeModeAttribute,
            TargetField = targetField,
            OutputField = new GenerationField
            {
                TypeName = inputTypeName,
                FieldTypeName = inputPortTypeName,
                FieldName = "m_Output",
                DefaultValue = $"new {inputPortTypeName}()"
            },
            Parameters = ScriptGenerator.ToParameters(Data.Parameters),
            ReturnField = returnField,
            Operator = Data.MethodOp
        };
    }
}
