/*
 * Builds the generator for reading a field or property. The member's declared type decides between
 * two generators. Bool-typed members go to EvaluatePropertyGenerator, which receives only the
 * recompute mode and the DontUseCompute flag. Every other type goes to GetPropertyGenerator, which
 * receives the same two values plus the output type name, formatted by GetCodingStyleName.
 */
using System.Threading;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class GetPropertyGeneratorBuilder : ScriptGeneratorBuilder
    {
        protected override GeneratorBase Build(CancellationToken token)
        {
            GetPropertyScript getPropertyScript = (Script as GetPropertyScript)!;
            MemberIdentifier member = Script.Member;

            ITypeSymbol? typeSymbol = null;

            // SCENARIOS:
            // - getPropertyScript.Member is a field
            // - getPropertyScript.Member is a property
            if (MemberSymbol is IFieldSymbol fieldSymbol)
            {
                typeSymbol = fieldSymbol.Type;
            }
            else if (MemberSymbol is IPropertySymbol propertySymbol)
            {
                typeSymbol = propertySymbol.Type;
            }

            // Only fields and properties set typeSymbol above. The bool check is the single point
            // that chooses which generator and data shape are used.
            bool isBool = typeSymbol!.IsBoolean();
            if (isBool)
            {
                // we don't need to communciate the actual member, as this is bool typed
                EvaluatePropertyData data = new
                (
                    GetRecomputeModeAttribute(CompilationContext, getPropertyScript, DeclaringTypeSymbol, MemberSymbol),
                    getPropertyScript.DontUseCompute
                );
                EvaluatePropertyGenerator generator = Create<EvaluatePropertyGenerator, EvaluatePropertyData>(data);
                return generator;
            }
            else
            {
                // determine output type of property
                string outputTypeName = GetCodingStyleName(typeSymbol);

                // Argument order matters here: recompute mode first, then DontUseCompute, then the
                // output type name. For an int property, for example, the type name comes from
                // GetCodingStyleName and is passed last.
                GetPropertyData data = new
                (
                    GetRecomputeModeAttribute(CompilationContext, getPropertyScript, DeclaringTypeSymbol, MemberSymbol),
                    getPropertyScript.DontUseCompute,
                    outputTypeName
                );
                GetPropertyGenerator generator = Create<GetPropertyGenerator, GetPropertyData>(data);
                return generator;
            }
        }
    }
}
