/*
 * Draws float and integer constants as sliders limited by ConstantRangeAttribute, with an input
 * field beside the slider and the binding set from the property path. Other property types get an
 * error label.
 */
using LogicToolkit;
using LogicToolkit.Editors;
using Localization;
using UnityEditor;
using UnityEngine.UIElements;

namespace Reflection
{
    [ConstantDrawer(typeof(ConstantRangeAttribute))]
    internal sealed class ConstantRangeDrawer : ConstantPropertyDrawer
    {
        private static string s_InvalidTypeMessage = L10n.Tr(StringTable.GetString553());

        public override VisualElement CreateElement(SerializedProperty property, string label, string tooltip)
        {
            ConstantRangeAttribute rangeAttribute = (ConstantRangeAttribute)Attribute;
            if (property.propertyType == SerializedPropertyType.Float)
            {
                Slider slider = new Slider(label, rangeAttribute.Min, rangeAttribute.Max, SliderDirection.Horizontal, 0f);
                slider.labelElement.tooltip = tooltip;
                slider.AddToClassList(BaseField<float>.alignedFieldUssClassName);
                slider.bindingPath = property.propertyPath;
                slider.showInputField = true;
                return slider;
            }
            else if (property.propertyType == SerializedPropertyType.Integer)
            {
                // Min and Max are truncated to int, so a range of 0.5 to 10.9 becomes 0 to 10.
                SliderInt slider = new SliderInt(label, (int)rangeAttribute.Min, (int)rangeAttribute.Max, SliderDirection.Horizontal, 0f);
                slider.labelElement.tooltip = tooltip;
                slider.AddToClassList(BaseField<int>.alignedFieldUssClassName);
                slider.bindingPath = property.propertyPath;
                slider.showInputField = true;
                return slider;
            }
            return new Label(s_InvalidTypeMessage);
        }
    }
}
