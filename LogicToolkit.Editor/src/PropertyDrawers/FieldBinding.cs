using Controls;
using Reflection;

namespace PropertyDrawers
{
    /// <summary>
    /// Immutable description of one field that bundles its type, group info, optional flag and
    /// reflection descriptor. It also holds a handler instance when some FieldBindingBase type
    /// carries a NodeEditorAttribute for the field type.
    /// </summary>
    internal readonly struct FieldBinding
    {
        public readonly System.Type FieldType;
        public readonly FieldGroupInfo FieldInfo;
        public readonly bool IsOptional;
        public readonly FieldBindingBase Handler;
        internal readonly global::Reflection.FieldBinding Descriptor;
        
        public FieldBinding(System.Type fieldType, FieldGroupInfo fieldInfo, bool isOptional)
        {
            FieldType = fieldType;
            FieldInfo = fieldInfo;
            IsOptional = isOptional;

            Descriptor = global::Reflection.FieldBinding.GetBinding(fieldInfo.Field);
            // Looks up the handler type by the field's type. A null result leaves Handler null, so
            // callers must check it.
            System.Type handlerType = TypeAttributeCache<NodeEditorAttribute, FieldBindingBase>.GetAttributedType(fieldType);
            if (handlerType != null)
            {
                Handler = System.Activator.CreateInstance(handlerType) as FieldBindingBase;
                // Each binding gets a new handler instance that points at this field's descriptor.
                Handler.Owner = Descriptor;
            }
            else
            {
                Handler = null;
            }
        }
    }
}
