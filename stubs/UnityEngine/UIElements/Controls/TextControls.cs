// Stand-in for Unity's UIElements text and simple controls (TextElement, Label, Button, Image, Box, HelpBox, IMGUIContainer): they keep
// their text, images and values; nothing is measured or drawn (IMGUIContainer runs its handler on repaint).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : BindableElement, INotifyValueChanged<string>, IValueDescription
    {
        public static readonly string ussClassName = "unity-text-element";
        public static readonly string selectableUssClassName = ussClassName + "__selectable";

        string m_Text = string.Empty;

        public TextElement()
        {
            AddToClassList(ussClassName);
        }

        public virtual string text
        {
            get => ((INotifyValueChanged<string>)this).value;
            set => ((INotifyValueChanged<string>)this).value = value;
        }

        public bool enableRichText { get; set; } = true;
        public bool emojiFallbackSupport { get; set; } = true;
        public bool parseEscapeSequences { get; set; }
        public bool displayTooltipWhenElided { get; set; } = true;
        public bool isElided { get; internal set; }

        string IValueDescription.valueDescription => null;

        string INotifyValueChanged<string>.value
        {
            get => m_Text ?? string.Empty;
            set
            {
                if (m_Text == value)
                    return;
                if (panel != null)
                {
                    using (var evt = ChangeEvent<string>.GetPooled(m_Text ?? string.Empty, value))
                    {
                        evt.target = this;
                        ((INotifyValueChanged<string>)this).SetValueWithoutNotify(value);
                        SendEvent(evt);
                    }
                }
                else
                {
                    ((INotifyValueChanged<string>)this).SetValueWithoutNotify(value);
                }
            }
        }

        void INotifyValueChanged<string>.SetValueWithoutNotify(string newValue)
        {
            if (m_Text == newValue)
                return;
            m_Text = newValue;
            MarkDirtyRepaint();
        }

        public enum MeasureMode
        {
            Undefined = 0,
            Exactly = 1,
            AtMost = 2
        }

        /// <summary>An estimate from the font size (no font rendering here): each character half the font size wide, one line the font size high.</summary>
        public Vector2 MeasureTextSize(string textToMeasure, float width, MeasureMode widthMode, float height, MeasureMode heightMode)
        {
            var fontSize = resolvedStyle.fontSize;
            var lines = (textToMeasure ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (var l in lines)
                longest = Math.Max(longest, l.Length);
            // Here the size is an estimate, not a font measurement as in Unity: for "ab\ncde" at
            // font size 10 the longest line has 3 characters, so w = 3 × 10 × 0.5 = 15 and h = 2
            // lines × 10 × 1.2 = 24, before the width and height modes clamp or replace them.
            float w = longest * fontSize * 0.5f;
            float h = lines.Length * fontSize * 1.2f;
            if (widthMode == MeasureMode.Exactly)
                w = width;
            else if (widthMode == MeasureMode.AtMost)
                w = Math.Min(w, width);
            if (heightMode == MeasureMode.Exactly)
                h = height;
            else if (heightMode == MeasureMode.AtMost)
                h = Math.Min(h, height);
            return new Vector2(w, h);
        }
    }

    public class Label : TextElement
    {
        public new static readonly string ussClassName = "unity-label";

        public Label() : this(string.Empty) { }

        public Label(string text)
        {
            AddToClassList(ussClassName);
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public new static readonly string ussClassName = "unity-button";
        public static readonly string iconUssClassName = ussClassName + "--with-icon";

        Clickable m_Clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            clickable = new Clickable(clickEvent);
            focusable = true;
            tabIndex = 0;
            RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
        }

        public Button(Background iconImage, Action clickEvent = null) : this(clickEvent)
        {
            this.iconImage = iconImage;
        }

        public Clickable clickable
        {
            get => m_Clickable;
            set
            {
                if (m_Clickable != null && m_Clickable.target == this)
                    this.RemoveManipulator(m_Clickable);
                m_Clickable = value;
                if (m_Clickable != null)
                    this.AddManipulator(m_Clickable);
            }
        }

        public event Action clicked
        {
            add
            {
                if (m_Clickable == null)
                    clickable = new Clickable(value);
                else
                    m_Clickable.clicked += value;
            }
            remove
            {
                if (m_Clickable != null)
                    m_Clickable.clicked -= value;
            }
        }

        /// <summary>
        /// Only stored here; Unity's Button also shows this icon in a child image and adds the icon
        /// class.
        /// </summary>
        public Background iconImage { get; set; }

        /// <summary>
        /// With this empty body a submit event does nothing in this method; Unity's Button answers
        /// a submit by simulating a single click on its clickable.
        /// </summary>
        void OnNavigationSubmit(NavigationSubmitEvent evt)
        {
            // The clickable handles the submit itself when it has the target; nothing else to do here.
        }
    }

    public class Image : VisualElement
    {
        public static readonly string ussClassName = "unity-image";

        Texture m_Image;
        Rect m_UV = new Rect(0, 0, 1, 1);

        public Image()
        {
            AddToClassList(ussClassName);
            scaleMode = ScaleMode.ScaleToFit;
            tintColor = Color.white;
            pickingMode = PickingMode.Ignore;
        }

        public Texture image
        {
            get => m_Image;
            set
            {
                if (m_Image == value)
                    return;
                m_Image = value;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// A plain property here, not linked to uv; in Unity setting sourceRect recomputes uv from
        /// the texture size.
        /// </summary>
        public Rect sourceRect { get; set; }

        public Rect uv
        {
            get => m_UV;
            set => m_UV = value;
        }

        public ScaleMode scaleMode { get; set; }
        public Color tintColor { get; set; }
    }

    public class Box : VisualElement
    {
        public static readonly string ussClassName = "unity-box";

        public Box() => AddToClassList(ussClassName);
    }

    public enum HelpBoxMessageType
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }

    public class HelpBox : VisualElement
    {
        public static readonly string ussClassName = "unity-help-box";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string iconUssClassName = ussClassName + "__icon";
        public static readonly string iconInfoUssClassName = iconUssClassName + "--info";
        public static readonly string iconwarningUssClassName = iconUssClassName + "--warning";
        public static readonly string iconErrorUssClassName = iconUssClassName + "--error";

        HelpBoxMessageType m_HelpBoxMessageType;
        readonly VisualElement m_Icon;
        readonly Label m_Label;

        public HelpBox() : this(string.Empty, HelpBoxMessageType.None) { }

        public HelpBox(string text, HelpBoxMessageType messageType)
        {
            AddToClassList(ussClassName);
            m_HelpBoxMessageType = messageType;
            m_Label = new Label(text);
            m_Label.AddToClassList(labelUssClassName);
            Add(m_Label);
            m_Icon = new VisualElement();
            m_Icon.AddToClassList(iconUssClassName);
            UpdateIcon(messageType);
        }

        public string text
        {
            get => m_Label.text;
            set => m_Label.text = value;
        }

        public HelpBoxMessageType messageType
        {
            get => m_HelpBoxMessageType;
            set
            {
                if (value == m_HelpBoxMessageType)
                    return;
                m_HelpBoxMessageType = value;
                UpdateIcon(value);
            }
        }

        void UpdateIcon(HelpBoxMessageType messageType)
        {
            m_Icon.RemoveFromClassList(iconInfoUssClassName);
            m_Icon.RemoveFromClassList(iconwarningUssClassName);
            m_Icon.RemoveFromClassList(iconErrorUssClassName);
            var cls = messageType switch
            {
                HelpBoxMessageType.Info => iconInfoUssClassName,
                HelpBoxMessageType.Warning => iconwarningUssClassName,
                HelpBoxMessageType.Error => iconErrorUssClassName,
                _ => null
            };
            if (cls == null)
            {
                m_Icon.RemoveFromHierarchy();
                return;
            }
            m_Icon.AddToClassList(cls);
            if (m_Icon.hierarchy.parent != this)
                Insert(0, m_Icon);
        }
    }

    /// <summary>Hosts IMGUI code: the handler runs (with Event.current set to a Repaint event) whenever the container is repainted.</summary>
    public class IMGUIContainer : VisualElement
    {
        public static readonly string ussClassName = "unity-imgui-container";

        public IMGUIContainer() : this(null) { }

        public IMGUIContainer(Action onGUIHandler)
        {
            AddToClassList(ussClassName);
            this.onGUIHandler = onGUIHandler;
            focusable = true;
            generateVisualContent = _ => HandleIMGUIEvent(new Event { type = EventType.Repaint });
        }

        public Action onGUIHandler { get; set; }
        public bool cullingEnabled { get; set; }
        public ContextType contextType { get; set; }

        public void MarkDirtyLayout() => MarkDirtyRepaint();

        /// <summary>Runs the IMGUI handler for one IMGUI event (returns whether the event was used).</summary>
        public bool HandleIMGUIEvent(Event e)
        {
            if (onGUIHandler == null)
                return false;
            var previous = Event.current;
            Event.current = e;
            try
            {
                onGUIHandler();
            }
            catch (ExitGUIException)
            {
            }
            finally
            {
                Event.current = previous;
            }
            return e.type == EventType.Used;
        }
    }
}
