/*
 * A visual element that shows an icon image scaled to fit, followed by a text label, with getters
 * and setters for each and shared style class names.
 */
using Localization;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    internal class ImageLabelElement : VisualElement
    {
        public static readonly string BaseStyleClass = StringTable.GetString264();
        /// <summary>
        /// The image and label classes are built by appending suffixes to the base class name.
        /// </summary>
        public static readonly string ImageStyleClass = string.Concat(BaseStyleClass, StringTable.GetString55());
        public static readonly string LabelStyleClass = string.Concat(BaseStyleClass, StringTable.GetString245());

        private readonly Image root;
        private readonly TextElement textElement;

        public ImageLabelElement()
        {
            // The container itself is never the target of pointer picking.
            pickingMode = PickingMode.Ignore;
            AddToClassList(BaseStyleClass);
            root = new Image { scaleMode = ScaleMode.ScaleToFit };
            root.AddToClassList(ImageStyleClass);
            Add(root);
            textElement = new TextElement();
            Add(textElement);
        }

        public Texture GetIcon() => root.image;

        public void SetIcon(Texture value) => root.image = value;

        public string GetLabel() => textElement.text;

        public void SetLabel(string value) => textElement.text = value;
    }
}
