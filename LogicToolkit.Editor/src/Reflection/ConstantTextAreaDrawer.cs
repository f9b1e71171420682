/*
 * Draws string constants as a multiline, wrapping text field whose height follows the MinLines and
 * MaxLines of ConstantTextAreaAttribute, scrolling vertically when the text exceeds it. Non-string
 * properties get an error label.
 */
using LogicToolkit;
using LogicToolkit.Editors;
using Localization;
using UnityEditor;
using UnityEngine.UIElements;

namespace Reflection
{
    [ConstantDrawer(typeof(ConstantTextAreaAttribute))]
    internal class ConstantTextAreaDrawer : ConstantPropertyDrawer
    {
        private const int k_LineHeight = 15;

        private static string s_InvalidTypeMessage = L10n.Tr(StringTable.GetString554());

        public override VisualElement CreateElement(SerializedProperty property, string label, string tooltip)
        {
            if (property.propertyType != SerializedPropertyType.String)
            {
                return new Label(s_InvalidTypeMessage);
            }

            ConstantTextAreaAttribute textAreaAttribute = Attribute as ConstantTextAreaAttribute;
            // Height rule with an assumed singleLineHeight of 18: base 36, so MinLines 3 gives 36
            // + 2 * 15 = 66 and MaxLines 5 gives 36 + 4 * 15 = 96.
            float baseHeight = EditorGUIUtility.singleLineHeight + EditorGUIUtility.singleLineHeight;
            float minHeight = baseHeight + (textAreaAttribute.MinLines - 1) * k_LineHeight;
            float maxHeight = baseHeight + (textAreaAttribute.MaxLines - 1) * k_LineHeight;
            // MaxLines below MinLines would give a maximum below the minimum, so the maximum is
            // raised to the minimum.
            if (maxHeight < minHeight)
            {
                maxHeight = minHeight;
            }

            TextField textField = new TextField
            {
                label = label,
                multiline = true,
                style =
                {
                    flexDirection = FlexDirection.Column,
                    whiteSpace = WhiteSpace.Normal,
                    minHeight = minHeight,
                    maxHeight = maxHeight,
                },
            };
            textField.labelElement.tooltip = tooltip;
            textField.verticalScrollerVisibility = ScrollerVisibility.Auto;
            textField.style.minHeight = minHeight;
            textField.bindingPath = property.propertyPath;
            return textField;
        }
    }
}
