/*
 * Both drawers build a VariableField labelled with the property's localized display name. The
 * generic drawer covers VariableReference<T> and its subclasses, and it also sets the field's
 * declared value type.
 */
using System;
using LogicToolkit;
using LogicToolkit.Editors.Extensions;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    [CustomPropertyDrawer(typeof(VariableReference))]
    internal class VariableReferenceDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            return new VariableField(property, property.GetLocalizedDisplayName(), null);
        }
    }

    [CustomPropertyDrawer(typeof(VariableReference<>), true)]
    internal class GenericVariableReferenceDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            Type type;
            // A managed reference may hold a derived type, so its concrete type is read from the
            // stored type name. Otherwise the field's declared type is used, unwrapped to its
            // element type for arrays and lists.
            if (property.propertyType == SerializedPropertyType.ManagedReference)
            {
                ScriptAttributeUtilityBridge.GetTypeFromManagedReferenceFullTypeName(property.managedReferenceFullTypename, out type);
            }
            else
            {
                type = fieldInfo.FieldType;
                if (Core.SerializableTypes.IsSupportedCollection(type))
                {
                    type = TypeUtility.GetArrayOrListElementType(type);
                }
            }

            // Finds the VariableReference<> form of the type and takes its first type argument.
            // For a List<VariableReference<float>> field this resolves VariableReference<float>
            // and yields float.
            Type valueType = TypeUtility.FindFirstGenericTypeArgument(type, typeof(VariableReference<>), true);
            var field = new VariableField(property, property.GetLocalizedDisplayName(), null);
            field.SetDeclaredType(valueType);
            return field;
        }
    }
}
