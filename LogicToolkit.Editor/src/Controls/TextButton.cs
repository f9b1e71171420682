/*
 * A button drawn from two child elements in place of Unity's stock look. It drops the default
 * background, drawing and USS class, then adds a text element and an icon element under its own
 * class names. Setting text writes to both the child label and the Button's own text.
 */
using Localization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    class TextButton : Button
    {
        VisualElement m_ToggleElement;
        TextElement m_Label;

        /// <summary>
        /// Text to display inside the button.
        /// </summary>
        public override string text
        {
            get => base.text;
            set
            {
                m_Label.text = value;
                base.text = value;
            }
        }

        public TextButton()
        {
            // Button is a TextElement, so its own text would otherwise be drawn as well as
            // m_Label's. Clearing generateVisualContent stops that.
            generateVisualContent = null;
            this.style.backgroundImage = (Texture2D)null;
            RemoveFromClassList(Button.ussClassName);

            AddToClassList(RootUssClass);

            m_Label = new TextElement();
            m_Label.AddToClassList(TextUssClass);
            m_Label.pickingMode = PickingMode.Ignore;
            base.Add(m_Label);

            m_ToggleElement = new VisualElement();
            m_ToggleElement.AddToClassList(IconUssClass);
            m_ToggleElement.pickingMode = PickingMode.Ignore;
            base.Add(m_ToggleElement);
        }

        public static readonly string RootUssClass = StringTable.GetString386();
        public static readonly string TextUssClass = RootUssClass + StringTable.GetString245();
        public static readonly string IconUssClass = RootUssClass + StringTable.GetString170();
    }
}
