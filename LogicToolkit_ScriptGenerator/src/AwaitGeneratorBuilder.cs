using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace LogicToolkit.ScriptGenerator
{
    /// <summary>
    /// Picks between the async-operation and the await generator, or returns only a not-awaitable
    /// diagnostic when neither applies.
    /// </summary>
    internal class AwaitGeneratorBuilder : ScriptGeneratorBuilder
    {
        protected override GeneratorBase Build(CancellationToken token)
        {
            AwaitScript? awaitScript = Script as AwaitScript;
            MemberIdentifier member = Script.Member;

            // SCENARIOS:
            // - awaitScript.Member is a property where Type is awaitable
            // - awaitScript.Member is a method where ReturnType is awaitable
            // - awaitScript.Member is an INVALID method where ReturnsVoid is true (other combinations are valid for async)
            IMethodSymbol methodSymbol = (MemberSymbol as IMethodSymbol)!;
            // This check comes first because the type that IsAsyncOperation accepts may also pass
            // IsAwaitableType, and it must take the async-operation path.
            bool opAsync = this.CompilationContext.IsAsyncOperation(methodSymbol.ReturnType);
            bool isFieldPlacementBottom = false;
            if (opAsync)
            {
                // Value propaged connections are awaitable as well, so only return true when the type is a UnityEngine.AsyncOperation
                ParameterInfo[] parameters = GetParameters(CompilationContext, methodSymbol, ref isFieldPlacementBottom).ToArray();
                // Only the parameters and the return type name are passed here; no awaited result
                // type is extracted.
                AsyncOperationData data = new(parameters, GetCodingStyleName(methodSymbol.ReturnType));
                AsyncOperationGenerator generator = Create<AsyncOperationGenerator, AsyncOperationData>(data);
                return generator;
            }
            else if (this.CompilationContext.IsAwaitableType(methodSymbol.ReturnType, out ITypeSymbol? typeArgSymbol) ||
                     (methodSymbol.ReturnsVoid && IsMethodAsync(methodSymbol)))
            {
                // Stays null for async void methods and for awaitables without a result, so the
                // generator emits no output value.
                string? returnType = null;
                // typeArgSymbol can also be SpecialType.System_Void or SpecialType.System_InvalidType ... in this
                // cases we should expect that ReturnsVoid is true instead.
                if (typeArgSymbol is not null && typeArgSymbol.SpecialType != SpecialType.System_Void)
                {
                    returnType = GetCodingStyleName(typeArgSymbol);
                }
                ParameterInfo[] parameters = GetParameters(CompilationContext, methodSymbol, ref isFieldPlacementBottom).ToArray();
                AwaitData data = new(parameters, returnType);
                AwaitGenerator generator = Create<AwaitGenerator, AwaitData>(data);
                return generator;
            }
            else
            {
                // The existing diagnostics (null when there were none) are copied so the
                // not-awaitable entry is added without changing the builder's own collection.
                List<DiagnosticInfo> diagnosticInfos = new(DiagnosticInfos ?? new DiagnosticInfo[0]);
                diagnosticInfos.Add(new NotAwaitableDiagnosticInfo(DeclaringTypeShortName, member.Name));
                return new GeneratorBase
                {
                    LocationInfo = LocationInfo,
                    DiagnosticInfos = diagnosticInfos.ToArray()
                };
            }
        }

        /// <summary>
        /// Checks whether the given Method is async by checking the modifiers of the underlying syntax node.
        /// Note that non-async methods can return an awaitable...
        /// </summary>
        private static bool IsMethodAsync(IMethodSymbol? methodSymbol)
        {
            // Checks the first declaring syntax only; symbols with no source, such as metadata
            // methods, have no syntax and yield false.
            if (methodSymbol is null)
                return false;
            SyntaxNode? node = methodSymbol.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
            return node is MethodDeclarationSyntax m && m.Modifiers.Any(SyntaxKind.AsyncKeyword);
        }
    }
}
