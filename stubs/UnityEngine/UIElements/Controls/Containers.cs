// Stand-in for Unity's UIElements containers (Foldout, ScrollView, Scroller, TwoPaneSplitView): they keep their children, values and
// offsets; there is no layout pass, so scrolling only stores the offset.
using System;

namespace UnityEngine.UIElements
{
    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        public static readonly string ussClassName = "unity-foldout";
        public static readonly string toggleUssClassName = ussClassName + "__toggle";
        public static readonly string contentUssClassName = ussClassName + "__content";
        public static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string checkmarkUssClassName = ussClassName + "__checkmark";
        public static readonly string textUssClassName = ussClassName + "__text";

        readonly Toggle m_Toggle;
        readonly VisualElement m_Container;
        bool m_Value = true;

        public Foldout()
        {
            AddToClassList(ussClassName);
            delegatesFocus = true;
            focusable = true;
            m_Toggle = new Toggle { value = true };
            m_Toggle.RegisterValueChangedCallback(evt =>
            {
                value = m_Toggle.value;
                evt.StopPropagation();
            });
            m_Toggle.AddToClassList(toggleUssClassName);
            m_Toggle.visualInput.AddToClassList(inputUssClassName);
            hierarchy.Add(m_Toggle);
            m_Container = new VisualElement { name = "unity-content" };
            m_Container.AddToClassList(contentUssClassName);
            hierarchy.Add(m_Container);
            SetValueWithoutNotify(true);
        }

        public Toggle toggle => m_Toggle;

        public override VisualElement contentContainer => m_Container;

        public string text
        {
            get => m_Toggle.text;
            set => m_Toggle.text = value;
        }

        public bool toggleOnLabelClick
        {
            get => m_Toggle.toggleOnLabelClick;
            set => m_Toggle.toggleOnLabelClick = value;
        }

        public bool value
        {
            get => m_Value;
            set
            {
                if (m_Value == value)
                    return;
                if (panel != null)
                {
                    using (var evt = ChangeEvent<bool>.GetPooled(m_Value, value))
                    {
                        evt.target = this;
                        SetValueWithoutNotify(value);
                        SendEvent(evt);
                    }
                }
                else
                {
                    SetValueWithoutNotify(value);
                }
            }
        }

        public void SetValueWithoutNotify(bool newValue)
        {
            m_Value = newValue;
            m_Toggle.SetValueWithoutNotify(newValue);
            m_Container.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
            EnableInClassList(ussClassName + "--value-true", newValue);
        }
    }

    public enum ScrollViewMode
    {
        Vertical = 0,
        Horizontal = 1,
        VerticalAndHorizontal = 2
    }

    public enum TouchScrollBehavior
    {
        Unrestricted = 0,
        Elastic = 1,
        Clamped = 2
    }

    public enum NestedInteractionKind
    {
        Default = 0,
        StopScrolling = 1,
        ForwardScrolling = 2
    }

    public class Scroller : VisualElement
    {
        public static readonly string ussClassName = "unity-scroller";
        public static readonly string horizontalVariantUssClassName = ussClassName + "--horizontal";
        public static readonly string verticalVariantUssClassName = ussClassName + "--vertical";

        float m_Value;

        public Scroller() : this(0, 0, null) { }

        public Scroller(float lowValue, float highValue, Action<float> valueChanged, SliderDirection direction = SliderDirection.Vertical)
        {
            AddToClassList(ussClassName);
            EnableInClassList(horizontalVariantUssClassName, direction == SliderDirection.Horizontal);
            EnableInClassList(verticalVariantUssClassName, direction == SliderDirection.Vertical);
            slider = new Slider(lowValue, highValue, direction) { name = "unity-slider" };
            slider.RegisterValueChangedCallback(e => value = e.newValue);
            Add(slider);
            this.valueChanged += valueChanged;
            this.direction = direction;
        }

        public event Action<float> valueChanged;

        public Slider slider { get; }
        public SliderDirection direction { get; set; }

        public float lowValue
        {
            get => slider.lowValue;
            set => slider.lowValue = value;
        }

        public float highValue
        {
            get => slider.highValue;
            set => slider.highValue = value;
        }

        public float value
        {
            get => m_Value;
            set
            {
                var clamped = Math.Clamp(value, Math.Min(lowValue, highValue), Math.Max(lowValue, highValue));
                if (clamped.Equals(m_Value))
                    return;
                m_Value = clamped;
                slider.SetValueWithoutNotify(clamped);
                valueChanged?.Invoke(clamped);
            }
        }

        /// <summary>
        /// Adjust only enables or disables the scroller in this stub; Unity's also resizes the
        /// slider's drag handle by the factor.
        /// </summary>
        public void Adjust(float factor) => SetEnabled(factor < 1f);
        public void ScrollPageUp() => ScrollPageUp(1f);
        public void ScrollPageDown() => ScrollPageDown(1f);
        public void ScrollPageUp(float factor) => value -= factor * slider.pageSize;
        public void ScrollPageDown(float factor) => value += factor * slider.pageSize;
    }

    public class ScrollView : VisualElement
    {
        public static readonly string ussClassName = "unity-scroll-view";
        public static readonly string viewportUssClassName = ussClassName + "__content-viewport";
        public static readonly string contentUssClassName = ussClassName + "__content-container";
        public static readonly string hScrollerUssClassName = ussClassName + "__horizontal-scroller";
        public static readonly string vScrollerUssClassName = ussClassName + "__vertical-scroller";

        readonly VisualElement m_ContentContainer;
        Vector2 m_ScrollOffset;
        ScrollViewMode m_Mode;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList(ussClassName);
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            contentViewport.AddToClassList(viewportUssClassName);
            contentViewport.pickingMode = PickingMode.Ignore;
            hierarchy.Add(contentViewport);

            m_ContentContainer = new VisualElement { name = "unity-content-container" };
            m_ContentContainer.AddToClassList(contentUssClassName);
            m_ContentContainer.usageHints = UsageHints.GroupTransform;
            contentViewport.Add(m_ContentContainer);

            horizontalScroller = new Scroller(0, 0, v => scrollOffset = new Vector2(v, scrollOffset.y), SliderDirection.Horizontal);
            horizontalScroller.AddToClassList(hScrollerUssClassName);
            hierarchy.Add(horizontalScroller);
            verticalScroller = new Scroller(0, 0, v => scrollOffset = new Vector2(scrollOffset.x, v), SliderDirection.Vertical);
            verticalScroller.AddToClassList(vScrollerUssClassName);
            hierarchy.Add(verticalScroller);

            mode = scrollViewMode;
            RegisterCallback<WheelEvent>(OnScrollWheel);
        }

        public override VisualElement contentContainer => m_ContentContainer;
        public VisualElement contentViewport { get; }
        public Scroller horizontalScroller { get; }
        public Scroller verticalScroller { get; }

        /// <summary>
        /// Setting the mode only switches the USS classes here; Unity also changes the content
        /// container's layout to suit the chosen mode.
        /// </summary>
        public ScrollViewMode mode
        {
            get => m_Mode;
            set
            {
                m_Mode = value;
                EnableInClassList(ussClassName + "--vertical", value == ScrollViewMode.Vertical);
                EnableInClassList(ussClassName + "--horizontal", value == ScrollViewMode.Horizontal);
                EnableInClassList(ussClassName + "--vertical-horizontal", value == ScrollViewMode.VerticalAndHorizontal);
            }
        }

        /// <summary>
        /// Both scroller visibility settings are only stored in this stub; Unity shows or hides the
        /// scrollers according to them.
        /// </summary>
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public float mouseWheelScrollSize { get; set; } = 18f;
        public float horizontalPageSize { get; set; } = -1f;
        public float verticalPageSize { get; set; } = -1f;
        /// <summary>
        /// elasticity, touchScrollBehavior and scrollDecelerationRate are only stored here, because
        /// this stub has no touch or inertial scrolling; Unity drives that scrolling from these
        /// values.
        /// </summary>
        public float elasticity { get; set; } = 0.1f;
        public TouchScrollBehavior touchScrollBehavior { get; set; } = TouchScrollBehavior.Clamped;
        public NestedInteractionKind nestedInteractionKind { get; set; }
        public float scrollDecelerationRate { get; set; } = 0.135f;

        float MaxX => Math.Max(0f, m_ContentContainer.layout.width - contentViewport.layout.width);
        float MaxY => Math.Max(0f, m_ContentContainer.layout.height - contentViewport.layout.height);

        /// <summary>The content's scroll position; kept within the content's size beyond the viewport (both as set, no layout engine).</summary>
        public Vector2 scrollOffset
        {
            get => m_ScrollOffset;
            set
            {
                var clamped = new Vector2(Math.Clamp(value.x, 0f, MaxX), Math.Clamp(value.y, 0f, MaxY));
                if (clamped == m_ScrollOffset)
                    return;
                m_ScrollOffset = clamped;
                horizontalScroller.highValue = MaxX;
                verticalScroller.highValue = MaxY;
                horizontalScroller.value = clamped.x;
                verticalScroller.value = clamped.y;
                m_ContentContainer.transform.position = new Vector3(-clamped.x, -clamped.y, 0);
            }
        }

        void OnScrollWheel(WheelEvent evt)
        {
            var before = scrollOffset;
            scrollOffset = before + new Vector2(evt.delta.x, evt.delta.y) * mouseWheelScrollSize;
            if (scrollOffset != before)
                evt.StopPropagation();
        }

        /// <summary>Scrolls so that the child's box (as set) lies within the viewport.</summary>
        public void ScrollTo(VisualElement child)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (!m_ContentContainer.Contains(child))
                throw new ArgumentException("Cannot scroll to a VisualElement that's not a child of the ScrollView content-container.");
            var r = child.ChangeCoordinatesTo(m_ContentContainer, new Rect(0, 0, child.layout.width, child.layout.height));
            var view = contentViewport.layout;
            var offset = scrollOffset;
            if (r.yMin < offset.y)
                offset.y = r.yMin;
            else if (r.yMax > offset.y + view.height)
                offset.y = r.yMax - view.height;
            if (r.xMin < offset.x)
                offset.x = r.xMin;
            else if (r.xMax > offset.x + view.width)
                offset.x = r.xMax - view.width;
            scrollOffset = offset;
        }
    }

    public enum TwoPaneSplitViewOrientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class TwoPaneSplitView : VisualElement
    {
        static readonly string s_UssClassName = "unity-two-pane-split-view";
        static readonly string s_ContentContainerClassName = "unity-two-pane-split-view__content-container";
        static readonly string s_HorizontalClassName = "unity-two-pane-split-view--horizontal";
        static readonly string s_VerticalClassName = "unity-two-pane-split-view--vertical";

        readonly VisualElement m_Content;
        readonly VisualElement m_DragLine;
        TwoPaneSplitViewOrientation m_Orientation;
        int m_FixedPaneIndex;
        float m_FixedPaneInitialDimension;
        int m_CollapsedChildIndex = -1;
        bool m_FixedDimensionApplied;

        public TwoPaneSplitView() : this(0, 100f, TwoPaneSplitViewOrientation.Horizontal) { }

        public TwoPaneSplitView(int fixedPaneIndex, float fixedPaneStartDimension, TwoPaneSplitViewOrientation orientation)
        {
            AddToClassList(s_UssClassName);
            m_Content = new VisualElement { name = "unity-content-container" };
            m_Content.AddToClassList(s_ContentContainerClassName);
            hierarchy.Add(m_Content);
            m_DragLine = new VisualElement { name = "unity-dragline-anchor" };
            // The drag line is a bare element with no drag handling in this stub, so the panes
            // cannot be resized by dragging as they can in Unity.
            hierarchy.Add(m_DragLine);
            m_FixedPaneIndex = fixedPaneIndex;
            m_FixedPaneInitialDimension = fixedPaneStartDimension;
            this.orientation = orientation;
            // The fixed pane gets its initial size once the panes are in place.
            RegisterCallback<GeometryChangedEvent>(_ =>
            {
                if (!m_FixedDimensionApplied && fixedPane != null)
                {
                    m_FixedDimensionApplied = true;
                    ApplyFixedDimension();
                }
            });
        }

        public override VisualElement contentContainer => m_Content;

        public VisualElement fixedPane => m_Content.childCount > m_FixedPaneIndex ? m_Content[m_FixedPaneIndex] : null;
        public VisualElement flexedPane => m_Content.childCount > 1 - m_FixedPaneIndex ? m_Content[1 - m_FixedPaneIndex] : null;

        public int fixedPaneIndex
        {
            get => m_FixedPaneIndex;
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException(nameof(value), "Only two panes are supported");
                m_FixedPaneIndex = value;
            }
        }

        public float fixedPaneInitialDimension
        {
            get => m_FixedPaneInitialDimension;
            set
            {
                m_FixedPaneInitialDimension = value;
                ApplyFixedDimension();
            }
        }

        public TwoPaneSplitViewOrientation orientation
        {
            get => m_Orientation;
            set
            {
                m_Orientation = value;
                EnableInClassList(s_HorizontalClassName, value == TwoPaneSplitViewOrientation.Horizontal);
                EnableInClassList(s_VerticalClassName, value == TwoPaneSplitViewOrientation.Vertical);
                m_Content.style.flexDirection = value == TwoPaneSplitViewOrientation.Horizontal ? FlexDirection.Row : FlexDirection.Column;
            }
        }

        void ApplyFixedDimension()
        {
            var pane = fixedPane;
            if (pane == null)
                return;
            if (m_Orientation == TwoPaneSplitViewOrientation.Horizontal)
                pane.style.width = m_FixedPaneInitialDimension;
            else
                pane.style.height = m_FixedPaneInitialDimension;
        }

        public void CollapseChild(int index)
        {
            if (m_Content.childCount != 2 || index < 0 || index > 1)
                return;
            UnCollapse();
            m_CollapsedChildIndex = index;
            m_Content[index].style.display = DisplayStyle.None;
            m_DragLine.style.display = DisplayStyle.None;
        }

        public void UnCollapse()
        {
            if (m_CollapsedChildIndex < 0)
                return;
            if (m_Content.childCount > m_CollapsedChildIndex)
                m_Content[m_CollapsedChildIndex].style.display = DisplayStyle.Flex;
            m_DragLine.style.display = DisplayStyle.Flex;
            m_CollapsedChildIndex = -1;
        }
    }
}
