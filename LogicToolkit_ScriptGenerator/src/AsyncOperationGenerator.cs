/*
 * Turns a method member and its parameter data into code templates: AsyncOperationGenerator builds
 * a template that starts an async operation, and AwaitGenerator builds one that awaits a call and
 * may expose its result as an output port. Both read Member, Data, LocationInfo, ScriptDisplayInfo
 * and MemberIconKind from the ScriptGenerator base and copy them into template properties. The
 * target field is resolved first because its TypeName also fills DeclaringTypeCodingStyleName.
 * EvaluateMethodData is a further data record declared alongside them.
 */
using LogicToolkit.ScriptGenerator.Core;
using System;

namespace LogicToolkit.ScriptGenerator
{
    record struct AsyncOperationData(ParameterInfo[] Parameters, string AsyncOperationTypeName);

    record AsyncOperationGenerator : ScriptGenerator<AsyncOperationData>
    {
        protected override TemplateBase GetTemplate()
        {
            // The 'as' cast gives null when Member is not a MethodIdentifier, and that null goes
            // into the template unchanged.
            var methodIdentifier = Member as MethodIdentifier;
            var targetField = GetTargetField();
            return new AsyncOperationTemplate
            {
                ScriptName = ScriptName,
                MovedFrom = MovedFrom,
                MenuName = ScriptDisplayInfo.GetMenuName(Data.Parameters),
                Path = LocationInfo.AssetPath,
                Index = LocationInfo.Index,
                MemberIconKind = MemberIconKind,
                DeclaringTypeCodingStyleName = targetField.TypeName,
                DisplayName = ScriptDisplayInfo.GetDisplayName(),
                Member = methodIdentifier,
                TargetField = targetField,
                Parameters = ToParameters(Data.Parameters),
                AsyncOperationTypeName = Data.AsyncOperationTypeName,
            };
        }
    }

    record struct AwaitData(ParameterInfo[] Parameters, string ReturnTypeName);

    record AwaitGenerator : ScriptGenerator<AwaitData>
    {
        protected override TemplateBase GetTemplate()
        {
            var methodIdentifier = Member as MethodIdentifier;
            var returnTypeName = Data.ReturnTypeName;
            GenerationField returnField = null;
            // A return port is built only when a return type name is given. For example, "int"
            // gives field type OutputDataPort<int> named m_Return with default "new
            // OutputDataPort<int>()". A null or empty name leaves ReturnField null.
            if (!string.IsNullOrEmpty(returnTypeName))
            {
                var outputDataPort = $"OutputDataPort<{returnTypeName}>";
                returnField = new GenerationField
                {
                    TypeName = returnTypeName,
                    FieldTypeName = outputDataPort,
                    FieldName = "m_Return",
                    DefaultValue = $"new {outputDataPort}()",
                };
            }

            var targetField = GetTargetField();
            return new AwaitTemplate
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
                TargetField = targetField,
                Parameters = ToParameters(Data.Parameters),
                ReturnField = returnField
            };
        }
    }

    /// <summary>
    /// Carries a recompute-mode attribute string, a flag to skip compute, the parameters and a
    /// method operation string.
    /// </summary>
    record struct EvaluateMethodData(string RecomputeModeAttribute, 
                              bool DontUseCompute, 
                              ParameterInfo[] Parameters,
                              string MethodOp);
}
