/*
 * Builds the template for a generated script that evaluates a property or field, copying the
 * inherited member, location, display info and recompute settings into an
 * EvaluatePropertyTemplate, with no parameters, operator or output field.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Immutable;
using System.Linq;
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
	internal record EvaluatePropertyGenerator : ScriptGenerator<EvaluatePropertyData>
	{
		protected override TemplateBase GetTemplate()
		{
			GenerationField targetField = GetTargetField();

			return new EvaluatePropertyTemplate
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
			};
		}
	}

    internal record struct EvaluatePropertyData(string RecomputeModeAttribute, bool DontUseCompute);
}
