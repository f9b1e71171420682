/*
 * Builds UI Toolkit inspectors for graph objects and for players that reference a LogicAsset.
 * LogicObjectEditor exposes static builders (script field, open button, access points foldout)
 * that LogicPlayerEditor reuses for whichever asset the player points at. The player editor keeps
 * a SerializedObjectScope for the current asset in assetScope. SetAsset swaps that scope, rebuilds
 * the access points foldout and retargets the gate virtuals list, and detaching from the panel
 * releases it. Each override row, VariableOverrideField, holds its own scopes for the override
 * asset and for that asset's target, acquired on attach or value change and released on detach.
 */
using System;
using System.Collections.Generic;
using Connectors;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.Extensions;
using LogicToolkit.UnityEditorBridge.UIElements;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace LogicToolkit.Editors
{
	/// <summary>
	/// UI Toolkit inspector for graph objects: a disabled script field, an open-window button, the
	/// other serialized fields, then the access points foldout.
	/// </summary>
	internal class LogicObjectEditor : Editor
	{
		/// <summary>
		/// The click action is OpenWindow bound to a holder object that carries the editor, so each
		/// button remembers its own editor and opens whatever that editor targets at click time.
		/// </summary>
		public static void AddOpenEditorButton(VisualElement parent, Editor editor)
		{
			var button = new Button(new EditorWindowOpener()
			{
				TargetEditor = editor
			}.OpenWindow)
			{
				text = L10n.Tr("Open GraphObject")
			};
			parent.Add(button);
		}

		/// <summary>
		/// The script reference is shown disabled, so it can be seen but not reassigned from the
		/// inspector.
		/// </summary>
		public static void AddDisabledScriptField(VisualElement parent, Editor editor)
		{
			var property = editor.serializedObject.FindProperty("m_Script");
			var field = PropertyFieldUtility.CreatePropertyField(property, false, null);
			field.SetEnabled(false);
			parent.Add(field);
		}

		/// <summary>
		/// The list view gets the serialized target cast to Core.IControllerHost; the cast yields
		/// null when the target does not implement that interface.
		/// </summary>
		public static DataItemListView CreateDisplayNameField(SerializedProperty property)
		{
			var instanceProperty = property.FindPropertyRelative(LogicController.EventInterfaceMapPropertyName);
			var listView = new DataItemListView(instanceProperty, property.serializedObject.targetObject as Core.IControllerHost, LogicToolkit.UnityEditorBridge.Extensions.SerializedPropertyExtensions.GetLocalizedDisplayName(instanceProperty));
			return listView;
		}

		/// <summary>
		/// Same pattern as the list view: a relative property plus the target as IControllerHost.
		/// </summary>
		public static EventInterfaceListDrawer CreateFieldSection(SerializedProperty property)
		{
			var eventsProperty = property.FindPropertyRelative(LogicController.Events);
			var drawer = new EventInterfaceListDrawer(eventsProperty, property.serializedObject.targetObject as Core.IControllerHost);
			return drawer;
		}

		/// <summary>
		/// Stacks the event interface list above the events drawer in a plain container.
		/// </summary>
		public static VisualElement CreatePropertyPanel(SerializedProperty property)
		{
			var panel = new VisualElement();
			var listView = CreateDisplayNameField(property);
			panel.Add(listView);
			var drawer = CreateFieldSection(property);
			panel.Add(drawer);
			return panel;
		}

		/// <summary>
		/// Works on any SerializedObject, not only this editor's own, which is how
		/// LogicPlayerEditor shows the access points of its referenced asset.
		/// </summary>
		public static VisualElement CreateFoldout(SerializedObject serializedTarget)
		{
			var foldout = new Foldout()
			{
				text = L10n.Tr("Access Points")
			};
			var targetProperty = LogicEditorWindow.FindTargetFieldProperty(serializedTarget);
			foldout.Add(CreatePropertyPanel(targetProperty));
			return foldout;
		}

		/// <summary>
		/// A TargetFieldNameAttribute on the target type renames the target field. Otherwise
		/// SerializedNames.Target is used. That field and m_Script are passed to AddPropertyFields to
		/// be left out of the generic list, since the foldout and script field draw them.
		/// </summary>
		protected virtual void AddFieldsInspector(VisualElement root)
		{
			var targetType = target.GetType();
			var attribute = Core.AttributeCache.GetAttribute<TargetFieldNameAttribute>(targetType);
			var targetFieldName = attribute?.FieldName ?? SerializedNames.Target;
			PropertyFieldUtility.AddPropertyFields(root, serializedObject, false, new[] { targetFieldName, "m_Script" });
			// Added after the generic fields, so the access points foldout is always the last
			// section.
			var foldout = CreateFoldout(serializedObject);
			root.Add(foldout);
		}

		/// <summary>
		/// Order is script field, open button, then the fields section; subclasses change only the
		/// fields section by overriding AddFieldsInspector.
		/// </summary>
		public override VisualElement CreateInspectorGUI()
		{
			var root = new VisualElement();
			AddDisabledScriptField(root, this);
			AddOpenEditorButton(root, this);
			AddFieldsInspector(root);
			return root;
		}

		sealed class EditorWindowOpener
		{
			public Editor TargetEditor;

			internal void OpenWindow()
			{
				LogicEditorWindow.OpenGraphObject(TargetEditor.target);
			}
		}
	}

#region Default Editors

	/// <summary>
	/// The true flag makes these editors apply to derived types as well.
	/// </summary>
	[CustomEditor(typeof(LogicBehavior), true)]
	internal class LogicBehaviorDefaultEditor : LogicObjectEditor
	{
	}

	[CustomEditor(typeof(LogicAsset), true)]
	internal class LogicAssetDefaultEditor : LogicObjectEditor
	{
	}

#endregion

#region LogicPlayer

	[CustomEditor(typeof(LogicPlayer), true)]
	internal partial class LogicPlayerEditor : Editor
	{
		/// <summary>
		/// Serialized view of the player's current asset, or null when no asset is set or after
		/// detach; the drag, add-menu, AssignTarget and row code read its targetObject to match
		/// override assets against the current asset.
		/// </summary>
		SerializedObjectScope assetScope;
		VisualElement overridesFoldout;
		VisualElement accessPointsPanel;
		VisualElement root;
		VariableOverrideList virtualsList;
		ListView overridesListView;
		SerializedProperty variablesProperty;
		VisualElement accessPointsContainer;

		public override VisualElement CreateInspectorGUI()
		{
			root = new VisualElement();

			// The gate holds the per-instance virtuals list; the variables property is the array
			// of override assets shown in the list view.
			var gateProperty = serializedObject.FindProperty(LogicPlayer.VariableOverridesFieldName);
			var virtualsProperty = gateProperty.FindPropertyRelative(Internal.VariableOverrideStore.ListFieldName);
			variablesProperty = serializedObject.FindProperty(LogicPlayer.VariableOverrideAssetsFieldName);
			var assetProperty = serializedObject.FindProperty("_Asset");

			LogicObjectEditor.AddDisabledScriptField(root, this);
			LogicObjectEditor.AddOpenEditorButton(root, this);
			// Asset, Gate, Variables and m_Script get custom UI below, so they are passed here to be
			// left out of the generic fields.
			PropertyFieldUtility.AddPropertyFields(root, serializedObject, false, new[] { assetProperty.propertyPath, gateProperty.propertyPath, variablesProperty.propertyPath, "m_Script" });

			// The row puts the asset field and the create button side by side; flexGrow lets the
			// field take the remaining width.
			var assetRow = new VisualElement()
			{
				style =
						{
								flexDirection = FlexDirection.Row,
								flexGrow = 1
						}
			};
			root.Add(assetRow);

			var assetField = new ObjectField(assetProperty.GetLocalizedDisplayName())
			{
				objectType = typeof(LogicAsset),
				style =
						{
								flexGrow = 1
						}
			};
			assetField.AddToClassList(BaseField<Object>.alignedFieldUssClassName);
			// The field is not bound: user edits are written back by OnAssetChanged, outside edits
			// (undo, other inspectors) arrive through TrackPropertyValue, and the initial value is
			// set without notify so building the UI does not fire OnAssetChanged.
			assetField.RegisterValueChangedCallback(OnAssetChanged);
			BindingsStyleHelpersBridge.RegisterRightClickMenu(assetField, assetProperty);
			assetField.TrackPropertyValue(assetProperty, OnAssetPropertyChanged);
			assetField.SetValueWithoutNotify(assetProperty.objectReferenceValue as LogicAsset);
			// The root can be detached and re-attached, so the asset scope is released on detach
			// and reacquired on attach.
			assetField.RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
			assetField.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
			assetRow.Add(assetField);
			var createButton = new Button(OnAssetPicked)
			{
				text = L10n.Tr(StringTable.GetString113())
			};
			assetRow.Add(createButton);

			// Hidden until an asset is set; SetAsset toggles it.
			overridesFoldout = new Foldout()
			{
				text = L10n.Tr("Gate Virtuals (on this instance)"),
				style =
						{
								display = DisplayStyle.None
						}
			};
			root.Add(overridesFoldout);

			virtualsList = new VariableOverrideList(virtualsProperty);
			overridesFoldout.Add(virtualsList);

			// Bound through bindingPath to the variables array, so itemsSource entries are the
			// element SerializedProperty objects BindItem reads; the add button opens a menu
			// instead of adding an empty slot.
			overridesListView = new ListView()
			{
				bindingPath = variablesProperty.propertyPath,
				showFoldoutHeader = true,
				headerTitle = variablesProperty.GetLocalizedDisplayName(),
				showBoundCollectionSize = false,
				showAddRemoveFooter = true,
				reorderable = true,
				reorderMode = ListViewReorderMode.Animated,
				showBorder = true,
				virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
				overridingAddButtonBehavior = OnAddButtonClicked,
				makeItem = MakeItem,
				bindItem = BindItem,
				unbindItem = UnbindItem
			};
			StyleSheetLoader.ApplyStyleSheets(overridesListView);
			// Walks down to the header toggle's input so assets dropped onto the list header are
			// handled by OnDragPerform.
			var headerFoldout = overridesListView.Q<Foldout>(null, BaseListView.foldoutHeaderUssClassName);
			var headerToggle = headerFoldout.Q<Toggle>(null, Foldout.toggleUssClassName);
			var toggleInput = headerToggle.Q<VisualElement>(null, Toggle.inputUssClassName);
			toggleInput?.RegisterCallback<DragPerformEvent>(OnDragPerform);
			var addButton = overridesListView.Q<Button>(name: BaseListView.footerAddButtonName);
			addButton.AddToClassList(StyleSheets.bindings_list_add_button);
			addButton.text = Keywords.Add;
			addButton.Add(new Image()
			{
				image = EditorGUIUtility.FindTexture(ObjectPath.UnityIconAdd),
				scaleMode = ScaleMode.ScaleToFit
			});
			overridesFoldout.Add(overridesListView);

			accessPointsContainer = new VisualElement();
			root.Add(accessPointsContainer);

			// Passes clearItems false so the virtuals already stored on the player are kept when
			// the inspector is built.
			SetAsset(assetProperty.objectReferenceValue as LogicAsset, false);

			return root;

			void OnAssetChanged(ChangeEvent<Object> evt)
			{
				// A user change clears the gate virtuals, since they belonged to the previous
				// asset. SetAsset runs before the property write, so the tracked-property callback
				// that follows finds the scope already matching and returns early.
				var asset = evt.newValue as LogicAsset;
				SetAsset(asset, true);
				assetProperty.objectReferenceValue = asset;
				assetProperty.serializedObject.ApplyModifiedProperties();
				BindingsStyleHelpersBridge.UpdateElementStyle(assetField, assetProperty);
			}

			// An outside change refreshes the virtuals instead of clearing them.
			void OnAssetPropertyChanged(SerializedProperty property)
			{
				var asset = property.objectReferenceValue as LogicAsset;
				assetField.SetValueWithoutNotify(asset);
				SetAsset(asset, false);
				BindingsStyleHelpersBridge.UpdateElementStyle(assetField, property);
			}

			void OnAssetPicked()
			{
				var asset = AssetUtility.CreateAssetOf<LogicAsset>(null);
				if (asset == null)
				{
					return;
				}
				// Assigning value, not SetValueWithoutNotify, fires OnAssetChanged, so a newly
				// created asset takes the same path as a picked one; a null result means nothing
				// was created.
				assetField.value = asset;
			}
		}

		/// <summary>
		/// Accepts only override assets not already listed and whose Target is the current asset,
		/// appending one element per match. Example: list [A], dropping A, B and C where C targets
		/// another asset appends only B, giving [A, B]. Changes are applied only if something was
		/// added; the drop is always accepted and stopped so the header toggle does not handle it
		/// too.
		/// </summary>
		void OnDragPerform(DragPerformEvent evt)
		{
			var existing = new HashSet<VariableOverrideAsset>();
			for (int i = 0; i < variablesProperty.arraySize; i++)
			{
				var part = variablesProperty.GetArrayElementAtIndex(i);
				var va = part.objectReferenceValue as VariableOverrideAsset;
				if (va != null)
				{
					existing.Add(va);
				}
			}
			var flag = false;
			foreach (var obj in DragAndDrop.objectReferences)
			{
				if (obj is not VariableOverrideAsset va || existing.Contains(va) || assetScope.SerializedObject.targetObject != va.Target)
					continue;
				overridesListView.viewController.AddItems(1);
				var part = variablesProperty.GetArrayElementAtIndex(variablesProperty.arraySize - 1);
				part.objectReferenceValue = va;
				flag = true;
			}
			if (flag)
			{
				variablesProperty.serializedObject.ApplyModifiedProperties();
			}
			DragAndDrop.AcceptDrag();
			evt.StopImmediatePropagation();
		}

		VisualElement MakeItem()
		{
			return new VariableOverrideField(this);
		}
		/// <summary>
		/// Rows are recycled, so each bind points the row's object field at the element for that
		/// index, and unbind releases it.
		/// </summary>
		void BindItem(VisualElement element, int index)
		{
			var field = element as VariableOverrideField;
			var property = overridesListView.itemsSource[index] as SerializedProperty;
			field.BindProperty(property);
		}
		void UnbindItem(VisualElement element, int index)
		{
			var field = element as VariableOverrideField;
			field.UnbindProperty();
		}

		/// <summary>
		/// The first entry creates a new override asset; the others are project override assets
		/// that target the current asset and are not listed yet. The button's world bounds are
		/// converted to screen space for the menu position.
		/// </summary>
		void OnAddButtonClicked(BaseListView listView, Button button)
		{
			AdvancedMenu menu = new AdvancedMenu();
			menu.AddItem<NewOverrideMenuItem>(Keywords.Create + L10n.Tr(StringTable.GetString113()) + Keywords.Asset);
			var existing = new HashSet<VariableOverrideAsset>();
			for (int i = 0; i < variablesProperty.arraySize; i++)
			{
				var part = variablesProperty.GetArrayElementAtIndex(i);
				var va = part.objectReferenceValue as VariableOverrideAsset;
				if (va != null)
				{
					existing.Add(va);
				}
			}
			foreach (var va in AssetUtility.FindAssets<VariableOverrideAsset>())
			{
				if (existing.Contains(va) || assetScope.SerializedObject.targetObject != va.Target)
					continue;
				var item = menu.AddItem<OverrideMenuItem>(va.name);
				item.overrideAsset = va;
			}
			var position = LogicToolkit.UnityEditorBridge.UIElements.Extensions.PanelExtensions.WorldToScreen(button.panel, button.worldBound);
			menu.Show(position, OnMenuItemSelected);
		}

		void OnMenuItemSelected(AdvancedMenuItem item)
		{
			if (item is NewOverrideMenuItem)
			{
				// AssignTarget is handed to the creation call so the new asset's Target is the
				// player's current asset; a null result adds nothing.
				var asset = AssetUtility.CreateAssetOf<VariableOverrideAsset>(AssignTarget);
				if (asset == null)
				{
					return;
				}
				AddOverride(asset);
			}
			else if (item is OverrideMenuItem overrideItem)
			{
				AddOverride(overrideItem.overrideAsset);
			}
		}

		void AssignTarget(VariableOverrideAsset asset) => asset.Target = assetScope.SerializedObject.targetObject as LogicAsset;

		/// <summary>
		/// ApplyNewItems is subscribed only while AddItems runs, so it fills just the indices added
		/// by this call and later adds never reuse this asset.
		/// </summary>
		void AddOverride(VariableOverrideAsset asset)
		{
			overridesListView.itemsAdded += ApplyNewItems;
			overridesListView.viewController.AddItems(1);
			overridesListView.itemsAdded -= ApplyNewItems;

			void ApplyNewItems(IEnumerable<int> indices)
			{
				foreach (var index in indices)
				{
					var element = variablesProperty.GetArrayElementAtIndex(index);
					element.objectReferenceValue = asset;
				}
				variablesProperty.serializedObject.ApplyModifiedProperties();
			}
		}

		/// <summary>
		/// Detach disposed the scope, so attaching rereads the property and rebuilds; with no asset
		/// both sides are null and SetAsset returns at once.
		/// </summary>
		void OnAttachToPanel(AttachToPanelEvent evt)
		{
			var assetProperty = serializedObject.FindProperty("_Asset");
			SetAsset(assetProperty.objectReferenceValue as LogicAsset, false);
			BindingsStyleHelpersBridge.UpdateElementStyle(evt.target as VisualElement, assetProperty);
		}

		void OnDetachFromPanel(DetachFromPanelEvent evt)
		{
			if (assetScope != null)
			{
				assetScope.Dispose();
				assetScope = null;
			}
		}

		/// <summary>
		/// Returns early when the asset is unchanged, null included. Otherwise the old panel is
		/// removed, the list target cleared and the old scope disposed before the new one is
		/// acquired. Example: switching from X to Y by hand drops X's foldout, builds one from Y,
		/// shows the overrides foldout and clears the virtuals. The list view is refreshed in every
		/// case that gets past the early return.
		/// </summary>
		void SetAsset(LogicAsset asset, bool clearItems)
		{
			if (assetScope?.SerializedObject.targetObject == asset)
				return;
			if (accessPointsPanel != null)
			{
				accessPointsPanel.RemoveFromHierarchy();
				accessPointsPanel = null;
			}
			virtualsList.SerializedTarget = null;
			if (assetScope != null)
			{
				assetScope.Dispose();
				assetScope = null;
			}
			if (asset != null)
			{
				assetScope = SerializedObjectCache.Acquire(asset);
				accessPointsPanel = LogicObjectEditor.CreateFoldout(assetScope.SerializedObject);
				accessPointsContainer.Add(accessPointsPanel);
				virtualsList.SerializedTarget = assetScope.SerializedObject;
				overridesFoldout.style.display = DisplayStyle.Flex;
			}
			else
			{
				overridesFoldout.style.display = DisplayStyle.None;
			}

			if (clearItems)
			{
				virtualsList.ClearListItems();
			}
			else
			{
				virtualsList.RefreshList();
			}
			overridesListView.RefreshItems();
		}

		partial class VariableOverrideField : BindableElement
		{
			/// <summary>
			/// Shows the bound array element, disabled so the row cannot reassign it; its value
			/// changes drive SetOverrideAsset.
			/// </summary>
			ObjectField overrideField;
			/// <summary>
			/// Scope for the override asset; bindingRoot is bound to its serialized object.
			/// </summary>
			SerializedObjectScope overrideScope;
			/// <summary>
			/// Separate bindable child, so binding it to the override asset leaves the row's own
			/// binding to the player's array element untouched.
			/// </summary>
			BindableElement bindingRoot;
			LogicPlayerEditor owner;
			HelpBox warningBox;
			VariableOverrideList virtualsList;
			/// <summary>
			/// Scope for the override asset's target, whose serialized object feeds virtualsList.
			/// </summary>
			SerializedObjectScope targetScope;
			SerializedPropertyBinding<Object> targetBinding;
			/// <summary>
			/// Builds the disabled object field, a hidden warning and an empty binding root; the
			/// override UI is filled in only once a value arrives.
			/// </summary>
			public VariableOverrideField(LogicPlayerEditor owner)
			{
				this.owner = owner;
				overrideField = new ObjectField()
				{
					objectType = typeof(VariableOverrideAsset),
				};
				overrideField.SetEnabled(false);
				overrideField.RegisterValueChangedCallback(OnValueChanged);
				Add(overrideField);
				warningBox = new HelpBox()
				{
					messageType = HelpBoxMessageType.Error,
					text = L10n.Tr("It's highly recommended to let an DataOverride handle these virtuals under the last organization."),
					style =
						{
							display = DisplayStyle.None
						}
				};
				Add(warningBox);
				bindingRoot = new BindableElement();
				Add(bindingRoot);
				RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
				RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
			}
			void OnAttachToPanel(AttachToPanelEvent evt)
			{
				SetOverrideAsset(overrideField.value);
			}

			void OnDetachFromPanel(DetachFromPanelEvent evt)
			{
				SetOverrideAsset(null);
			}

			/// <summary>
			/// Returns early when the asset is unchanged. Otherwise everything from the previous
			/// asset is unbound and disposed first; a null asset leaves the row with only the
			/// object field.
			/// </summary>
			void SetOverrideAsset(Object asset)
			{
				if (overrideScope?.SerializedObject.targetObject == asset)
					return;
				bindingRoot.Unbind();
				if (overrideScope != null)
				{
					overrideScope.Dispose();
					overrideScope = null;
				}

				if (targetBinding != null)
				{
					targetBinding.Unbind();
					targetBinding = null;
				}

				warningBox.style.display = DisplayStyle.None;
				if (targetScope != null)
				{
					targetScope.Dispose();
					targetScope = null;
				}
				if (virtualsList != null)
				{
					virtualsList.RemoveFromHierarchy();
					virtualsList = null;
				}

				if (asset != null)
				{
					overrideScope = SerializedObjectCache.Acquire(asset);
					var gateProperty = overrideScope.SerializedObject.FindProperty(VariableOverrideAsset.VariableOverridesFieldName);
					var virtualsProperty = gateProperty.FindPropertyRelative(Internal.VariableOverrideStore.ListFieldName);
					virtualsList = new VariableOverrideList(virtualsProperty);
					virtualsList.AddToClassList(StyleSheets.data_override_section);
					bindingRoot.Add(virtualsList);
					// The property it looks up is treated as the override's target: changes reach
					// OnTargetChanged through targetBinding, and one call by hand covers the
					// current value.
					var targetProperty = overrideScope.SerializedObject.FindProperty(StringTable.GetString79());
					targetBinding = new SerializedPropertyBinding<Object>(targetProperty, OnTargetChanged);
					bindingRoot.AddManipulator(targetBinding);
					bindingRoot.Bind(overrideScope.SerializedObject);
					OnTargetChanged(targetProperty.objectReferenceValue);
				}
			}
			/// <summary>
			/// Points the virtuals list at the target's serialized object. The error box is shown
			/// when the target is not the player's current asset, e.g. an override targeting X on a
			/// player using Y.
			/// </summary>
			void OnTargetChanged(Object target)
			{
				if (targetScope != null)
				{
					targetScope.Dispose();
					targetScope = null;
				}
				targetScope = SerializedObjectCache.Acquire(target);
				virtualsList.SerializedTarget = targetScope.SerializedObject;
				virtualsList.RefreshList();
				if (target != owner.assetScope.SerializedObject.targetObject)
				{
					warningBox.style.display = DisplayStyle.Flex;
				}
				else
				{
					warningBox.style.display = DisplayStyle.None;
				}
			}
			void OnValueChanged(ChangeEvent<Object> evt)
			{
				SetOverrideAsset(evt.newValue);
			}
			public void BindProperty(SerializedProperty property)
			{
				overrideField.BindProperty(property);
			}
			public void UnbindProperty()
			{
				overrideField.Unbind();
			}
		}
		/// <summary>
		/// Menu entry for creating a new override asset.
		/// </summary>
		class NewOverrideMenuItem : AdvancedMenuItem
		{
		}
		/// <summary>
		/// Menu entry that carries an existing override asset to add.
		/// </summary>
		class OverrideMenuItem : AdvancedMenuItem
		{
			public VariableOverrideAsset overrideAsset;
		}
	}

#endregion

}
