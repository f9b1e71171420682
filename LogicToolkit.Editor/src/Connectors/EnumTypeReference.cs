using System;
using Reflection;

namespace Connectors
{
    /// <summary>
    /// These properties read their own flags instead of the ones on TypeModel. IsTypeDefinition
    /// is always true here.
    /// </summary>
    [Serializable]
    internal class EnumTypeReference : ReferencedType
    {
        internal bool primitiveFlag;
        internal bool enumFlag;
        [UnityEngine.SerializeReference] internal ReflectedType _EnumUnderlyingType;
        internal bool genericDefinitionFlag;

        public override bool IsPrimitive() => primitiveFlag;

        public override bool IsEnum() => enumFlag;

        public override ReflectedType EnumUnderlyingType()
        {
            return _EnumUnderlyingType;
        }

        public override bool IsTypeDefinition() => true;

        public override bool IsGenericTypeDefinition() => genericDefinitionFlag;
        public override bool IsGenericType() => IsGenericTypeDefinition();

        /// <summary>
        /// When genericDefinitionFlag is set, the generic type definition is this same instance. A
        /// caller that walks generic type definitions must stop here, or it will loop forever.
        /// </summary>
        public override ReflectedType GenericTypeDefinition() => genericDefinitionFlag ? this : null;
        public override bool ContainsGenericParameters() => genericDefinitionFlag;

        public EnumTypeReference(string name, string space) : base(name, space)
        {
        }
    }
}
