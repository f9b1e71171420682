/*
 * Shows one bool toggle per graph source, each with a type icon and a name label, with divider
 * elements between items. The toggles act as a selection that cannot be emptied: the first item
 * added starts on, and switching an on toggle off is reverted. Turning on any toggle other than
 * the first raises SelectionChanged with that toggle's source. ClearItems unbinds and removes
 * everything so the list can be filled again.
 */
namespace Metadata
{
	using System;
	using System.Collections.Generic;
	using LogicToolkit;
	using Localization;
	using UnityEditor.UIElements;
	using UnityEngine.UIElements;

	/// <summary>
	/// A list of toggles, one per bound item, with a separator between items.
	/// </summary>
	internal class ToggleItemList : VisualElement
	{
		public static readonly string ItemStyleClass = StringTable.GetString169();
		public static readonly string ItemSeparatorClass = ItemStyleClass + StringTable.GetString170();

		public event Action<IComponentSource> SelectionChanged;

		public ToggleItemList()
		{
			// The container ignores pointer picking itself; SetPickingEnabled decides whether the
			// toggles receive it.
			pickingMode = PickingMode.Ignore;
			AddToClassList(ItemStyleClass);
		}

		private List<ToggleItem> _toggleItems = new();

		public void AddItem(IComponentSource item)
		{
			// A divider is added before every item except the first, so three items produce two
			// dividers.
			var isFirstItem = _toggleItems.Count == 0;

			if (!isFirstItem)
			{
				var divider = new VisualElement();
				divider.AddToClassList(ItemSeparatorClass);
				Add(divider);
			}

			var toggle = new ToggleItem();
			toggle.Bind(item);
			toggle.SetValueWithoutNotify(isFirstItem);

			// isFirstItem is captured per item, so the first item never raises SelectionChanged,
			// even when it is turned on again later.
			toggle.RegisterValueChangedCallback(a =>
			{
				if (a.newValue)
				{
					if (!isFirstItem)
						SelectionChanged?.Invoke(item);
				}
				else
				{
					// Reverting without notification keeps a click from switching an on toggle off
					// and avoids re-entering this callback.
					if (a.previousValue)
						toggle.SetValueWithoutNotify(true); //Prevent disabling the currently active toggle
				}
			});

			_toggleItems.Add(toggle);
			Add(toggle);
		}

		public void SetPickingEnabled(bool enabled)
		{
			foreach (var item in _toggleItems)
				item.pickingMode = enabled ? PickingMode.Position : PickingMode.Ignore;
		}

		public void ClearItems()
		{
			foreach (var item in _toggleItems)
			{
				BindingExtensions.Unbind(item);
				item.RemoveFromHierarchy();
			}

			_toggleItems.Clear();
			// Base Clear also removes the dividers, which the toggle list does not track.
			base.Clear();
		}

		private class ToggleItem : BaseBoolField
		{
			public IComponentSource BoundItem { get; private set; }

			private VisualElement _icon;

			public static readonly string ToggleStyleClass = StringTable.GetString573();
			public static readonly string TypeIconClass = ToggleStyleClass + StringTable.GetString574();
			public static readonly string LabelClass = ToggleStyleClass + StringTable.GetString575();

			public ToggleItem() : base(StringTable.GetString0())
			{
				AddToClassList(ToggleStyleClass);

				_icon = new VisualElement
				{
					pickingMode = PickingMode.Ignore
				};
				_icon.AddToClassList(TypeIconClass);
				Add(_icon);

				// The label gets its text through its binding path rather than being set directly.
				var label = new Label
				{
					bindingPath = Internal.NodeGraphData.DefaultGraphName,
					pickingMode = PickingMode.Ignore
				};
				label.AddToClassList(LabelClass);
				Add(label);
			}

			public void Bind(IComponentSource source)
			{
				BoundItem = source;

				var editor = source.GetGraphObject();
				var reference = editor.Reference;
				// Without a reference, the icon keeps whatever background its style class gives
				// it.
				if (reference != null)
					_icon.style.backgroundImage = new(MemberIcons.IconForMember(reference.GetType()));
				this.BindProperty(editor.Property);
			}

			public void Unbind()
			{
				BoundItem = null;
				BindingExtensions.Unbind(this);
			}
		}
	}
}
