// Stand-in for Unity's UIElements BaseField<T> and the value fields built on it (toggles, text fields, numeric fields, composite vector
// fields, sliders): each keeps its value, shows its label, and sends ChangeEvent<T> when its value changes while it is in a panel.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>, IValueDescription
    {
        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string noLabelVariantUssClassName = ussClassName + "--no-label";
        public static readonly string labelDraggerVariantUssClassName = labelUssClassName + "--with-dragger";
        public static readonly string mixedValueLabelUssClassName = labelUssClassName + "--mixed-value";
        public static readonly string alignedFieldUssClassName = ussClassName + "__aligned";
        public static readonly string mixedValueString = "\u2014";
        /// <summary>The key under which a bound field keeps a copy of its SerializedProperty.</summary>
        public static readonly PropertyName serializedPropertyCopyName = new PropertyName("SerializedPropertyCopyName");

        /// <summary>Runs on each value given to the field before it is taken.</summary>
        public event Func<TValueType, TValueType> onValidateValue;

        VisualElement m_VisualInput;
        TValueType m_Value;
        bool m_ShowMixedValue;

        protected BaseField(string label, VisualElement visualInput)
        {
            focusable = true;
            tabIndex = 0;
            delegatesFocus = true;
            AddToClassList(ussClassName);
            labelElement = new Label { focusable = true, tabIndex = -1 };
            labelElement.AddToClassList(labelUssClassName);
            if (!string.IsNullOrEmpty(label))
                this.label = label;
            else
                AddToClassList(noLabelVariantUssClassName);
            // With no input given, the field makes an empty input container of its own.
            this.visualInput = visualInput ?? new VisualElement { pickingMode = PickingMode.Ignore };
        }

        protected internal VisualElement visualInput
        {
            get => m_VisualInput;
            set
            {
                if (m_VisualInput != null)
                {
                    if (m_VisualInput.hierarchy.parent == this)
                        m_VisualInput.RemoveFromHierarchy();
                    m_VisualInput = null;
                }
                if (value != null)
                {
                    m_VisualInput = value;
                    m_VisualInput.AddToClassList(inputUssClassName);
                    hierarchy.Add(m_VisualInput);
                }
            }
        }

        protected TValueType rawValue
        {
            get => m_Value;
            set => m_Value = value;
        }

        public virtual TValueType value
        {
            get => m_Value;
            set
            {
                if (onValidateValue != null) value = onValidateValue(value);
                if (!EqualsCurrentValue(value) || showMixedValue)
                {
                    var previousValue = m_Value;
                    SetValueWithoutNotify(value);
                    showMixedValue = false;
                    if (panel != null)
                    {
                        using (var evt = ChangeEvent<TValueType>.GetPooled(previousValue, m_Value))
                        {
                            evt.target = this;
                            SendEvent(evt);
                        }
                    }
                }
            }
        }

        internal virtual bool EqualsCurrentValue(TValueType value) => EqualityComparer<TValueType>.Default.Equals(m_Value, value);

        public Label labelElement { get; private set; }

        public string label
        {
            get => labelElement.text;
            set
            {
                if (labelElement.text == value)
                    return;
                labelElement.text = value;
                if (string.IsNullOrEmpty(value))
                {
                    AddToClassList(noLabelVariantUssClassName);
                    labelElement.RemoveFromHierarchy();
                }
                else if (labelElement.hierarchy.parent != this)
                {
                    hierarchy.Insert(0, labelElement);
                    RemoveFromClassList(noLabelVariantUssClassName);
                }
            }
        }

        public bool showMixedValue
        {
            get => m_ShowMixedValue;
            set
            {
                if (value == m_ShowMixedValue)
                    return;
                m_ShowMixedValue = value;
                UpdateMixedValueContent();
            }
        }

        protected virtual void UpdateMixedValueContent() { }

        public virtual void SetValueWithoutNotify(TValueType newValue)
        {
            m_Value = newValue;
            if (!string.IsNullOrEmpty(viewDataKey))
                SaveViewData();
            MarkDirtyRepaint();
        }

        internal virtual void SaveViewData() { }

        string IValueDescription.valueDescription => (label != null ? label + ": " : string.Empty) + (showMixedValue ? mixedValueString : DescribeValue(m_Value));

        internal virtual string DescribeValue(TValueType v) => v?.ToString() ?? "null";
    }

    // ---------------------------------------------------------------- toggles

    public abstract class BaseBoolField : BaseField<bool>
    {
        protected Label m_Label;
        protected readonly VisualElement m_CheckMark;
        internal Clickable m_Clickable;

        public BaseBoolField(string label) : base(label, null)
        {
            m_CheckMark = new VisualElement { name = "unity-checkmark", pickingMode = PickingMode.Ignore };
            visualInput.Add(m_CheckMark);
            visualInput.pickingMode = PickingMode.Position;
            m_Clickable = new Clickable(OnClickEvent);
            this.AddManipulator(m_Clickable);
            RegisterCallback<NavigationSubmitEvent>(OnNavigationSubmit);
        }

        public bool toggleOnLabelClick { get; set; } = true;

        public string text
        {
            get => m_Label?.text;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (m_Label == null)
                    {
                        m_Label = new Label { pickingMode = PickingMode.Ignore };
                        m_Label.AddToClassList(Toggle.textUssClassName);
                        visualInput.Add(m_Label);
                    }
                    m_Label.text = value;
                }
                else if (m_Label != null)
                {
                    m_Label.RemoveFromHierarchy();
                    m_Label = null;
                }
            }
        }

        public override void SetValueWithoutNotify(bool newValue)
        {
            base.SetValueWithoutNotify(newValue);
            EnableInClassList("unity-toggle--checked", newValue);
            m_CheckMark?.EnableInClassList("unity-toggle__checkmark--checked", newValue);
        }

        void OnNavigationSubmit(NavigationSubmitEvent evt)
        {
            ToggleValue();
            evt.StopPropagation();
        }

        void OnClickEvent(EventBase evt)
        {
            if (evt is NavigationSubmitEvent)
                return;
            ToggleValue();
        }

        protected virtual void ToggleValue() => value = !value;

        protected override void UpdateMixedValueContent()
        {
            m_CheckMark?.EnableInClassList(mixedValueLabelUssClassName, showMixedValue);
        }
    }

    public class Toggle : BaseBoolField
    {
        public new static readonly string ussClassName = "unity-toggle";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string noTextVariantUssClassName = ussClassName + "--no-text";
        public static readonly string checkmarkUssClassName = ussClassName + "__checkmark";
        public static readonly string textUssClassName = ussClassName + "__text";
        public static readonly string mixedValuesUssClassName = ussClassName + "__mixed-values";

        public Toggle() : this(null) { }

        public Toggle(string label) : base(label)
        {
            AddToClassList(ussClassName);
            AddToClassList(noTextVariantUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            labelElement.AddToClassList(labelUssClassName);
            m_CheckMark.AddToClassList(checkmarkUssClassName);
        }
    }

    // ---------------------------------------------------------------- text input

    public enum ScrollerVisibility
    {
        Auto = 0,
        AlwaysVisible = 1,
        Hidden = 2
    }

    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        public new static readonly string ussClassName = "unity-base-text-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string singleLineInputUssClassName = inputUssClassName + "--single-line";
        public static readonly string multilineInputUssClassName = inputUssClassName + "--multiline";
        public static readonly string placeholderUssClassName = ussClassName + "__placeholder";
        public static readonly string textInputUssName = "unity-text-input";

        string m_Text = string.Empty;
        readonly TextElement m_TextElement;
        bool m_AllSelected;

        protected TextInputBaseField(string label, int maxLength, bool isPasswordField, char maskChar, VisualElement textInputBase)
            : base(label, textInputBase ?? new VisualElement { name = textInputUssName })
        {
            tabIndex = 0;
            delegatesFocus = true;
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            visualInput.AddToClassList(singleLineInputUssClassName);
            visualInput.focusable = true;
            this.maxLength = maxLength;
            this.isPasswordField = isPasswordField;
            this.maskChar = maskChar;
            m_TextElement = new TextElement { pickingMode = PickingMode.Ignore };
            visualInput.Add(m_TextElement);
            RegisterCallback<KeyDownEvent>(OnKeyDown);
            RegisterCallback<FocusEvent>(OnFocus, TrickleDown.TrickleDown);
            RegisterCallback<BlurEvent>(OnBlur, TrickleDown.TrickleDown);
        }

        public string text
        {
            get => m_Text;
            protected internal set
            {
                m_Text = value ?? string.Empty;
                m_TextElement.text = isPasswordField ? new string(maskChar, m_Text.Length) : m_Text;
                MarkDirtyRepaint();
            }
        }

        public bool isReadOnly { get; set; }
        public bool isPasswordField { get; set; }
        public char maskChar { get; set; }
        public int maxLength { get; set; }
        public bool isDelayed { get; set; }
        public bool selectAllOnFocus { get; set; } = true;
        public bool selectAllOnMouseUp { get; set; } = true;
        public bool doubleClickSelectsWord { get; set; } = true;
        public bool tripleClickSelectsLine { get; set; } = true;
        public bool hideMobileInput { get; set; }
        public bool autoCorrection { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public int cursorIndex { get; private set; }
        public int selectIndex { get; private set; }
        public string textPlaceholder { get; set; }

        public void SelectAll()
        {
            m_AllSelected = true;
            selectIndex = 0;
            cursorIndex = m_Text.Length;
        }

        public void SelectNone()
        {
            m_AllSelected = false;
            selectIndex = cursorIndex = m_Text.Length;
        }

        public void SelectRange(int cursorIndex, int selectionIndex)
        {
            this.cursorIndex = Math.Clamp(cursorIndex, 0, m_Text.Length);
            selectIndex = Math.Clamp(selectionIndex, 0, m_Text.Length);
            m_AllSelected = this.cursorIndex != selectIndex && Math.Min(this.cursorIndex, selectIndex) == 0 && Math.Max(this.cursorIndex, selectIndex) == m_Text.Length;
        }

        internal virtual bool multilineEdit => false;

        /// <summary>Turns the edited text into a value (numeric fields parse it).</summary>
        internal abstract TValueType ParseText(string str);

        internal abstract string FormatValue(TValueType value);

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            text = FormatValue(newValue);
        }

        void CommitText()
        {
            value = ParseText(m_Text);
            text = FormatValue(value);
        }

        void OnFocus(FocusEvent evt)
        {
            if (selectAllOnFocus)
                SelectAll();
        }

        void OnBlur(BlurEvent evt)
        {
            if (isDelayed)
                CommitText();
            SelectNone();
        }

        /// <summary>Plain text editing: typed characters are inserted at the end (or replace a full selection), Backspace deletes, Enter commits.</summary>
        void OnKeyDown(KeyDownEvent evt)
        {
            if (isReadOnly || !enabledInHierarchy)
                return;
            string edited = m_Text;
            bool commit = false;
            if (evt.keyCode == KeyCode.Backspace)
            {
                edited = m_AllSelected ? string.Empty : edited.Length > 0 ? edited.Substring(0, edited.Length - 1) : edited;
            }
            else if ((evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter) && !multilineEdit)
            {
                commit = true;
            }
            else if (evt.character != '\0' && (evt.character >= ' ' || (evt.character == '\n' && multilineEdit)))
            {
                edited = (m_AllSelected ? string.Empty : edited) + evt.character;
                if (maxLength >= 0 && edited.Length > maxLength)
                    edited = edited.Substring(0, maxLength);
            }
            else
            {
                // Keys with no printable character and no Backspace or Enter meaning reach this
                // point and are left unhandled, so arrows, Home and End neither move the cursor
                // nor change the selection. In Unity's text fields those keys do move the cursor
                // and selection.
                return;
            }
            m_AllSelected = false;
            if (edited != m_Text)
            {
                text = edited;
                cursorIndex = selectIndex = edited.Length;
                if (!isDelayed)
                    value = ParseText(edited);
            }
            if (commit)
                CommitText();
            evt.StopPropagation();
        }

        internal override string DescribeValue(TValueType v) => FormatValue(v);
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7
    }

    public class TextField : TextInputBaseField<string>
    {
        public new static readonly string ussClassName = "unity-text-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        bool m_Multiline;

        public TextField() : this(null) { }

        public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar)
            : this(null, maxLength, multiline, isPasswordField, maskChar) { }

        public TextField(string label) : this(label, -1, false, false, '*') { }

        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar)
            : base(label, maxLength, isPasswordField, maskChar, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            this.multiline = multiline;
            SetValueWithoutNotify(string.Empty);
        }

        public bool multiline
        {
            get => m_Multiline;
            set
            {
                m_Multiline = value;
                visualInput.EnableInClassList(multilineInputUssClassName, value);
                visualInput.EnableInClassList(singleLineInputUssClassName, !value);
            }
        }

        internal override bool multilineEdit => m_Multiline;

        public override string value
        {
            get => base.value;
            set => base.value = value;
        }

        public override void SetValueWithoutNotify(string newValue) => base.SetValueWithoutNotify(newValue);

        internal override string ParseText(string str) => str;
        internal override string FormatValue(string value) => value ?? string.Empty;
    }

    public abstract class TextValueField<TValueType> : TextInputBaseField<TValueType>
    {
        protected TextValueField(string label, int maxLength, VisualElement textValueInput = null)
            : base(label, maxLength, false, '*', textValueInput)
        {
        }

        public string formatString { get; set; }

        public abstract void ApplyInputDeviceDelta(Vector3 delta, DeltaSpeed speed, TValueType startValue);

        protected abstract string ValueToString(TValueType value);
        protected abstract TValueType StringToValue(string str);

        internal override TValueType ParseText(string str) => StringToValue(str);

        internal override string FormatValue(TValueType value) => ValueToString(value);

        public void StartDragging() { }
        public void StopDragging() { }
    }

    public enum DeltaSpeed
    {
        Fast,
        Normal,
        Slow
    }

    internal static class NumberParsing
    {
        /// <summary>
        /// Only a plain invariant-culture number parses here; any other text, such as "2*3", falls
        /// back to the field's current value. Unity's numeric fields evaluate such text as a math
        /// expression, so "2*3" gives 6 there.
        /// </summary>
        internal static double Evaluate(string s, double fallback) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : fallback;
    }

    public class IntegerField : TextValueField<int>
    {
        public new static readonly string ussClassName = "unity-integer-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        public IntegerField() : this(null) { }
        public IntegerField(int maxLength) : this(null, maxLength) { }
        public IntegerField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0);
        }

        protected override string ValueToString(int v) => v.ToString(formatString, CultureInfo.InvariantCulture);
        protected override int StringToValue(string str) => (int)Math.Clamp(Math.Round(NumberParsing.Evaluate(str, rawValue)), int.MinValue, int.MaxValue);
        /// <summary>
        /// The speed argument is ignored and delta.x is rounded and added as it is, so a delta of
        /// 2.6 from a start of 10 gives 13. Unity scales the drag delta by a sensitivity and by the
        /// speed (faster or slower) before adding it.
        /// </summary>
        public override void ApplyInputDeviceDelta(Vector3 delta, DeltaSpeed speed, int startValue) => value = startValue + (int)Math.Round(delta.x);
    }

    public class LongField : TextValueField<long>
    {
        public new static readonly string ussClassName = "unity-long-field";

        public LongField() : this(null) { }
        public LongField(int maxLength) : this(null, maxLength) { }
        public LongField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0);
        }

        protected override string ValueToString(long v) => v.ToString(formatString, CultureInfo.InvariantCulture);
        protected override long StringToValue(string str) =>
            long.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l : (long)Math.Round(NumberParsing.Evaluate(str, rawValue));
        public override void ApplyInputDeviceDelta(Vector3 delta, DeltaSpeed speed, long startValue) => value = startValue + (long)Math.Round(delta.x);
    }

    public class UnsignedIntegerField : TextValueField<uint>
    {
        public new static readonly string ussClassName = "unity-unsigned-integer-field";

        public UnsignedIntegerField() : this(null) { }
        public UnsignedIntegerField(int maxLength) : this(null, maxLength) { }
        public UnsignedIntegerField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0);
        }

        protected override string ValueToString(uint v) => v.ToString(formatString, CultureInfo.InvariantCulture);
        protected override uint StringToValue(string str) => (uint)Math.Clamp(Math.Round(NumberParsing.Evaluate(str, rawValue)), uint.MinValue, uint.MaxValue);
        public override void ApplyInputDeviceDelta(Vector3 delta, DeltaSpeed speed, uint startValue) => value = (uint)Math.Max(0, startValue + Math.Round(delta.x));
    }

    public class UnsignedLongField : TextValueField<ulong>
    {
        public new static readonly string ussClassName = "unity-unsigned-long-field";

        public UnsignedLongField() : this(null) { }
        public UnsignedLongField(int maxLength) : this(null, maxLength) { }
        public UnsignedLongField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0);
        }

        protected override string ValueToString(ulong v) => v.ToString(formatString, CultureInfo.InvariantCulture);
        protected override ulong StringToValue(string str) =>
            ulong.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) ? l : (ulong)Math.Max(0, Math.Round(NumberParsing.Evaluate(str, rawValue)));
        public override void ApplyInputDeviceDelta(Vector3 delta, DeltaSpeed speed, ulong startValue) => value = (ulong)Math.Max(0, startValue + Math.Round(delta.x));
    }

    public class FloatField : TextValueField<float>
    {
        public new static readonly string ussClassName = "unity-float-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        public FloatField() : this(null) { }
        public FloatField(int maxLength) : this(null, maxLength) { }
        public FloatField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0f);
        }

        protected override string ValueToString(float v) => v.ToString(formatString ?? "R", CultureInfo.InvariantCulture);
        protected override float StringToValue(string str) => (float)NumberParsing.Evaluate(str, rawValue);
        public override void ApplyInputDeviceDelta(Vector3 delta, DeltaSpeed speed, float startValue) => value = startValue + delta.x;
    }

    public class DoubleField : TextValueField<double>
    {
        public new static readonly string ussClassName = "unity-double-field";

        public DoubleField() : this(null) { }
        public DoubleField(int maxLength) : this(null, maxLength) { }
        public DoubleField(string label, int maxLength = 1000) : base(label, maxLength)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(0d);
        }

        protected override string ValueToString(double v) => v.ToString(formatString ?? "R", CultureInfo.InvariantCulture);
        protected override double StringToValue(string str) => NumberParsing.Evaluate(str, rawValue);
        public override void ApplyInputDeviceDelta(Vector3 delta, DeltaSpeed speed, double startValue) => value = startValue + delta.x;
    }

    // ---------------------------------------------------------------- composite fields

    public abstract class BaseCompositeField<TValueType, TField, TFieldValue> : BaseField<TValueType>
        where TField : TextValueField<TFieldValue>, new()
    {
        public new static readonly string ussClassName = "unity-composite-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string spacerUssClassName = ussClassName + "__field-spacer";
        public static readonly string multilineVariantUssClassName = ussClassName + "--multi-line";
        public static readonly string fieldGroupUssClassName = ussClassName + "__field-group";
        public static readonly string fieldUssClassName = ussClassName + "__field";
        public static readonly string firstFieldVariantUssClassName = fieldUssClassName + "--first";
        public static readonly string twoLinesVariantUssClassName = ussClassName + "--two-lines";

        internal struct FieldDescription
        {
            public readonly string name;
            public readonly Func<TValueType, TFieldValue> read;
            public readonly WriteDelegate write;

            public delegate void WriteDelegate(ref TValueType val, TFieldValue fieldValue);

            public FieldDescription(string name, Func<TValueType, TFieldValue> read, WriteDelegate write)
            {
                this.name = name;
                this.read = read;
                this.write = write;
            }
        }

        readonly List<TField> m_Fields = new List<TField>();
        readonly FieldDescription[] m_Descriptions;

        /// <summary>
        /// fieldsByLine is taken but not used, so every sub-field goes into the one input row.
        /// Unity uses it to lay the sub-fields out over one or more lines.
        /// </summary>
        internal BaseCompositeField(string label, int fieldsByLine, FieldDescription[] descriptions) : base(label, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            m_Descriptions = descriptions;
            foreach (var d in descriptions)
            {
                var field = new TField { label = d.name };
                field.AddToClassList(fieldUssClassName);
                var desc = d;
                field.RegisterCallback<ChangeEvent<TFieldValue>>(e =>
                {
                    var v = value;
                    desc.write(ref v, e.newValue);
                    e.StopPropagation();
                    value = v;
                });
                visualInput.Add(field);
                m_Fields.Add(field);
            }
            if (m_Fields.Count > 0)
                m_Fields[0].AddToClassList(firstFieldVariantUssClassName);
        }

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            for (int i = 0; i < m_Fields.Count; i++)
                m_Fields[i].SetValueWithoutNotify(m_Descriptions[i].read(newValue));
        }
    }

    public class Vector2Field : BaseCompositeField<Vector2, FloatField, float>
    {
        public new static readonly string ussClassName = "unity-vector2-field";

        public Vector2Field() : this(null) { }

        public Vector2Field(string label) : base(label, 2, new[]
        {
            new FieldDescription("X", r => r.x, (ref Vector2 r, float v) => r.x = v),
            new FieldDescription("Y", r => r.y, (ref Vector2 r, float v) => r.y = v)
        })
        {
            AddToClassList(ussClassName);
        }
    }

    public class Vector3Field : BaseCompositeField<Vector3, FloatField, float>
    {
        public new static readonly string ussClassName = "unity-vector3-field";

        public Vector3Field() : this(null) { }

        public Vector3Field(string label) : base(label, 3, new[]
        {
            new FieldDescription("X", r => r.x, (ref Vector3 r, float v) => r.x = v),
            new FieldDescription("Y", r => r.y, (ref Vector3 r, float v) => r.y = v),
            new FieldDescription("Z", r => r.z, (ref Vector3 r, float v) => r.z = v)
        })
        {
            AddToClassList(ussClassName);
        }
    }

    public class Vector4Field : BaseCompositeField<Vector4, FloatField, float>
    {
        public new static readonly string ussClassName = "unity-vector4-field";

        public Vector4Field() : this(null) { }

        public Vector4Field(string label) : base(label, 4, new[]
        {
            new FieldDescription("X", r => r.x, (ref Vector4 r, float v) => r.x = v),
            new FieldDescription("Y", r => r.y, (ref Vector4 r, float v) => r.y = v),
            new FieldDescription("Z", r => r.z, (ref Vector4 r, float v) => r.z = v),
            new FieldDescription("W", r => r.w, (ref Vector4 r, float v) => r.w = v)
        })
        {
            AddToClassList(ussClassName);
        }
    }

    public class Vector2IntField : BaseCompositeField<Vector2Int, IntegerField, int>
    {
        public new static readonly string ussClassName = "unity-vector2-int-field";

        public Vector2IntField() : this(null) { }

        public Vector2IntField(string label) : base(label, 2, new[]
        {
            new FieldDescription("X", r => r.x, (ref Vector2Int r, int v) => r.x = v),
            new FieldDescription("Y", r => r.y, (ref Vector2Int r, int v) => r.y = v)
        })
        {
            AddToClassList(ussClassName);
        }
    }

    public class Vector3IntField : BaseCompositeField<Vector3Int, IntegerField, int>
    {
        public new static readonly string ussClassName = "unity-vector3-int-field";

        public Vector3IntField() : this(null) { }

        public Vector3IntField(string label) : base(label, 3, new[]
        {
            new FieldDescription("X", r => r.x, (ref Vector3Int r, int v) => r.x = v),
            new FieldDescription("Y", r => r.y, (ref Vector3Int r, int v) => r.y = v),
            new FieldDescription("Z", r => r.z, (ref Vector3Int r, int v) => r.z = v)
        })
        {
            AddToClassList(ussClassName);
        }
    }

    // ---------------------------------------------------------------- sliders

    public enum SliderDirection
    {
        Horizontal = 0,
        Vertical = 1
    }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        public new static readonly string ussClassName = "unity-base-slider";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string horizontalVariantUssClassName = ussClassName + "--horizontal";
        public static readonly string verticalVariantUssClassName = ussClassName + "--vertical";
        public static readonly string dragContainerUssClassName = ussClassName + "__drag-container";
        public static readonly string trackerUssClassName = ussClassName + "__tracker";
        public static readonly string draggerUssClassName = ussClassName + "__dragger";
        public static readonly string textFieldClassName = ussClassName + "__text-field";

        TValueType m_LowValue;
        TValueType m_HighValue;
        SliderDirection m_Direction;

        internal BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            this.direction = direction;
            this.pageSize = pageSize;
            m_LowValue = start;
            m_HighValue = end;
        }

        public TValueType lowValue
        {
            get => m_LowValue;
            set
            {
                m_LowValue = value;
                SetValueWithoutNotify(rawValue);
            }
        }

        public TValueType highValue
        {
            get => m_HighValue;
            set
            {
                m_HighValue = value;
                SetValueWithoutNotify(rawValue);
            }
        }

        public TValueType range => SliderRange();
        public virtual float pageSize { get; set; }
        /// <summary>
        /// This is only stored, and the slider gets no text field when it is set. In Unity, setting
        /// it adds or removes a text field beside the slider, and the slider itself builds drag
        /// container, tracker and dragger child elements, which this stub never makes.
        /// </summary>
        public bool showInputField { get; set; }
        public bool inverted { get; set; }
        public bool fill { get; set; }

        public SliderDirection direction
        {
            get => m_Direction;
            set
            {
                m_Direction = value;
                EnableInClassList(horizontalVariantUssClassName, value == SliderDirection.Horizontal);
                EnableInClassList(verticalVariantUssClassName, value == SliderDirection.Vertical);
            }
        }

        internal abstract TValueType SliderRange();

        TValueType Clamp(TValueType v)
        {
            var lo = m_LowValue.CompareTo(m_HighValue) <= 0 ? m_LowValue : m_HighValue;
            var hi = m_LowValue.CompareTo(m_HighValue) <= 0 ? m_HighValue : m_LowValue;
            if (v.CompareTo(lo) < 0)
                return lo;
            if (v.CompareTo(hi) > 0)
                return hi;
            return v;
        }

        public override TValueType value
        {
            get => base.value;
            set => base.value = Clamp(value);
        }

        public override void SetValueWithoutNotify(TValueType newValue) => base.SetValueWithoutNotify(Clamp(newValue));
    }

    public class Slider : BaseSlider<float>
    {
        public new static readonly string ussClassName = "unity-slider";

        public Slider() : this(null) { }
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : this(null, start, end, direction, pageSize) { }

        public Slider(string label, float start = 0, float end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, start, end, direction, pageSize)
        {
            AddToClassList(ussClassName);
        }

        internal override float SliderRange() => Math.Abs(highValue - lowValue);
    }

    public class SliderInt : BaseSlider<int>
    {
        public new static readonly string ussClassName = "unity-slider-int";

        public SliderInt() : this(null) { }
        public SliderInt(int start, int end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : this(null, start, end, direction, pageSize) { }

        public SliderInt(string label, int start = 0, int end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, start, end, direction, pageSize)
        {
            AddToClassList(ussClassName);
        }

        internal override int SliderRange() => Math.Abs(highValue - lowValue);
    }
}
