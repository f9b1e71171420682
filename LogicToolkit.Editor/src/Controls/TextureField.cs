/*
 * A Texture2D field that shows its value as an image scaled to fit inside the input area.
 */
using LogicToolkit.Editors;

using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class TextureField : BaseFieldExt<Texture2D>
    {
        private Image m_Image;

        public TextureField()
        : this(null)
        {
        }

        public TextureField(string liveTranslatedLabel)
        : base(liveTranslatedLabel)
        {
            // flexShrink 0 keeps the image from shrinking when the row runs short of space.
            this.m_Image = new Image
            {
                scaleMode = ScaleMode.ScaleToFit,
                style = { flexShrink = 0.0f }
            };

            this.VisualInput.Add(this.m_Image);
        }

        /// <summary>
        /// Each texture set through here is shown in the image, and null leaves the image empty.
        /// </summary>
        public override void SetValueWithoutNotify(Texture2D newValue)
        {
            base.SetValueWithoutNotify(newValue);
            this.m_Image.image = newValue;
        }
    }
}
