/*
 * Draws a RefArgument as one row with a value input and a port field, each bound to a sub-property
 * found by a string-table name. The value input's type is the second generic argument of the
 * field's type. For array or list fields, that type is taken from the element type.
 */
using System;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    [CustomPropertyDrawer(typeof(RefArgument<,>), true)]
    internal class RefArgumentDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            SerializedProperty valueProperty = property.FindPropertyRelative(StringTable.GetString128());
            SerializedProperty portProperty = property.FindPropertyRelative(StringTable.GetString130());

            Type fieldType = fieldInfo.FieldType;
            // For array or list fields Unity calls the drawer per element, so the element type is
            // what carries the generic arguments.
            if (Core.SerializableTypes.IsSupportedCollection(fieldType))
                fieldType = TypeUtility.GetArrayOrListElementType(fieldType);
            VisualElement container = new() { style = { flexDirection = FlexDirection.Row, flexGrow = 1, flexShrink = 0 } };

            // Index 1 picks the second type argument. For a field of RefArgument<A, B>, the value
            // input is created for B.
            Type type = fieldType.GetGenericArguments()[1];
            var valueField = InputFieldElementUtility.CreateElement(valueProperty, type, preferredLabel);
            valueField.ConfigureField(preferredLabel, valueProperty);
            container.Add(valueField);

            // The port gets a string-table label, not the preferred label. alignSelf Auto makes it
            // follow the row's alignItems.
            var portField = new PortField(portProperty, StringTable.GetString0()) { style = { alignSelf = StyleKeyword.Auto } };
            portField.ConfigureField(StringTable.GetString0(), portProperty);
            container.Add(portField);

            return container;
        }
    }
}
