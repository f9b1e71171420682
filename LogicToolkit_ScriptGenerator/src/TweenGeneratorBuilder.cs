/*
 * Builds a tween generator for a field or property. Its only payload is the fully qualified name
 * of the member's type. Static members get a StaticTweenGenerator and instance members a
 * TweenGenerator, and Create fills the shared fields of both the same way.
 */
using System;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class TweenGeneratorBuilder : ScriptGeneratorBuilder
    {
        protected override GeneratorBase Build(System.Threading.CancellationToken token)
        {
            var script = Script as TweenScript;
            var member = Script.Member;
            // Stays null when the member is neither a field nor a property, and is passed to
            // GetCodingStyleName as is.
            ITypeSymbol memberType = null;
            IFieldSymbol fieldSymbol = MemberSymbol as IFieldSymbol;

            if (fieldSymbol != null)
            {
                memberType = fieldSymbol.Type;
            }
            else
            {
                if (MemberSymbol is IPropertySymbol propertySymbol)
                {
                    memberType = propertySymbol.Type;
                }
            }

            // Only the member's static-ness picks the generator class; the payload string is the
            // same in both branches.
            bool isStatic = MemberSymbol.IsStatic;
            string codingStyleName = GetCodingStyleName(memberType);

            if (isStatic)
            {
                var generator = Create<StaticTweenGenerator, string>(codingStyleName);
                return generator;
            }
            else
            {
                var dataGenerator = Create<TweenGenerator, string>(codingStyleName);
                return dataGenerator;
            }
        }
    }
}
