/*
 * Models a pointer type: IsPointer is true, the type is marked public, and '*' follows the
 * element's name and label.
 */
using System;
using System.Reflection;
using Reflection;

namespace Connectors
{
    [Serializable]
    class PointerTypeModel : ElementTypeBase
    {
        public override bool IsPointer() => true;

        public PointerTypeModel(ReflectedType elementType) : base(elementType)
        {
            attributeFlags = TypeAttributes.Public;
        }

        protected override void AppendSuffix(System.Text.StringBuilder builder)
        {
            builder.Append('*');
        }
    }
}
