/*
 * Draws an output signal port in the inspector as a PortField. An enum icon field for the port's
 * expiration value is placed inside the port field's input area. The drawer only passes the
 * property and its preferred label to that composite element.
 */
using LogicToolkit.Editors;
using LogicToolkit.StateMachines;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Controls
{
    internal class SignalExpirationField : VisualElement
    {
        public SignalExpirationField(SerializedProperty property, string label)
        {
            var portField = new PortField(property);
            portField.ConfigureField(label, property);

            var field = new EnumIconField<SignalExpiration>();
            // Bound to the expiration sub-property, so picking an icon writes to that serialized
            // value.
            field.BindProperty(property.FindPropertyRelative(OutputSignalPort.Property_Expiration));

            portField.VisualInput.Add(field);

            Add(portField);
        }
    }

    [CustomPropertyDrawer(typeof(OutputSignalPort))]
    internal class OutputSignalPortDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            return new SignalExpirationField(property, preferredLabel);
        }
    }
}
