// Stand-in for Unity's UnityEngine.Texture and Texture2D: blank images that keep their size and pixels in memory; nothing is rendered.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>A blank placeholder used by the stand-in for icons and other art.</summary>
        public static Texture2D blackTexture => new Texture2D(4, 4) { name = "blackTexture" };
        /// <summary>
        /// Its pixels keep the default Color with every channel zero, so here this texture is
        /// transparent black, not white as in Unity.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "whiteTexture" };

        /// <summary>
        /// Out-of-range coordinates are clamped here whatever wrapMode is, whereas Unity repeats
        /// them when wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels[Clamp(y, m_Height) * m_Width + Clamp(x, m_Width)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
                m_Pixels[y * m_Width + x] = color;
        }
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++)
                m_Pixels[i] = colors[i];
        }
        public void Apply() { }
        public bool Reinitialize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
            return true;
        }

        static int Clamp(int v, int size) => v < 0 ? 0 : v >= size ? size - 1 : v;
    }
}
