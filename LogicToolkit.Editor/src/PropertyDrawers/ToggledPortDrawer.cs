/*
 * Draws a property as a row of two parts, each bound to a sub-property found by a string-table
 * name. A bool value input takes the free width, and a port field sits in a plain wrapper element
 * after it.
 */
using Connectors;
using Localization;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal class ToggledPortDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            var root = new VisualElement
            {
                style =
                {
                    flexGrow = 1,
                    flexDirection = FlexDirection.Row
                }
            };

            // typeof(bool) sets the value type the input element edits. flexGrow 1 lets it absorb
            // the row's spare width next to the port.
            var toggle = new InputFieldValueElement(property.FindPropertyRelative(StringTable.GetString162()), typeof(bool), null, null)
            {
                style =
                {
                    flexGrow = 1
                }
            };
            root.Add(toggle);

            var portProperty = property.FindPropertyRelative(StringTable.GetString159());
            var propertyElement = new VisualElement();
            root.Add(propertyElement);

            var portField = new PortField(portProperty);
            // The port is configured with a null label.
            portField.ConfigureField(null, portProperty);
            propertyElement.Add(portField);

            return root;
        }
    }
}
