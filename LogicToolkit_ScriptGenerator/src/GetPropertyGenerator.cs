/*
 * Turns a property or field member into a GetPropertyTemplate for script generation. GetTemplate
 * builds a single output data port field, named after the member, that carries the value. The rest
 * of the result is copied into the template from the base generator and from GetPropertyData.
 */
using System.Collections.Immutable;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis.Text;

namespace LogicToolkit.ScriptGenerator
{
    internal record GetPropertyGenerator : ScriptGenerator<GetPropertyData>
    {
        protected override TemplateBase GetTemplate()
        {
            GenerationField targetField = GetTargetField();

            // Outputs
            string outputTypeName = Data.OutputTypeName;
            // An output type "float" gives "OutputDataPort<float>" with the default value "new
            // OutputDataPort<float>()".
            string outputFieldTypeName = $"OutputDataPort<{outputTypeName}>";
            string memberName = Member.Name;
            string outputFieldName = GetParameterFieldName(memberName);

            var outputField = new GenerationField
            {
                TypeName = outputTypeName,
                FieldTypeName = outputFieldTypeName,
                FieldName = outputFieldName,
                DefaultValue = $"new {outputFieldTypeName}()"
            };

            return new GetPropertyTemplate
            {
                ScriptName = ScriptName,
                MovedFrom = MovedFrom,
                MenuName = ScriptDisplayInfo.GetMenuName(null),
                MemberIconKind = MemberIconKind,
                Path = LocationInfo.AssetPath,
                Index = LocationInfo.Index,
                Member = Member as FieldIdentifierBase,
                DeclaringTypeCodingStyleName = targetField.TypeName,
                DontUseCompute = Data.DontUseCompute,
                RecomputeModeAttribute = Data.RecomputeModeAttribute,
                TargetField = targetField,
                OutputField = outputField
            };
        }
    }
}
