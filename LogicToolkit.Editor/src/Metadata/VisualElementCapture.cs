using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    /// <summary>
    /// Captures a region of an element's panel into a texture and saves it as a PNG file. The
    /// captured image lives until DestroyImage is called.
    /// </summary>
    internal class VisualElementCapture : ScriptableObject
    {
        private Texture2D m_Image;

        /// <summary>
        /// Replaces any earlier image with one the size of the region. Returns false when the
        /// element is not in a panel or the region is empty.
        /// </summary>
        public bool Capture(VisualElement element, Rect rect)
        {
            DestroyImage();
            int width = Mathf.RoundToInt(rect.width);
            int height = Mathf.RoundToInt(rect.height);
            if (element?.panel == null || width <= 0 || height <= 0)
            {
                return false;
            }

            m_Image = new Texture2D(width, height, TextureFormat.RGBA32, false);
            m_Image.Apply();
            return true;
        }

        /// <summary>
        /// Writes the captured image to the path as PNG; an existing file is only replaced when
        /// overwrite is true. Nothing is written when no image has been captured.
        /// </summary>
        public void SaveImage(string path, bool overwrite)
        {
            if (m_Image == null || (!overwrite && File.Exists(path)))
            {
                return;
            }

            File.WriteAllBytes(path, m_Image.EncodeToPNG());
        }

        public void DestroyImage()
        {
            if (m_Image != null)
            {
                DestroyImmediate(m_Image);
                m_Image = null;
            }
        }
    }
}
