// Stand-in for Unity's UnityEngine.GUIContent: the text, image and tooltip of a GUI element.
using System;

namespace UnityEngine
{
    [Serializable]
    public class GUIContent
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Texture m_Image;
        [SerializeField] private string m_Tooltip = string.Empty;

        /// <summary>
        /// Each access builds a new GUIContent here, while Unity's GUIContent.none is one shared
        /// static field.
        /// </summary>
        public static GUIContent none => new GUIContent(string.Empty);

        public GUIContent()
        {
        }

        public GUIContent(string text) : this(text, null, string.Empty)
        {
        }

        public GUIContent(string text, Texture image) : this(text, image, string.Empty)
        {
        }

        public GUIContent(string text, string tooltip) : this(text, null, tooltip)
        {
        }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public GUIContent(Texture image) : this(string.Empty, image, string.Empty)
        {
        }

        public GUIContent(GUIContent src)
        {
            m_Text = src.m_Text;
            m_Image = src.m_Image;
            m_Tooltip = src.m_Tooltip;
        }

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public Texture image
        {
            get => m_Image;
            set => m_Image = value;
        }

        public string tooltip
        {
            get => m_Tooltip;
            set => m_Tooltip = value ?? string.Empty;
        }

        public override string ToString() => m_Text;
    }
}
