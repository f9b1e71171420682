/*
 * Shows a single 16 by 16 icon inside an element carrying the enum field input USS class. The
 * texture is read and set through the Image property, which wraps the inner image element.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    class RecomputeIcon : VisualElement
    {
        readonly Image iconImage;

        public Texture Image
        {
            get => iconImage.image;
            set => iconImage.image = value;
        }

        public RecomputeIcon()
        {
            AddToClassList(EnumField.inputUssClassName);
            iconImage = new Image
            {
                style =
                {
                    width = 16,
                    height = 16
                }
            };
            Add(iconImage);
        }
    }
}
