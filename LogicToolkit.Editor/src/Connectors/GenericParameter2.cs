using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using LogicToolkit.Editors;
using Metadata;

namespace Connectors
{
    /// <summary>
    /// Models an open generic parameter. It has a name and a position but no full or
    /// assembly-qualified name, and it always counts as containing generic parameters.
    /// </summary>
    [Serializable]
    internal class GenericParameterModel : TypeModel, INameProvider
    {
        private string _this_name;
        [SpecialName]
        public override string Name() => _this_name;

        [SpecialName]
        public override string FullName() => null;

        [SpecialName]
        public override string AssemblyQualifiedName() => null;

        [SpecialName]
        string INameProvider.Label() => Name();

        internal int position;
        [SpecialName]
        public override int GenericParameterPosition() => position;

        internal GenericParameterAttributes genericAttributes;
        [SpecialName]
        public override GenericParameterAttributes GenericParameterFlags() => genericAttributes;

        internal GenericParameterType parameterKind;
        
        [SpecialName]
        public override bool IsGenericTypeParameter() => parameterKind == GenericParameterType.Type;
        
        /// <summary>
        /// Method-level parameters report through IsGenericMethodParameter, type-level ones
        /// through IsGenericTypeParameter; any other kind answers false to both.
        /// </summary>
        [SpecialName]
        public override bool IsGenericMethodParameter() => parameterKind == GenericParameterType.Method;

        [SpecialName]
        public override bool ContainsGenericParameters() => true;
        [SpecialName]
        public override string Namespace() 
        {
            // A parameter with no declaring type, or one declared on a nested type, has no
            // namespace, which keeps it in line with how SubstitutedType names nested types.
            if (DeclaringType() == null || DeclaringType().IsNested())
                return null;
            else
                return DeclaringType().Namespace();
        }
        public GenericParameterModel(string name)
        {
            _this_name = name;
            attributeFlags = TypeAttributes.Public;
        }
    }
}
