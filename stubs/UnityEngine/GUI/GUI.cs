// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI): nothing is rendered; GUI.Label and
// GUI.Box record the text they draw during the engine loop's OnGUI phase, readable through
// UnityEngine.StandIn.Engine.GuiLabels after the frame.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class GUI
    {
        private static GUISkin s_Skin;

        /// <summary>The tint of what is drawn; reset to white at the start of each OnGUI phase.</summary>
        public static Color color { get; set; } = Color.white;

        public static Color backgroundColor { get; set; } = Color.white;

        public static Color contentColor { get; set; } = Color.white;

        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get
            {
                if ((object)s_Skin == null || s_Skin.m_Destroyed) s_Skin = GUISkin.CreateDefault();
                return s_Skin;
            }
            set => s_Skin = value;
        }

        internal static void ResetFrameState()
        {
            color = Color.white;
            backgroundColor = Color.white;
            contentColor = Color.white;
            enabled = true;
        }

        /// <summary>
        /// Calls made outside the OnGUI phase are dropped silently here, whereas Unity throws an
        /// ArgumentException for GUI calls made outside OnGUI.
        /// </summary>
        private static void Record(Rect position, string text, GUIStyle style)
        {
            if (Engine.IsInOnGUI) Engine.RecordGuiLabel(position, text, color, style);
        }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);

        public static void Label(Rect position, string text, GUIStyle style) => Record(position, text, style);

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record(position, content?.text, style);

        public static void Box(Rect position, string text, GUIStyle style) => Record(position, text, style);

        /// <summary>No input reaches the stand-in, so the toggle keeps its value.</summary>
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            Record(position, content?.text, style);
            return value;
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        [SerializeField] private GUIStyle m_Label = new GUIStyle { name = "label" };
        [SerializeField] private GUIStyle m_Box = new GUIStyle { name = "box" };
        [SerializeField] private GUIStyle m_Toggle = new GUIStyle { name = "toggle" };

        public GUIStyle label
        {
            get => m_Label;
            set => m_Label = value;
        }

        public GUIStyle box
        {
            get => m_Box;
            set => m_Box = value;
        }

        public GUIStyle toggle
        {
            get => m_Toggle;
            set => m_Toggle = value;
        }

        public GUIStyle FindStyle(string styleName)
        {
            foreach (var style in new[] { m_Label, m_Box, m_Toggle })
            {
                if (style.name == styleName) return style;
            }
            return null;
        }

        internal static GUISkin CreateDefault()
        {
            var skin = CreateInstance<GUISkin>();
            skin.name = "Default Skin";
            skin.hideFlags = HideFlags.HideAndDontSave;
            skin.m_Label.fontSize = 12;
            skin.m_Label.padding = new RectOffset(2, 2, 1, 2);
            skin.m_Label.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1f);
            return skin;
        }
    }

    [System.Serializable]
    public sealed class GUIStyle
    {
        [SerializeField] private string m_Name = string.Empty;
        [SerializeField] private GUIStyleState m_Normal = new GUIStyleState();
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private RectOffset m_Margin = new RectOffset();
        [SerializeField] private TextAnchor m_Alignment;
        [SerializeField] private int m_FontSize;
        [SerializeField] private FontStyle m_FontStyle;
        [SerializeField] private bool m_WordWrap;
        [SerializeField] private float m_FixedWidth;
        [SerializeField] private float m_FixedHeight;

        public GUIStyle()
        {
        }

        /// <summary>A copy of other (its states and offsets copied too).</summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            m_Name = other.m_Name;
            m_Normal = new GUIStyleState { textColor = other.m_Normal.textColor };
            m_Padding = new RectOffset(other.m_Padding.left, other.m_Padding.right, other.m_Padding.top, other.m_Padding.bottom);
            m_Margin = new RectOffset(other.m_Margin.left, other.m_Margin.right, other.m_Margin.top, other.m_Margin.bottom);
            m_Alignment = other.m_Alignment;
            m_FontSize = other.m_FontSize;
            m_FontStyle = other.m_FontStyle;
            m_WordWrap = other.m_WordWrap;
            m_FixedWidth = other.m_FixedWidth;
            m_FixedHeight = other.m_FixedHeight;
        }

        /// <summary>
        /// Each read builds a new style, so changes made to one are not seen through the next read,
        /// whereas Unity returns one shared instance.
        /// </summary>
        public static GUIStyle none => new GUIStyle { name = "none" };

        public string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public GUIStyleState normal
        {
            get => m_Normal;
            set => m_Normal = value;
        }

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public RectOffset margin
        {
            get => m_Margin;
            set => m_Margin = value;
        }

        public TextAnchor alignment
        {
            get => m_Alignment;
            set => m_Alignment = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public FontStyle fontStyle
        {
            get => m_FontStyle;
            set => m_FontStyle = value;
        }

        public bool wordWrap
        {
            get => m_WordWrap;
            set => m_WordWrap = value;
        }

        public float fixedWidth
        {
            get => m_FixedWidth;
            set => m_FixedWidth = value;
        }

        public float fixedHeight
        {
            get => m_FixedHeight;
            set => m_FixedHeight = value;
        }

        /// <summary>
        /// The size the content would take: no font is loaded, so each character is taken as half the
        /// font size wide (12 pixels if unset) and a line as the font size high, plus padding.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = m_FontSize > 0 ? m_FontSize : 12f;
            var text = content?.text ?? string.Empty;
            int longest = 0;
            int lines = 1;
            int current = 0;
            foreach (var c in text)
            {
                if (c == '\n')
                {
                    lines++;
                    current = 0;
                    continue;
                }
                current++;
                if (current > longest) longest = current;
            }

            float width = m_FixedWidth > 0f ? m_FixedWidth : longest * size * 0.5f + m_Padding.horizontal;
            float height = m_FixedHeight > 0f ? m_FixedHeight : lines * size + m_Padding.vertical;
            if (content?.image != null && m_FixedWidth <= 0f) width += content.image.width;
            return new Vector2(width, height);
        }

        /// <summary>A style looked up by name in the current skin (a new empty style of that name if missing).</summary>
        public static implicit operator GUIStyle(string str)
        {
            // A name not found in the skin yields a new empty style here with no message, whereas
            // Unity logs a warning and returns the skin's error style.
            var found = GUI.skin.FindStyle(str);
            return found ?? new GUIStyle { name = str };
        }

        public override string ToString() => $"GUIStyle '{m_Name}'";
    }

    [System.Serializable]
    public sealed class GUIStyleState
    {
        [SerializeField] private Color m_TextColor = Color.black;

        public Color textColor
        {
            get => m_TextColor;
            set => m_TextColor = value;
        }
    }

    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;

        /// <summary>The rect grown by these offsets.</summary>
        public Rect Add(Rect rect) => new Rect(rect.x - m_Left, rect.y - m_Top, rect.width + m_Left + m_Right, rect.height + m_Top + m_Bottom);

        /// <summary>The rect shrunk by these offsets.</summary>
        public Rect Remove(Rect rect) => new Rect(rect.x + m_Left, rect.y + m_Top, rect.width - m_Left - m_Right, rect.height - m_Top - m_Bottom);

        public override string ToString() => $"RectOffset (l:{m_Left} r:{m_Right} t:{m_Top} b:{m_Bottom})";
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }
}
