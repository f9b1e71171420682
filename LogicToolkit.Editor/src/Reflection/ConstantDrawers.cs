/*
 * Drawers for constant values, each picked through ConstantDrawer by the usage attribute on the
 * constant. Each builds a UI Toolkit field bound to the serialized property through bindingPath,
 * so the field shows data only once its tree is bound to a serialized object. When the property's
 * serialized type does not fit the drawer, a label with a localized warning is returned instead.
 * The gradient and colour drawers copy HDR, colour-space and alpha options from the attribute. The
 * delayed drawer picks a numeric or text field by property type and marks it delayed, so the value
 * is committed when editing ends rather than on every keystroke.
 */
using System;
using LogicToolkit;
using LogicToolkit.Editors;
using Localization;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using PopupWindow = UnityEditor.PopupWindow;

namespace Reflection
{
    [ConstantDrawer(typeof(ConstantGradientUsageAttribute))]
    internal sealed class GradientConstantDrawer : ConstantPropertyDrawer
    {
        /// <summary>
        /// Localized once, when the class is first used, not on each draw.
        /// </summary>
        static string warningUnsupportedType = L10n.Tr(StringTable.GetString549());

        public override VisualElement CreateElement(SerializedProperty property, string label, string tooltip)
        {
            if (property.propertyType == SerializedPropertyType.Gradient)
            {
                // The cast relies on this drawer being registered only for
                // ConstantGradientUsageAttribute.
                ConstantGradientUsageAttribute attribute = (ConstantGradientUsageAttribute)Attribute;

                GradientField field = new GradientField(label); // 渐变选择色板。

                field.labelElement.tooltip = tooltip;
                field.hdr = attribute.Hdr;
                field.colorSpace = attribute.ColorSpace;
                field.bindingPath = property.propertyPath;
                // The aligned class lines the label width up with other inspector fields.
                field.AddToClassList(GradientField.alignedFieldUssClassName);

                return field;
            }
            else
            {
                return new Label(warningUnsupportedType);
            }
        }
    }

    [ConstantDrawer(typeof(ConstantColorUsageAttribute))]
    internal sealed class ColorConstantDrawer : ConstantPropertyDrawer
    {
        static string warningUnsupportedType = L10n.Tr(StringTable.GetString550());

        public override VisualElement CreateElement(SerializedProperty property, string label, string tooltip)
        {
            if (property.propertyType == SerializedPropertyType.Color)
            {
                // The cast relies on this drawer being registered only for
                // ConstantColorUsageAttribute.
                ConstantColorUsageAttribute attribute = (ConstantColorUsageAttribute)Attribute;

                ColorField field = new ColorField(label); // 颜色选择器。

                field.labelElement.tooltip = tooltip;
                field.showAlpha = attribute.ShowAlpha;
                field.hdr = attribute.Hdr;
                field.bindingPath = property.propertyPath;
                field.AddToClassList(ColorField.alignedFieldUssClassName);

                return field;
            }
            else
            {
                return new Label(warningUnsupportedType);
            }
        }
    }

    [ConstantDrawer(typeof(ConstantDelayedAttribute))]
    internal sealed class DelayedConstantDrawer : ConstantPropertyDrawer
    {
        static string warningUnsupportedType = L10n.Tr(StringTable.GetString551());

        /// <summary>
        /// The new() constraint lets one helper build any text-input field. The label and tooltip
        /// are set after construction because the parameterless constructor takes no label.
        /// </summary>
        static TField ActivatorCreateDelayedField<TValue, TField>(string label, string tooltip)
            where TField : TextInputBaseField<TValue>, new()
        {
            TField textInputField = new TField();
            textInputField.label = label;
            textInputField.labelElement.tooltip = tooltip;
            textInputField.isDelayed = true;

            return textInputField;
        }

        public override VisualElement CreateElement(SerializedProperty property, string label, string tooltip)
        {
            BindableElement field = null;

            // The serialized type string tells float from double and int from long. Any other
            // combination, such as another numeric width or a non-text type, leaves field null and
            // yields the warning label.
            if (property.propertyType == SerializedPropertyType.Float)
            {
                if (property.type == StringTable.GetString435())
                {
                    field = ActivatorCreateDelayedField<float, FloatField>(label, tooltip);
                }
                else if (property.type == StringTable.GetString436())
                {
                    field = ActivatorCreateDelayedField<double, DoubleField>(label, tooltip);
                }
            }
            else if (property.propertyType == SerializedPropertyType.Integer)
            {
                if (property.type == StringTable.GetString427())
                {
                    field = ActivatorCreateDelayedField<int, IntegerField>(label, tooltip);
                }
                else if (property.type == StringTable.GetString432())
                {
                    field = ActivatorCreateDelayedField<long, LongField>(label, tooltip);
                }
            }
            else if (property.propertyType == SerializedPropertyType.String)
            {
                field = ActivatorCreateDelayedField<string, TextField>(label, tooltip);
            }

            if (field != null)
            {
                field.bindingPath = property.propertyPath;
                // The text field's aligned class is applied to every field kind here, numeric ones
                // included.
                field.AddToClassList(TextField.alignedFieldUssClassName);

                return field;
            }
            else
            {
                return new Label(warningUnsupportedType);
            }
        }
    }
}
