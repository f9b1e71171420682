/*
 * Builds the editor row for one input-port argument. It works out the value type the argument's
 * port currently holds and draws that port with a PortField.
 */
using System;

using LogicToolkit;
using LogicToolkit.Editors;

using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal class InputPortController : ArgumentElement<InputPortItem, InputDataPortWithType>
    {
        public InputPortController(int index, InputPortItem item, Internal.ArgumentBase data)
            : base(index, item, data)
        {
            // The row grows to take the free space and aligns to the end of its parent's cross
            // axis.
            style.flexGrow = 1;
            style.alignSelf = Align.FlexEnd;
        }

        protected override Type GetTargetType(InputPortItem item)
        {
            var property = item.InputProperty;
            // The stored reference must be non-null, because its runtime type is read here.
            var valueType = property.managedReferenceValue.GetType();
            // TypeUtility picks the first generic argument matched against OutputDataPort<>; for a
            // stored OutputDataPort<float> the result is float.
            return TypeUtility.FindFirstGenericTypeArgument(valueType, typeof(OutputDataPort<>), true);
        }

        protected override VisualElement CreateValueElement(InputPortItem item, string label)
        {
            var property = item.InputProperty;
            return new PortField(property, label);
        }
    }
}
