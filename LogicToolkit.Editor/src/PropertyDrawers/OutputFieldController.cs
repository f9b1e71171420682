/*
 * Builds the editor row for one output-value argument. It reads the value type from the
 * InputFieldBase<> reference the argument holds, and draws that value with the field element
 * InputFieldElementUtility makes for the reference's runtime type.
 */
using System;

using LogicToolkit;
using LogicToolkit.Editors;

using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal class OutputFieldController : ArgumentElement<OutputValueItem, OutputDataPortWithType>
    {
        public OutputFieldController(int index, OutputValueItem item, Internal.ArgumentBase data)
            : base(index, item, data)
        {
        }

        protected override Type GetTargetType(OutputValueItem item)
        {
            var property = item.OutputProperty;
            var valueType = property.managedReferenceValue.GetType();
            // For a stored InputFieldBase<string> subtype this yields string.
            return TypeUtility.FindFirstGenericTypeArgument(valueType, typeof(InputFieldBase<>), true);
        }

        protected override VisualElement CreateValueElement(OutputValueItem item, string label)
        {
            var property = item.OutputProperty;
            var valueType = property.managedReferenceValue.GetType();
            // The element is chosen from the concrete runtime type of the stored reference, not
            // from the extracted value type.
            return InputFieldElementUtility.CreateElement(property, valueType, label);
        }
    }
}
