/*
 * Property drawer for SerializableType fields; it builds a SerializableTypeField bound to the
 * property, with a base type taken from a ValueTypeAttribute on the field.
 */
using System;
using System.Reflection;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine.UIElements;

namespace Metadata
{
    [CustomPropertyDrawer(typeof(SerializableType))]
    internal class SerializableTypeDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            var baseTypeAtt = fieldInfo.GetCustomAttribute<ValueTypeAttribute>();

            // Without the attribute, BaseType stays null.
            var field = new SerializableTypeField
                        {
                            BaseType = baseTypeAtt?.ValueType
                        };
            field.ConfigureField(preferredLabel, property);
            return field;
        }
    }
}
