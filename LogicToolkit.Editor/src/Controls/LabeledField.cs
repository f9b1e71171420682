/*
 * A bindable row with a label and an input, laid out like a Unity inspector field using
 * BaseField's USS classes. The label is inserted or removed as its text becomes non-empty or
 * empty, and SetInputElement supplies or replaces the input. When the row attaches to an editor
 * panel under an ancestor with a particular class, it listens for custom-style and geometry
 * changes. It then sizes its label as a share of an ancestor's width, corrected for how deeply the
 * row is nested. BindProperty names the row from a SerializedProperty, and InitializeAlignment
 * applies the aligned class to the row and to matching elements inside its input.
 */
#nullable enable
using Localization;
using LogicToolkit.Editors.Extensions;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class LabeledField : BindableElement
    {
        /// <summary>
        /// Borrowed from BaseField so the row takes Unity's built-in field styling.
        /// </summary>
        public static readonly string BaseUssClass = BaseField<int>.ussClassName;
        public static readonly string LabelUssClass = BaseField<int>.labelUssClassName;
        public static readonly string InputUssClass = BaseField<int>.inputUssClassName;
        public static readonly string NoLabelUssClass = BaseField<int>.noLabelVariantUssClassName;
        public static readonly string LabelDraggerUssClass = BaseField<int>.labelDraggerVariantUssClassName;
        public static readonly string MixedValueLabelUssClass = BaseField<int>.mixedValueLabelUssClassName;
        public static readonly string AlignedUssClass = BaseField<int>.alignedFieldUssClassName;
        /// <summary>
        /// Added or removed on attach, depending on whether an aligning ancestor is found.
        /// </summary>
        private static readonly string s_AlignedPropertyFieldUssClassName = BaseUssClass + StringTable.GetString371();

        /// <summary>
        /// Optional USS overrides for the four layout numbers. OnAttachedToPanel sets the defaults
        /// that they replace.
        /// </summary>
        private static CustomStyleProperty<float> s_LabelWidthRatioProperty =
            new(StringTable.GetString372());

        private static CustomStyleProperty<float> s_LabelExtraPaddingProperty =
            new(StringTable.GetString373());

        private static CustomStyleProperty<float> s_LabelBaseWidthProperty = new(StringTable.GetString374());

        private static CustomStyleProperty<float> s_ExtraContextWidthProperty =
            new(StringTable.GetString375());

        private float m_LabelWidthRatio;
        private float m_LabelExtraPadding;
        private float m_LabelBaseMinWidth;
        private float m_ExtraContextWidth;
        private VisualElement? m_MultiPropertiesContainer;
        private VisualElement? m_MultiPropertyListView;
        private VisualElement? m_InputCache;
        private Label m_Label;

        internal VisualElement? GetInputElement() => m_InputCache;

        /// <summary>
        /// Replaces the input. The old input is detached only if it is still a direct child of this
        /// row. A null argument gives an empty placeholder that ignores picking. The new element is
        /// made focusable, tagged with the input class and appended after the label.
        /// </summary>
        internal void SetInputElement(VisualElement? value)
        {
            if (m_InputCache != null)
            {
                if (m_InputCache.parent == this)
                {
                    m_InputCache.RemoveFromHierarchy();
                }

                m_InputCache = null;
            }

            if (value != null)
            {
                m_InputCache = value;
            }
            else
            {
                m_InputCache = new VisualElement { pickingMode = PickingMode.Ignore };
            }

            m_InputCache.focusable = true;
            m_InputCache.AddToClassList(InputUssClass);
            Add(m_InputCache);
        }

        public Label GetLabelElement() => m_Label;

        private void SetLabelElement(Label value) => m_Label = value;

        public string GetText() => GetLabelElement().text;

        public void SetText(string value)
        {
            // Unchanged text returns early, so the label is neither re-inserted nor its class
            // toggled.
            if (GetLabelElement().text == value)
            {
                return;
            }

            GetLabelElement().text = value;

            // Null or empty text removes the label and marks the row as having no label. Text set
            // on a row whose label was removed re-inserts the label at index 0, so it comes before
            // the input.
            if (string.IsNullOrEmpty(GetLabelElement().text))
            {
                AddToClassList(NoLabelUssClass);
                GetLabelElement().RemoveFromHierarchy();
            }
            else if (!Contains(GetLabelElement()))
            {
                hierarchy.Insert(0, GetLabelElement());
                RemoveFromClassList(NoLabelUssClass);
            }
        }

        /// <summary>
        /// The label starts outside the hierarchy. A non-null name adds it through SetText, while
        /// null leaves only the no-label class. delegatesFocus passes focus to a focusable child,
        /// and the label's tabIndex of -1 keeps it out of the tab order.
        /// </summary>
        internal LabeledField(string? PropertyStylerInvokedclassName)
        {
            // m_HasLabel stays false until InitializeAlignment runs, so until then SetIsAligned
            // only stores its flag.
            m_HasLabel = false;
            m_IsAligned = true;
            this.focusable = true;
            base.tabIndex = 0;
            base.delegatesFocus = true;
            AddToClassList(BaseUssClass);

            var label = new Label();
            label.focusable = true;
            label.tabIndex = -1;
            SetLabelElement(label);
            GetLabelElement().AddToClassList(LabelUssClass);
            if (PropertyStylerInvokedclassName != null)
            {
                SetText(PropertyStylerInvokedclassName);
            }
            else
            {
                AddToClassList(NoLabelUssClass);
            }

            RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel);
            // This constructor adds no input. The two-argument constructor adds one, or a
            // placeholder when given null.
            m_InputCache = null;
        }

        private bool m_HasLabel;
        private bool m_IsAligned;

        internal LabeledField(string? PropertyStylerInvokedclassName, VisualElement? customInputContainer) :
            this(PropertyStylerInvokedclassName)
            => SetInputElement(customInputContainer);

        private void OnAttachedToPanel(AttachToPanelEvent evt)
        {
            // Only editor panels get alignment.
            if (evt.destinationPanel == null || evt.destinationPanel.contextType == ContextType.Player)
            {
                return;
            }

            m_MultiPropertyListView = null;
            m_MultiPropertiesContainer = null;
            // Walks up from the parent. The loop keeps the outermost ancestor with the first class
            // that is found before stopping. It stops at the nearest ancestor with the second
            // class, which becomes the width source.
            for (var parent = (VisualElement?)base.parent; parent != null; parent = parent.parent)
            {
                if (parent.ClassListContains(StringTable.GetString370()))
                {
                    m_MultiPropertyListView = parent;
                }

                if (parent.ClassListContains(StringTable.GetString58()))
                {
                    m_MultiPropertiesContainer = parent;
                    break;
                }
            }

            // Without the first kind of ancestor, the aligned class is removed and no resize
            // handlers are added.
            if (m_MultiPropertyListView == null)
            {
                RemoveFromClassList(s_AlignedPropertyFieldUssClassName);
                return;
            }

            // Defaults used until custom styles resolve: the label gets 45% of the source width,
            // less 37 px of padding, with a 123 px base minimum.
            m_LabelWidthRatio = 0.45f;
            m_LabelExtraPadding = 37;
            m_LabelBaseMinWidth = 123;
            m_ExtraContextWidth = 1;
            base.RegisterCallback<CustomStyleResolvedEvent>(OnCustomResolved);
            AddToClassList(s_AlignedPropertyFieldUssClassName);
            RegisterCallback<GeometryChangedEvent>(OnInspectorWidthChanged);
        }

        private void OnCustomResolved(CustomStyleResolvedEvent e)
        {
            // Each custom property replaces its number only when the style defines it; otherwise
            // the previous value, initially the default, stays.
            if (e.customStyle.TryGetValue(s_LabelWidthRatioProperty, out float widthRatio))
            {
                m_LabelWidthRatio = widthRatio;
            }

            if (e.customStyle.TryGetValue(s_LabelExtraPaddingProperty, out float extraPadding))
            {
                m_LabelExtraPadding = extraPadding;
            }

            if (e.customStyle.TryGetValue(s_LabelBaseWidthProperty, out float baseMinWidth))
            {
                m_LabelBaseMinWidth = baseMinWidth;
            }

            if (e.customStyle.TryGetValue(s_ExtraContextWidthProperty, out float extraContextWidth))
            {
                m_ExtraContextWidth = extraContextWidth;
            }

            AdjustLabelWidth();
        }

        private void OnInspectorWidthChanged(GeometryChangedEvent evt)
            => AdjustLabelWidth();

        private void AdjustLabelWidth()
        {
            // Does nothing unless the aligned class is set and an aligning ancestor was found.
            if (!ClassListContains(AlignedUssClass) || m_MultiPropertyListView == null)
            {
                return;
            }

            // The label's left edge, measured from the list view's content: the extra padding,
            // plus how far this row sits right of the list view, plus the row's own left padding.
            // Example: row at x 120, list view at x 100 with no padding, no row padding, default
            // numbers. The offset is 20, the edge is 57 and the minimum width is 123 - 20 = 103.
            float labelLeftEdge = m_LabelExtraPadding;
            float nestingOffset = worldBound.x
                                  - m_MultiPropertyListView.worldBound.x
                                  - m_MultiPropertyListView.resolvedStyle.paddingLeft;
            labelLeftEdge += nestingOffset;
            labelLeftEdge += resolvedStyle.paddingLeft;

            float labelMinWidth = m_LabelBaseMinWidth - nestingOffset - resolvedStyle.paddingLeft;

            // The stop ancestor's width is preferred when one was found; otherwise the list view's
            // width is used.
            VisualElement widthSource = m_MultiPropertiesContainer != null
                ? m_MultiPropertiesContainer
                : m_MultiPropertyListView;

            {
                // A negative minimum, which deep nesting can produce, is clamped to 0.
                GetLabelElement().style.minWidth = Mathf.Max(labelMinWidth, 0);

                // Continuing the example, a 400 px source gives (400 + 1) * 0.45 - 57 = 123.45.
                // Because the nesting offset is both added to the row's position and taken off the
                // width, the label's right edge lands at about the same x at any depth.
                float labelWidth = (widthSource.resolvedStyle.width + m_ExtraContextWidth) * m_LabelWidthRatio
                                   - labelLeftEdge;

                // Writes only when the width actually changes (the 1e-30 threshold counts any
                // difference). This keeps the geometry handler from restyling on every pass.
                if (Mathf.Abs(GetLabelElement().resolvedStyle.width - labelWidth) > 1e-30f)
                {
                    GetLabelElement().style.width = Mathf.Max(0, labelWidth);
                }
            }
        }

        internal bool GetIsAligned() => m_IsAligned;

        /// <summary>
        /// Before InitializeAlignment the flag is only stored; InitializeAlignment applies it
        /// later.
        /// </summary>
        internal void SetIsAligned(bool value)
        {
            if (m_IsAligned == value)
                return;

            m_IsAligned = value;

            if (m_HasLabel)
            {
                EnableInClassList(AlignedUssClass, m_IsAligned);
            }
        }

        /// <summary>
        /// A null name falls back to the property's localized display name. Managed-reference
        /// properties get no bindingPath, so binding does not attach this row to them directly. The
        /// row's name is a key built from the property, and the label's tooltip comes from the
        /// property.
        /// </summary>
        internal void BindProperty(string? name, SerializedProperty sp)
        {
            name ??= SerializedPropertyExtensions.GetLocalizedDisplayName(sp);

            if (sp.propertyType != SerializedPropertyType.ManagedReference)
            {
                bindingPath = sp.propertyPath;
            }

            base.name = LogicToolkit.Editors.PropertyFieldUtility.BuildPropertyKey(sp);

            SetText(name);
            GetLabelElement().tooltip = sp.tooltip;

            InitializeAlignment();
        }

        /// <summary>
        /// Sets m_HasLabel, tags the label and input with PropertyField's classes, and applies the
        /// aligned class. Elements in the input's subtree that match the query on the base-field
        /// and composite-field class names also get the aligned class. The input element must
        /// already exist.
        /// </summary>
        internal void InitializeAlignment()
        {
            m_HasLabel = true;

            GetLabelElement().AddToClassList(UnityEditor.UIElements.PropertyField.labelUssClassName);
            GetInputElement()!.AddToClassList(UnityEditor.UIElements.PropertyField.inputUssClassName);

            EnableInClassList(AlignedUssClass, m_IsAligned);

            GetInputElement()!.Query<VisualElement>(null, BaseUssClass,
                                                    BaseCompositeField<int, IntegerField, int>.ussClassName)
                .ForEach(child =>
                {
                    child.AddToClassList(AlignedUssClass);
                });
        }
    }
}
