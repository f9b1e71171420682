/*
 * Supplies the inner field for an evaluator drawer by wrapping the port-type property in a
 * PortField labelled with the drawer's preferred label.
 */
using LogicToolkit.Editors;
using PropertyDrawers;
using UnityEditor;
using UnityEngine.UIElements;

namespace Connectors
{
    internal sealed class PortFieldFactory : EvaluatorDrawer
    {
        protected override VisualElement CreateInnerField(SerializedProperty attributeProp, SerializedProperty portTypeProp)
        {
            var portField = new PortField(portTypeProp);
            portField.ConfigureField(preferredLabel, portTypeProp);
            return portField;
        }
    }
}
