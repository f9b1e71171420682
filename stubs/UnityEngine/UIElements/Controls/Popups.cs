// Stand-in for Unity's UIElements popup fields (BasePopupField, PopupField<T>, EnumField): the field shows the chosen value's text; clicking
// its input shows a DropdownMenu of the choices through the panel's contextual menu manager (a host or test picks an item from it).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine.UIElements
{
    public abstract class BasePopupField<TValueType, TValueChoice> : BaseField<TValueType>
    {
        public new static readonly string ussClassName = "unity-base-popup-field";
        public static readonly string textUssClassName = ussClassName + "__text";
        public static readonly string arrowUssClassName = ussClassName + "__arrow";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        internal List<TValueChoice> m_Choices;
        internal readonly TextElement m_TextElement;
        internal readonly VisualElement m_ArrowElement;

        protected TextElement textElement => m_TextElement;

        internal BasePopupField() : this(null) { }

        internal BasePopupField(string label) : base(label, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            visualInput.pickingMode = PickingMode.Position;
            m_TextElement = new TextElement { pickingMode = PickingMode.Ignore };
            m_TextElement.AddToClassList(textUssClassName);
            visualInput.Add(m_TextElement);
            m_ArrowElement = new VisualElement { pickingMode = PickingMode.Ignore };
            m_ArrowElement.AddToClassList(arrowUssClassName);
            visualInput.Add(m_ArrowElement);
            m_Choices = new List<TValueChoice>();
            visualInput.RegisterCallback<PointerDownEvent>(OnPointerDown);
            RegisterCallback<NavigationSubmitEvent>(e => ShowMenu());
        }

        public virtual List<TValueChoice> choices
        {
            get => m_Choices;
            set
            {
                m_Choices = value ?? throw new ArgumentNullException(nameof(value));
                SetValueWithoutNotify(rawValue);
            }
        }

        public string text => m_TextElement.text;

        internal abstract string GetValueToDisplay();
        internal abstract string GetListItemToDisplay(TValueChoice item);
        internal abstract bool IsChosen(TValueChoice item);
        internal abstract void Choose(TValueChoice item);

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            m_TextElement.text = GetValueToDisplay();
        }

        protected override void UpdateMixedValueContent()
        {
            m_TextElement.text = showMixedValue ? mixedValueString : GetValueToDisplay();
        }

        void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button == (int)MouseButton.LeftMouse)
            {
                ShowMenu();
                evt.StopPropagation();
            }
        }

        /// <summary>Builds the menu of choices and shows it (the panel's contextual menu manager keeps it as the last menu).</summary>
        internal void ShowMenu()
        {
            var menu = new DropdownMenu();
            foreach (var item in m_Choices)
            {
                var choice = item;
                menu.AppendAction(GetListItemToDisplay(choice), _ => Choose(choice),
                    _ => IsChosen(choice) ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal);
            }
            menu.PrepareForDisplay(null);
            panel?.contextualMenuManager?.DoDisplayMenu(menu, null, this);
        }

        internal override string DescribeValue(TValueType v) => GetValueToDisplay();
    }

    public class PopupField<T> : BasePopupField<T, T>
    {
        public new static readonly string ussClassName = "unity-popup-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        internal const int kPopupFieldDefaultIndex = -1;

        Func<T, string> m_FormatSelectedValueCallback;
        Func<T, string> m_FormatListItemCallback;
        int m_Index = kPopupFieldDefaultIndex;

        public PopupField() : this(null) { }

        public PopupField(string label = null) : base(label)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
        }

        public PopupField(List<T> choices, T defaultValue, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null)
            : this(null, choices, defaultValue, formatSelectedValueCallback, formatListItemCallback) { }

        public PopupField(string label, List<T> choices, T defaultValue, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices ?? throw new ArgumentNullException(nameof(choices));
            m_FormatSelectedValueCallback = formatSelectedValueCallback;
            m_FormatListItemCallback = formatListItemCallback;
            SetValueWithoutNotify(defaultValue);
        }

        public PopupField(List<T> choices, int defaultIndex, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null)
            : this(null, choices, defaultIndex, formatSelectedValueCallback, formatListItemCallback) { }

        public PopupField(string label, List<T> choices, int defaultIndex, Func<T, string> formatSelectedValueCallback = null, Func<T, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices ?? throw new ArgumentNullException(nameof(choices));
            m_FormatSelectedValueCallback = formatSelectedValueCallback;
            m_FormatListItemCallback = formatListItemCallback;
            index = defaultIndex;
        }

        public virtual Func<T, string> formatSelectedValueCallback
        {
            get => m_FormatSelectedValueCallback;
            set
            {
                m_FormatSelectedValueCallback = value;
                m_TextElement.text = GetValueToDisplay();
            }
        }

        public virtual Func<T, string> formatListItemCallback
        {
            get => m_FormatListItemCallback;
            set => m_FormatListItemCallback = value;
        }

        public override T value
        {
            get => base.value;
            set
            {
                m_Index = m_Choices?.IndexOf(value) ?? kPopupFieldDefaultIndex;
                base.value = value;
            }
        }

        public override void SetValueWithoutNotify(T newValue)
        {
            m_Index = m_Choices?.IndexOf(newValue) ?? kPopupFieldDefaultIndex;
            base.SetValueWithoutNotify(newValue);
        }

        public int index
        {
            get => m_Index;
            set
            {
                if (value == m_Index)
                    return;
                m_Index = value;
                if (m_Index >= 0 && m_Index < m_Choices.Count)
                    this.value = m_Choices[m_Index];
                else
                    this.value = default;
            }
        }

        internal override string GetValueToDisplay()
        {
            if (m_FormatSelectedValueCallback != null)
                return m_FormatSelectedValueCallback(value);
            return value?.ToString() ?? string.Empty;
        }

        internal override string GetListItemToDisplay(T item)
        {
            if (m_FormatListItemCallback != null)
                return m_FormatListItemCallback(item);
            return item?.ToString() ?? string.Empty;
        }

        internal override bool IsChosen(T item) => EqualityComparer<T>.Default.Equals(item, value);
        internal override void Choose(T item) => value = item;
    }

    public class EnumField : BaseField<Enum>
    {
        public new static readonly string ussClassName = "unity-enum-field";
        public static readonly string textUssClassName = ussClassName + "__text";
        public static readonly string arrowUssClassName = ussClassName + "__arrow";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";

        Type m_EnumType;
        readonly TextElement m_TextElement;
        readonly VisualElement m_ArrowElement;

        public EnumField() : this((string)null) { }

        public EnumField(Enum defaultValue) : this(null, defaultValue) { }

        public EnumField(string label, Enum defaultValue = null) : base(label, null)
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
            visualInput.AddToClassList(inputUssClassName);
            visualInput.pickingMode = PickingMode.Position;
            m_TextElement = new TextElement { pickingMode = PickingMode.Ignore };
            m_TextElement.AddToClassList(textUssClassName);
            visualInput.Add(m_TextElement);
            m_ArrowElement = new VisualElement { pickingMode = PickingMode.Ignore };
            m_ArrowElement.AddToClassList(arrowUssClassName);
            visualInput.Add(m_ArrowElement);
            visualInput.RegisterCallback<PointerDownEvent>(OnPointerDown);
            RegisterCallback<NavigationSubmitEvent>(e => ShowMenu());
            if (defaultValue != null)
                Init(defaultValue);
        }

        public string text => m_TextElement.text;

        public bool includeObsoleteValues { get; set; }

        protected TextElement textElement => m_TextElement;

        public void Init(Enum defaultValue) => Init(defaultValue, false);

        public void Init(Enum defaultValue, bool includeObsoleteValues)
        {
            if (defaultValue == null)
                throw new ArgumentNullException(nameof(defaultValue));
            this.includeObsoleteValues = includeObsoleteValues;
            m_EnumType = defaultValue.GetType();
            SetValueWithoutNotify(defaultValue);
        }

        public override void SetValueWithoutNotify(Enum newValue)
        {
            if (newValue != null && m_EnumType == null)
                m_EnumType = newValue.GetType();
            base.SetValueWithoutNotify(newValue);
            m_TextElement.text = DisplayName(newValue);
        }

        protected override void UpdateMixedValueContent()
        {
            m_TextElement.text = showMixedValue ? mixedValueString : DisplayName(value);
        }

        internal static string DisplayName(Enum value)
        {
            if (value == null)
                return string.Empty;
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            var inspectorName = field?.GetCustomAttribute<InspectorNameAttribute>();
            if (inspectorName != null)
                return inspectorName.displayName;
            return Nicify(name);
        }

        static string Nicify(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                var c = name[i];
                if (i == 0)
                {
                    sb.Append(char.ToUpperInvariant(c));
                    continue;
                }
                if (char.IsUpper(c) && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                    sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button == (int)MouseButton.LeftMouse)
            {
                ShowMenu();
                evt.StopPropagation();
            }
        }

        internal void ShowMenu()
        {
            if (m_EnumType == null)
                return;
            var menu = new DropdownMenu();
            foreach (var field in m_EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!includeObsoleteValues && field.GetCustomAttribute<ObsoleteAttribute>() != null)
                    continue;
                var v = (Enum)field.GetValue(null);
                menu.AppendAction(DisplayName(v), _ => value = v,
                    _ => Equals(v, value) ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal);
            }
            menu.PrepareForDisplay(null);
            panel?.contextualMenuManager?.DoDisplayMenu(menu, null, this);
        }
    }
}
