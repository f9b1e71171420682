// Stand-in for Unity's UnityEditor.UIElements toolbar controls and editor fields: Toolbar, ToolbarButton,
// ToolbarMenu, ToolbarSearchField, ToolbarSpacer, ToolbarToggle, ObjectField, ColorField, GradientField,
// BaseMaskField / EnumFlagsField. They are plain UIElements controls (values and events, nothing drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor.UIElements
{
    public interface IToolbarMenuElement
    {
        DropdownMenu menu { get; }
    }

    public class Toolbar : VisualElement
    {
        public static readonly string ussClassName = "unity-toolbar";

        public Toolbar()
        {
            AddToClassList(ussClassName);
        }
    }

    public class ToolbarButton : Button
    {
        public new static readonly string ussClassName = "unity-toolbar-button";

        public ToolbarButton() : this(null) { }

        public ToolbarButton(Action clickEvent) : base(clickEvent)
        {
            AddToClassList(ussClassName);
        }
    }

    public class ToolbarMenu : TextElement, IToolbarMenuElement
    {
        public new static readonly string ussClassName = "unity-toolbar-menu";

        public ToolbarMenu()
        {
            AddToClassList(ussClassName);
            menu = new DropdownMenu();
            this.AddManipulator(new Clickable(() => ShowMenu()));
        }

        public DropdownMenu menu { get; }

        /// <summary>The menu is "shown" (its items can then be chosen); nothing is drawn.</summary>
        public void ShowMenu() => menu.PrepareForDisplay(null);
    }

    public class ToolbarSpacer : VisualElement
    {
        public static readonly string ussClassName = "unity-toolbar-spacer";
        public static readonly string flexibleSpacerVariantUssClassName = ussClassName + "--flexible";

        public ToolbarSpacer()
        {
            AddToClassList(ussClassName);
        }

        public bool flex
        {
            get => ClassListContains(flexibleSpacerVariantUssClassName);
            set
            {
                EnableInClassList(flexibleSpacerVariantUssClassName, value);
                // Unlike Unity's spacer, which only toggles the flexible class and leaves the
                // growing to its style sheet, this stub also sets flexGrow inline: 1 when on, 0
                // when off.
                style.flexGrow = value ? 1f : 0f;
            }
        }
    }

    public class ToolbarToggle : Toggle
    {
        public new static readonly string ussClassName = "unity-toolbar-toggle";

        public ToolbarToggle()
        {
            AddToClassList(ussClassName);
        }
    }

    public abstract class SearchFieldBase<TextInputType, T> : VisualElement, INotifyValueChanged<T>
        where TextInputType : TextInputBaseField<T>, new()
    {
        public static readonly string ussClassName = "unity-search-field-base";
        public static readonly string textUssClassName = ussClassName + "__text-field";
        public static readonly string textInputUssClassName = ussClassName + "__input";
        public static readonly string searchButtonUssClassName = ussClassName + "__search-button";
        public static readonly string cancelButtonUssClassName = ussClassName + "__cancel-button";

        readonly TextInputType m_TextField;
        readonly Button m_SearchButton;
        readonly Button m_CancelButton;

        protected SearchFieldBase()
        {
            AddToClassList(ussClassName);
            m_SearchButton = new Button { name = "unity-search" };
            m_SearchButton.AddToClassList(searchButtonUssClassName);
            hierarchy.Add(m_SearchButton);
            m_TextField = new TextInputType();
            m_TextField.AddToClassList(textUssClassName);
            hierarchy.Add(m_TextField);
            m_TextField.RegisterValueChangedCallback(OnTextFieldValueChanged);
            m_CancelButton = new Button(() => ClearTextField()) { name = "unity-cancel" };
            m_CancelButton.AddToClassList(cancelButtonUssClassName);
            hierarchy.Add(m_CancelButton);
        }

        protected TextInputType textInputField => m_TextField;

        protected Button searchButton => m_SearchButton;

        public string placeholderText { get; set; }

        public T value
        {
            get => m_TextField.value;
            set => m_TextField.value = value;
        }

        public virtual void SetValueWithoutNotify(T newValue) => m_TextField.SetValueWithoutNotify(newValue);

        /// <summary>
        /// Unity's handler uses FieldIsEmpty to switch the cancel button's off style as the text
        /// changes. This stub's handler does nothing, so the cancel button's classes never change.
        /// </summary>
        void OnTextFieldValueChanged(ChangeEvent<T> change)
        {
            // The text field's own change event reaches the listeners of this field as it bubbles up.
        }

        protected abstract void ClearTextField();

        protected abstract bool FieldIsEmpty(T fieldValue);
    }

    public class ToolbarSearchField : SearchFieldBase<TextField, string>
    {
        public new static readonly string ussClassName = "unity-toolbar-search-field";

        public ToolbarSearchField()
        {
            AddToClassList(ussClassName);
        }

        protected override void ClearTextField() => value = string.Empty;

        protected override bool FieldIsEmpty(string fieldValue) => string.IsNullOrEmpty(fieldValue);
    }

    /// <summary>A field holding a reference to a UnityEngine.Object of objectType.</summary>
    public class ObjectField : BaseField<Object>
    {
        public new static readonly string ussClassName = "unity-object-field";
        public new static readonly string labelUssClassName = ussClassName + "__label";
        public new static readonly string inputUssClassName = ussClassName + "__input";
        public static readonly string objectUssClassName = ussClassName + "__object";
        public static readonly string selectorUssClassName = ussClassName + "__selector";

        Type m_ObjectType = typeof(Object);

        public ObjectField() : this(null) { }

        public ObjectField(string label) : base(label, new VisualElement())
        {
            AddToClassList(ussClassName);
            labelElement.AddToClassList(labelUssClassName);
        }

        public Type objectType
        {
            get => m_ObjectType;
            set
            {
                m_ObjectType = value ?? typeof(Object);
                if (this.value != null && !m_ObjectType.IsInstanceOfType(this.value)) this.value = null;
            }
        }

        public bool allowSceneObjects { get; set; } = true;

        public override void SetValueWithoutNotify(Object newValue)
        {
            if (newValue != null && !m_ObjectType.IsInstanceOfType(newValue))
                throw new ArgumentException("Type mismatch: " + newValue.GetType() + " is not a " + m_ObjectType);
            base.SetValueWithoutNotify(newValue);
        }

        /// <summary>What the field shows: "Name (Type)" or "None (Type)".</summary>
        internal override string DescribeValue(Object v) => EditorGUIUtility.ObjectContent(v, m_ObjectType).text;
    }

    public class ColorField : BaseField<Color>
    {
        public new static readonly string ussClassName = "unity-color-field";

        public ColorField() : this(null) { }

        public ColorField(string label) : base(label, new VisualElement())
        {
            AddToClassList(ussClassName);
        }

        public bool showEyeDropper { get; set; } = true;

        public bool showAlpha { get; set; } = true;

        public bool hdr { get; set; }
    }

    public class GradientField : BaseField<Gradient>
    {
        public new static readonly string ussClassName = "unity-gradient-field";

        public GradientField() : this(null) { }

        public GradientField(string label) : base(label, new VisualElement())
        {
            AddToClassList(ussClassName);
        }

        public ColorSpace colorSpace { get; set; } = ColorSpace.Gamma;

        public bool hdr { get; set; }
    }

    /// <summary>A field whose value is a bit mask chosen from named choices.</summary>
    public abstract class BaseMaskField<TChoice> : BasePopupField<TChoice, string>
    {
        List<int> m_ChoicesMasks = new List<int>();

        protected BaseMaskField(string label) : base(label)
        {
        }

        public override List<string> choices
        {
            get => base.choices;
            set => base.choices = value;
        }

        public virtual List<int> choicesMasks
        {
            get => m_ChoicesMasks;
            set => m_ChoicesMasks = value ?? new List<int>();
        }

        internal abstract int ToMask(TChoice value);

        internal abstract TChoice FromMask(int mask);

        /// <summary>The names of the choices set in the current value.</summary>
        public string GetValueText()
        {
            var mask = ToMask(value);
            if (mask == 0) return "Nothing";
            var names = new List<string>();
            var list = choices ?? new List<string>();
            for (int i = 0; i < list.Count && i < m_ChoicesMasks.Count; i++)
                if (m_ChoicesMasks[i] != 0 && (mask & m_ChoicesMasks[i]) == m_ChoicesMasks[i]) names.Add(list[i]);
            return names.Count == list.Count && list.Count > 0 ? "Everything" : names.Count == 1 ? names[0] : "Mixed...";
        }

        internal override string GetValueToDisplay() => GetValueText();

        internal override string GetListItemToDisplay(string item) => item;

        internal override bool IsChosen(string item)
        {
            var index = (choices ?? new List<string>()).IndexOf(item);
            if (index < 0 || index >= m_ChoicesMasks.Count) return false;
            var bit = m_ChoicesMasks[index];
            return bit != 0 && (ToMask(value) & bit) == bit;
        }

        /// <summary>
        /// Picking an item toggles only that choice's bits. Unity's mask menu also has Nothing and
        /// Everything entries that clear or set the whole mask, and this stub has no such entries.
        /// </summary>
        internal override void Choose(string item) => ToggleChoice(item);

        /// <summary>Turns a choice on or off, as picking it in the menu does.</summary>
        public void ToggleChoice(string choice)
        {
            var index = (choices ?? new List<string>()).IndexOf(choice);
            if (index < 0 || index >= m_ChoicesMasks.Count) return;
            var mask = ToMask(value);
            var bit = m_ChoicesMasks[index];
            value = FromMask((mask & bit) == bit ? mask & ~bit : mask | bit);
        }
    }

    public class EnumFlagsField : BaseMaskField<Enum>
    {
        public new static readonly string ussClassName = "unity-enum-flags-field";

        Type m_EnumType;

        public EnumFlagsField() : this(null, null, false) { }

        public EnumFlagsField(Enum defaultValue) : this(null, defaultValue, false) { }

        public EnumFlagsField(Enum defaultValue, bool includeObsoleteValues) : this(null, defaultValue, includeObsoleteValues) { }

        public EnumFlagsField(string label) : this(label, null, false) { }

        public EnumFlagsField(string label, Enum defaultValue) : this(label, defaultValue, false) { }

        public EnumFlagsField(string label, Enum defaultValue, bool includeObsoleteValues) : base(label)
        {
            AddToClassList(ussClassName);
            if (defaultValue != null) Init(defaultValue, includeObsoleteValues);
        }

        public void Init(Enum defaultValue) => Init(defaultValue, false);

        public void Init(Enum defaultValue, bool includeObsoleteValues)
        {
            if (defaultValue == null) throw new ArgumentNullException(nameof(defaultValue));
            m_EnumType = defaultValue.GetType();
            var names = new List<string>();
            var masks = new List<int>();
            foreach (var field in m_EnumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                if (!includeObsoleteValues && field.IsDefined(typeof(ObsoleteAttribute), false)) continue;
                var mask = Convert.ToInt32(field.GetValue(null));
                if (mask == 0) continue;
                var inspectorName = (InspectorNameAttribute)Attribute.GetCustomAttribute(field, typeof(InspectorNameAttribute));
                names.Add(inspectorName != null ? inspectorName.displayName : ObjectNames.NicifyVariableName(field.Name));
                masks.Add(mask);
            }
            choices = names;
            choicesMasks = masks;
            SetValueWithoutNotify(defaultValue);
        }

        internal override int ToMask(Enum value) => value == null ? 0 : Convert.ToInt32(value);

        internal override Enum FromMask(int mask) => m_EnumType == null ? null : (Enum)Enum.ToObject(m_EnumType, mask);
    }
}
