/*
 * Turns one method parameter into the source text for a generated call, choosing by RefKind from
 * the parameter's backing field. It yields an optional local declaration and the argument
 * expression.
 */
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator;

public class GenerationParameter
{
    public GenerationField ParameterField;
    public RefKind RefKind;
    public bool IsCancellationToken;

    public string LocalVariableDeclarationStatement
    {
        get
        {
            // By-value and out parameters need no local before the call, because out declares its
            // variable inline in ArgumentStatement.
            if (RefKind == RefKind.Out || RefKind == RefKind.None)
                return null;

            string s = $"{ParameterField.TypeName} {ParameterField.FieldName}";

            switch (RefKind)
            {
                case RefKind.In:
                    s += $" = this.{ParameterField.FieldName}.Value";
                    break;
                case RefKind.Ref:
                    s += $" = this.{ParameterField.FieldName}.GetValue()";
                    break;
            }

            s += ";";

            return s;
        }
    }
    public string ArgumentStatement
    {
        get
        {
            switch (RefKind)
            {
                case RefKind.Out:
                    // For example, this yields "out int result".
                    return "out " + ParameterField.TypeName + " " + ParameterField.FieldName;
                case RefKind.Ref:
                    // Ref and in pass the local named after the field, so
                    // LocalVariableDeclarationStatement must be emitted before the call.
                    return $"ref {ParameterField.FieldName}";
                case RefKind.In:
                    return $"in {ParameterField.FieldName}";
            }

            // Assume it is input
            return $"this.{ParameterField.FieldName}.Value";
        }
    }
}
