/*
 * Builds the generator for calling a method. It collects the method's parameters and works out its
 * return kind. For operator methods it also looks up an operator symbol from the method name.
 * Methods returning bool are routed to EvaluateMethodGenerator without a return type name. Void
 * methods and methods returning other types go to InvokeMethodGenerator.
 */
using System.Linq;
using System.Threading;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class InvokeMethodGeneratorBuilder : ScriptGeneratorBuilder
    {
        protected override GeneratorBase Build(CancellationToken token)
        {
            InvokeMethodScript invokeMethodScript = (InvokeMethodScript)Script;
            MemberIdentifier member = Script.Member;

            IMethodSymbol memberMethodSymbol = (IMethodSymbol)MemberSymbol!;
            bool isFieldPlacementBottom = false;
            ParameterInfo[] parameterInfos = GetParameters(CompilationContext, memberMethodSymbol, ref isFieldPlacementBottom).ToArray();

            bool returnsVoid = memberMethodSymbol.ReturnsVoid;
            bool isBool = false;
            string? returnType = null;
            string? op = null;
            // returnType stays null both for void methods and for bool methods, since neither
            // generator path needs a name in those cases.
            if (!returnsVoid)
            {
                // Determine return type name
                isBool = memberMethodSymbol.ReturnType.IsBoolean();
                if (!isBool)
                {
                    returnType = GetCodingStyleName(memberMethodSymbol.ReturnType);
                }
            }

            // op remains null for ordinary methods. Only user-defined or built-in operators get a
            // lookup through their metadata name.
            if (memberMethodSymbol.MethodKind is MethodKind.UserDefinedOperator or MethodKind.BuiltinOperator)
            {
                GeneratorUtility.TryGetOperator(memberMethodSymbol.Name, out op);
            }

            // Void methods are not bool, so they fall through to InvokeMethodData with a null
            // returnType. A method returning string, for example, arrives there with its formatted
            // type name.
            if (isBool)
            {
                EvaluateMethodData data = new
                (
                    GetRecomputeModeAttribute(CompilationContext, invokeMethodScript, DeclaringTypeSymbol, MemberSymbol),
                    invokeMethodScript.DontUseCompute,
                    parameterInfos,
                    op
                );
                EvaluateMethodGenerator generator = Create<EvaluateMethodGenerator, EvaluateMethodData>(data);
                return generator;
            }
            else
            {
                InvokeMethodData data = new
                (
                    GetRecomputeModeAttribute(CompilationContext, invokeMethodScript, DeclaringTypeSymbol, MemberSymbol),
                    invokeMethodScript.DontUseCompute,
                    parameterInfos,
                    op,
                    returnType
                );
                InvokeMethodGenerator generator = Create<InvokeMethodGenerator, InvokeMethodData>(data);
                return generator;
            }
        }
    }
}
