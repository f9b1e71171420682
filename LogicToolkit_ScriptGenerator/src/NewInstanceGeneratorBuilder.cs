/*
 * Builds the generator for creating an instance. It reads the parameters of the member as a method
 * symbol, such as a constructor. These are combined with the script's recompute mode and
 * DontUseCompute flag into NewInstanceData, which Create turns into a NewInstanceGenerator.
 */
using System.Linq;
using System.Threading;
using LogicToolkit.ScriptGenerator.Core;

namespace LogicToolkit.ScriptGenerator
{
    internal class NewInstanceGeneratorBuilder : ScriptGeneratorBuilder
    {
        protected override GeneratorBase Build(CancellationToken token)
        {
            NewInstanceScript newInstanceScript = (Script as NewInstanceScript)!;
            MemberIdentifier member = Script.Member;

            bool isFieldPlacementBottom = false;
            // The member symbol is converted with "as", so any symbol that is not a method reaches
            // GetParameters as null.
            ParameterInfo[] parameterInfos = GetParameters(CompilationContext, MemberSymbol as Microsoft.CodeAnalysis.IMethodSymbol, ref isFieldPlacementBottom).ToArray();

            NewInstanceData data = new
            (
                GetRecomputeModeAttribute(CompilationContext, newInstanceScript, DeclaringTypeSymbol, MemberSymbol),
                newInstanceScript.DontUseCompute,
                parameterInfos
            );
            NewInstanceGenerator generator = Create<NewInstanceGenerator, NewInstanceData>(data);
            return generator;
        }
    }
}
