using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
	/// <summary>
	/// Content container class to hold all visual elements in a node. For most of cases this class will helps to organize visual element displaying on a node.
	/// </summary>
	public class NodeContentContainer : VisualElement
	{
		private VisualElement topView;
		private VisualElement splitView;
		private VisualElement leftView;
		private VisualElement rightView;
		private VisualElement bottomView;

		/// <summary>
		/// Slots are only recorded by Add; nothing appears on screen until BuildFields rebuilds the
		/// views from this list.
		/// </summary>
		private List<FieldEntry> _fieldSlots = new List<FieldEntry>();

		internal NodeContentContainer()
		{
			pickingMode = PickingMode.Ignore;
			AddToClassList(UssClassName);

			// The views and the container ignore picking so pointer events pass through the layout
			// wrappers to the fields and the node behind them.
			topView = new VisualElement() { pickingMode = PickingMode.Ignore };
			topView.AddToClassList(TopViewUssClassName);
			hierarchy.Add(topView);

			splitView = new VisualElement() { pickingMode = PickingMode.Ignore };
			splitView.AddToClassList(SplitViewUssClassName);
			hierarchy.Add(splitView);

			// The left view starts hidden and is only shown once a Default field is built into it,
			// so a node with only right-side fields takes no left column.
			leftView = new VisualElement() { pickingMode = PickingMode.Ignore, style = { display = DisplayStyle.None } };
			leftView.AddToClassList(LeftViewUssClassName);
			splitView.Add(leftView);

			rightView = new VisualElement() { pickingMode = PickingMode.Ignore };
			rightView.AddToClassList(RightViewUssClassName);
			splitView.Add(rightView);

			bottomView = new VisualElement() { pickingMode = PickingMode.Ignore };
			bottomView.AddToClassList(BottomViewUssClassName);
			hierarchy.Add(bottomView);
		}
		
		/// <summary>
		/// Empties the views and restores their hidden state and margin, but keeps the recorded
		/// slots so BuildFields can lay them out again.
		/// </summary>
		private void Clear()
		{
			topView.Clear();
			leftView.Clear();
			leftView.style.display = DisplayStyle.None;
			rightView.Clear();
			rightView.style.display = DisplayStyle.None;
			rightView.style.marginLeft = StyleKeyword.Null;
			bottomView.Clear();
		}
		
		/// <summary>
		/// Unlike Clear, this also forgets every recorded slot, so later BuildFields calls show
		/// nothing until fields are added again.
		/// </summary>
		internal void ResetContent()
		{
			Clear();
			_fieldSlots.Clear();
		}

		private class FieldEntry
		{
			public VisualElement element;
			public int order;
			public FieldPlacement placement;
		}

		/// <summary>
		/// Add a visual element to desired location in node.
		/// </summary>
		/// <param name="element">Element to be added into a Node object</param>
		/// <param name="placement">Desired location of the element.</param>
		/// <param name="order">A number used to sort field, field with higher order will be displayed with higher priority</param>
		public void Add(VisualElement element, FieldPlacement placement, int order = 0)
		{
			var slot = new FieldEntry
			{
				element = element,
				order = order,
				placement = placement
			};
			_fieldSlots.Add(slot);
		}

		/// <summary>
		/// Remove a visual element from node content.
		/// </summary>
		/// <param name="element">Element to be removed</param>
		public void RemoveField(VisualElement element)
		{
			// Walks backwards so RemoveAt does not skip entries, and removes every slot holding
			// this element if it was added more than once.
			for (int i = _fieldSlots.Count - 1; i >= 0; i--)
			{
				if (_fieldSlots[i].element == element)
				{
					_fieldSlots.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Add a property field into node.
		/// </summary>
		/// <param name="property">Relative serialized property.</param>
		/// <param name="bindProperty">Whether the property should be bind and update in inspector.</param>
		public void AddPropertyField(SerializedProperty property, bool bindProperty)
		{
			PropertyField field = PropertyFieldUtility.CreatePropertyField(property, bindProperty);
			AddField(property, field);
		}

		/// <summary>
		/// Add a custom visual element field into node. The placement can be based on FieldPlacementAttribute.
		/// </summary>
		/// <param name="property"></param>
		/// <param name="field"></param>
		public void AddField(SerializedProperty property, VisualElement field)
		{
			// A FieldPlacementAttribute wins; without one, output port fields go to the right view
			// and all other fields to the left view.
			FieldPlacement placement = FieldPlacement.Left;
			// fieldInfo is dereferenced without a null check, so the property must map to a
			// reflected field.
			FieldInfo fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(property, out var type);
			FieldPlacementAttribute fieldPlacementAttribute = fieldInfo.GetCustomAttribute<FieldPlacementAttribute>();
			if (fieldPlacementAttribute != null)
			{
				placement = fieldPlacementAttribute.Placement;
			}
			else if (typeof(IOutputPort).IsAssignableFrom(fieldInfo.FieldType))
			{
				placement = FieldPlacement.Right;
			}

			int order = 0;
			FieldOrderAttribute fieldOrderAttribute = fieldInfo.GetCustomAttribute<FieldOrderAttribute>();
			if (fieldOrderAttribute != null)
			{
				order = fieldOrderAttribute.Order;
			}

			Add(field, placement, order);
		}

		/// <summary>
		/// Add all properties of an serialized object into node.
		/// </summary>
		/// <param name="property"></param>
		/// <param name="bindProperty">Whether the property should be bind and update in inspector.</param>
		/// <param name="ignorePaths">A string list of field paths should be ignored</param>
		public void AddPropertyFields(SerializedProperty property, bool bindProperty,
			params string[] ignorePaths)
		{
			// A property with no visible children adds nothing, and the property itself is never
			// added as a field.
			if (!property.hasVisibleChildren)
			{
				return;
			}
			SerializedProperty iterator = property.Copy();
			// The end property marks the first property after this one's children, so the loop
			// stops before leaving the subtree.
			SerializedProperty endProperty = property.GetEndProperty();
			// Entering children once moves to the first child; later steps pass false so nested
			// children are drawn by their own PropertyField rather than added again.
			iterator.NextVisible(true);
			while (!SerializedProperty.EqualContents(iterator, endProperty))
			{
				// ignorePaths are matched against full property paths, not field names.
				if(ignorePaths == null || !ignorePaths.Contains(iterator.propertyPath))
				{
					AddPropertyField(iterator, bindProperty);
				}
				if (!iterator.NextVisible(false))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Build all fields based on added order and location and display them in node content.
		/// </summary>
		public void BuildFields()
		{
			// Clearing first lets BuildFields be called repeatedly without duplicating elements in
			// the views.
			Clear();
			// OrderBy is stable, so slots with equal order keep the order they were added in.
			// Lower order values are added first.
			foreach (var slot in _fieldSlots.OrderBy(i => i.order))
			{
				switch(slot.placement)
				{
					case FieldPlacement.Top:
						topView.Add(slot.element);
						break;
					case FieldPlacement.Left:
						leftView.Add(slot.element);
						leftView.style.display = DisplayStyle.Flex;
						// resolvedStyle is the computed style, so a right view made visible
						// earlier in this same pass may not yet read as Flex; the margin is set
						// from whichever side is built second when its check does succeed.
						if (rightView.resolvedStyle.display == DisplayStyle.Flex)
						{
							// The 10 pixel gap only applies when both columns show; Clear resets
							// it to the stylesheet value.
							rightView.style.marginLeft = 10;
						}
						break;
					case FieldPlacement.Right:
						rightView.Add(slot.element);
						rightView.style.display = DisplayStyle.Flex;
						if (leftView.resolvedStyle.display == DisplayStyle.Flex)
						{
							rightView.style.marginLeft = 10;
						}
						break;
					case FieldPlacement.Bottom:
						bottomView.Add(slot.element);
						break;
				}
			}
		}

		/// <summary>
		/// Uss Class of NodeContentContainer
		/// </summary>
		public static string UssClassName = "node__content-container";
		/// <summary>
		/// Uss Class of SplitView of NodeContentContainer
		/// </summary>
		public static string SplitViewUssClassName = UssClassName + "__split-view";
		/// <summary>
		/// Uss Class of TopView of NodeContentContainer
		/// </summary>
		public static string TopViewUssClassName = UssClassName + "__top-view";
		/// <summary>
		/// Uss Class of BottomView of NodeContentContainer
		/// </summary>
		public static string BottomViewUssClassName = UssClassName + "__bottom-view";
		/// <summary>
		/// Uss Class of LeftView of NodeContentContainer
		/// </summary>
		public static string LeftViewUssClassName = UssClassName + "__left-view";
		/// <summary>
		/// Uss Class of RightView of NodeContentContainer
		/// </summary>
		public static string RightViewUssClassName = UssClassName + "__right-view";
	}
}
