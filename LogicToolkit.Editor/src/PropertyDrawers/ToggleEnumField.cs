/*
 * Builds a single-row field for a LogicalCondition from two bound children: a toggle restyled to
 * look like a button, and an enum field. Each child is bound by its own relative path.
 */
#nullable enable

using Controls;

using Localization;

using LogicToolkit.Editors;

using UnityEditor;

using UnityEngine.UIElements;

namespace PropertyDrawers
{
	class ToggleEnumField : BaseFieldExt<Internal.LogicalCondition>
	{
		Toggle m_Toggle;
		EnumField m_EnumField;

		/// <summary>
		/// The toggle drawn as a button, whose variant style its owner switches.
		/// </summary>
		public Toggle wrapper => m_Toggle;

		public ToggleEnumField() : this(null)
		{

		}

		public ToggleEnumField(string? label) : base(label)
		{
			AddToClassList(StringTable.GetString163());

			VisualInput.style.flexDirection = FlexDirection.Row;

			// The toggle's label is the localized form of the same string used as its binding
			// path.
			Toggle toggle = new() { bindingPath = StringTable.GetString164(), text = L10n.Tr(StringTable.GetString164()), style = { flexGrow = 1, flexShrink = 1, paddingLeft = 2, paddingRight = 2, marginLeft = 0 } };
			// Swapping the Toggle USS class for the Button class makes the toggle render as a
			// button; the extra classes select its variant look.
			toggle.RemoveFromClassList(Toggle.ussClassName);
			toggle.AddToClassList(Button.ussClassName);
			toggle.AddToClassList(StringTable.GetString165());
			toggle.AddToClassList(StyleSheetLoader.ButtonVariantOneUssClass);
			VisualInput.Add(toggle);

			EnumField enumField = new() { bindingPath = StringTable.GetString166(), style = { flexGrow = 1, flexShrink = 1, marginLeft = 0 } };
			enumField.Q(null, EnumField.inputUssClassName).AddToClassList(StyleSheetLoader.ButtonVariantThreeUssClass);
			VisualInput.Add(enumField);

			m_Toggle = toggle;
			m_EnumField = enumField;
		}
	}
}
