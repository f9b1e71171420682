/*
 * A bindable element that shows an icon followed by a text label, each a child with its own style
 * class. Icon and Text read and write those children directly.
 */
using Localization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class LabelBase : BindableElement
    {
        public const string ItemClassName = "list-view__item-element";
        public const string ItemIconClassName = ItemClassName + "__icon";
        public const string ItemLabelClassName = ItemClassName + "__label";

        readonly Image m_Icon;
        readonly Label m_Label;

        public Texture Icon { get => m_Icon.image; set => m_Icon.image = value; }
        public string Text { get => m_Label.text; set => m_Label.text = value; }

        public LabelBase()
        {
            AddToClassList(StringTable.GetString359());
            {
                // ScaleToFit keeps the texture's aspect ratio inside the image's box.
                m_Icon = new Image { scaleMode = ScaleMode.ScaleToFit };
                m_Icon.AddToClassList(StringTable.GetString360());
                // The icon is added before the label, so it comes first in child order.
                Add(m_Icon);
            }
            {
                m_Label = new Label();
                m_Label.AddToClassList(StringTable.GetString361());
                Add(m_Label);
            }
        }
    }
}
