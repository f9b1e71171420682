/*
 * Draws an evaluator property by handing construction to EvaluatorElement, with CreateInnerField
 * as the callback that builds the header. Subclasses can override that callback to change the
 * header alone.
 */
using Controls;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal class EvaluatorDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            var element = new EvaluatorElement(property, CreateInnerField, fieldInfo);
            return element;
        }

        /// <summary>
        /// Gets the outer property and its header sub-property. The field is built from the header,
        /// but its tooltip is taken from the outer property.
        /// </summary>
        protected virtual VisualElement CreateInnerField(SerializedProperty property, SerializedProperty headerProperty)
        {
            PropertyField propertyField = PropertyFieldUtility.CreatePropertyField(headerProperty, false, preferredLabel);
            propertyField.AddManipulator(new TooltipSetter(property.tooltip));

            return propertyField;
        }
    }
}
