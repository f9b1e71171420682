/*
 * Builds the template for a generated script that evaluates a method. GetTemplate reads the
 * inherited member, target field, location and display info, adds the method-specific data, and
 * packs it all into an EvaluateMethodTemplate with an output port typed after the target field.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Immutable;
using System.Linq;
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
    internal record EvaluateMethodGenerator: ScriptGenerator<EvaluateMethodData>
    {
        protected override TemplateBase GetTemplate()
        {
            // The `as` cast gives null when Member is not a MethodIdentifier, and that null is
            // passed on as the template's Member.
            MethodIdentifier methodIdentifier = Member as MethodIdentifier;
            GenerationField targetField = GetTargetField();
            string outputFieldTypeName = targetField.TypeName;
            // For example, a target field of type float gives OutputDataPort<float>, and the
            // m_Output field then defaults to new OutputDataPort<float>().
            string outputFieldTypeString = $"OutputDataPort<{outputFieldTypeName}>";

            return new EvaluateMethodTemplate
            {
                ScriptName = ScriptName,
                MovedFrom = MovedFrom,
                MenuName = ScriptDisplayInfo.GetMenuName(Data.Parameters),
                MemberIconKind = MemberIconKind,
                Path = LocationInfo.AssetPath,
                Index = LocationInfo.Index,
                DeclaringTypeCodingStyleName = targetField.TypeName,
                DisplayName = ScriptDisplayInfo.GetDisplayName(),
                Member = methodIdentifier,
                DontUseCompute = Data.DontUseCompute,
                RecomputeModeAttribute = Data.RecomputeModeAttribute,
                TargetField = targetField,

                OutputField = new GenerationField
                {
                    TypeName = outputFieldTypeName,
                    FieldTypeName = outputFieldTypeString,
                    FieldName = "m_Output",
                    DefaultValue = $"new {outputFieldTypeString}()"
                },
                Parameters = ScriptGenerator.ToParameters(Data.Parameters),
                Operator = Data.MethodOp,
            };
        }
    }
}
