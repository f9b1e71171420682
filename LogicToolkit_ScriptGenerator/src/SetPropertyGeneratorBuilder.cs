/*
 * Builds a setter generator. It takes the assigned member's type from the field or property symbol
 * and works out the recompute-mode attribute text and a fixed-dirty flag. These are packed with
 * the type's kind and fully qualified name into SetPropertyData, and Create adds the shared
 * generator fields.
 */
using System;
using LogicToolkit.ScriptGenerator.Core;
using Microsoft.CodeAnalysis;

namespace LogicToolkit.ScriptGenerator
{
    internal class SetPropertyGeneratorBuilder : ScriptGeneratorBuilder
    {
        protected override GeneratorBase Build(System.Threading.CancellationToken token)
        {
            var script = Script as SetPropertyScript;
            

            var member = Script.Member;
            // Stays null when the member is neither a field nor a property.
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

            TypeKind typeKind = CompilationContext.GetTypeKind(memberType);
            string codingStyleName = GetCodingStyleName(memberType); 
            // Assigning an instance member of a value type sets the flag; unlike IsFixedDirty,
            // immutability is not consulted here.
            bool isFixedDirty = (!MemberSymbol.IsStatic && IsValueType);
            var data = new SetPropertyData(GetRecomputeModeAttribute(CompilationContext, script, DeclaringTypeSymbol, MemberSymbol), script.DontUseCompute, isFixedDirty, typeKind, codingStyleName);
            var propertySetter = Create<SetPropertyGenerator, SetPropertyData>(data);
            return propertySetter;
        }
    }
}
