/*
 * Holds what is known about one method parameter and turns it into the field description the
 * templates use to declare and fill that parameter's port.
 */
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

internal record struct ParameterInfo(
    string TypeName, string DisplayTypeName, TypeKind TypeKind, string Name,
    RefKind RefKind, bool IsParams, bool IsCancellationToken, bool IsFieldPlacementBottom)
{
    public GenerationParameter ToGenerationParameter()
    {
        // For example, an out int parameter gets "OutputDataPort<int>" with default "new
        // OutputDataPort<int>()", while a ref parameter wraps the plain input field type in
        // RefArgument.
        string fieldTypeName = RefKind switch
        {
            RefKind.Ref => $"RefArgument<{TypeName}, {ScriptGenerator.GetInputFieldName(TypeName, TypeKind)}>",
            RefKind.Out => $"OutputDataPort<{TypeName}>",
            _ => ScriptGenerator.GetInputFieldName(TypeName, TypeKind),
        };

        return new()
        {
            RefKind = RefKind,
            ParameterField = new()
            {
                TypeName = TypeName,
                FieldTypeName = fieldTypeName,
                FieldName = ScriptGenerator.GetParameterFieldName(Name),
                DefaultValue = "new " + fieldTypeName + "()",
                IsFieldPlacementBottom = IsFieldPlacementBottom
            },
            IsCancellationToken = IsCancellationToken
        };
    }
}
