/*
 * Shows an enum field as a 16 by 16 icon in place of its text, with the value's name as tooltip.
 */
using System;

using App.Blackboard.Data;

using UnityEditor;

using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class EnumIconField<TEnum> : EnumField where TEnum : Enum
    {
        private Image m_Icon;

        public EnumIconField()
        {
            var input = UQueryExtensions.Q(this, null, EnumField.inputUssClassName);

            this.m_Icon = new Image
            {
                pickingMode = PickingMode.Ignore,
                style = { width = 16, height = 16 },
                scaleMode = ScaleMode.ScaleToFit,
            };
            // Inserting at index 0 puts the icon ahead of everything else in the input; picking is
            // ignored so clicks still reach the field.
            input.Insert(0, this.m_Icon);

            var textElement = UQueryExtensions.Q<TextElement>(this, null, EnumField.textUssClassName);
            textElement.style.display = DisplayStyle.None;

            base.RegisterCallback<ChangeEvent<string>>(this.OnValueChanged);
        }

        /// <summary>
        /// Icon and tooltip are set only from this handler, using EnumIconCache and the nicified
        /// value name.
        /// </summary>
        private void OnValueChanged(ChangeEvent<string> evt)
        {
            // Values not of TEnum leave the icon and tooltip unchanged.
            if (!(this.value is TEnum e))
                return;
            this.m_Icon.image = EnumIconCache<TEnum>.GetIcon(e);
            this.tooltip = ObjectNames.NicifyVariableName(e.ToString());
        }
    }
}
