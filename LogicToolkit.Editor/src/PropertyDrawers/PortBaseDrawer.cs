/*
 * Registered for PortBase and its subclasses. Each such property is drawn as a PortField built
 * from the property and configured with the preferred label.
 */
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    [CustomPropertyDrawer(typeof(PortBase), true)]
    internal sealed class PortBaseDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            var portField = new PortField(property);
            portField.ConfigureField(preferredLabel, property);

            return portField;
        }
    }
}
