/*
 * Shows an inspector list of event interface asset references stored in a serialized array, where
 * each row is a read-only object field with an editor for that asset's blackboard below it.
 * Entries can be added in two ways: by dragging assets onto the list's foldout header, or through
 * the add button's menu, which offers to create a new asset or pick an existing one. Every add
 * path grows the array through the list view's controller and then writes the asset reference into
 * the new slot. Assets already present in the array are left out of the menu and skipped on drop.
 */
using System;
using System.Collections.Generic;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.Extensions;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using Metadata;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal partial class EventInterfaceListDrawer : VisualElement
    {
        /// <summary>
        /// The serialized array of asset references that the list view is bound to and that all add
        /// paths write into.
        /// </summary>
        private readonly SerializedProperty property;
        private readonly ListView listView;
        /// <summary>
        /// Passed to every row so each row's blackboard editor works against the same graph host.
        /// </summary>
        private readonly Core.IControllerHost graphAsset;

        public EventInterfaceListDrawer(SerializedProperty property, Core.IControllerHost graphAsset)
        {
            StyleSheetLoader.ApplyStyleSheets(this);
            this.property = property;
            this.graphAsset = graphAsset;
            listView = new ListView {
                showAddRemoveFooter = true,
                showFoldoutHeader = true,
                headerTitle = property.GetLocalizedDisplayName(),
                showBorder = true,
                makeItem = CreateItem,
                bindItem = BindItem,
                unbindItem = UnbindItem,
                virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
                reorderable = true,
                reorderMode = ListViewReorderMode.Animated,
                overridingAddButtonBehavior = OverridingAddButtonBehavior,
                showBoundCollectionSize = false,
            };
            // Drop handler on the header foldout toggle's input. It first gathers the assets
            // already in the array so a drop never duplicates them: for example, dropping A and B
            // onto a list holding A appends only B.
            listView.Q<Foldout>(null, BaseListView.foldoutHeaderUssClassName).Q<Toggle>(null, Foldout.toggleUssClassName).Q<VisualElement>(null, Toggle.inputUssClassName)?.RegisterCallback<DragPerformEvent>(evt => {
                HashSet<EventInterfaceAsset> existingAssets = new();
                for (int i = 0; i < this.property.arraySize; i++)
                {
                    SerializedProperty element = this.property.GetArrayElementAtIndex(i);
                    if (element.objectReferenceValue is EventInterfaceAsset asset)
                    {
                        existingAssets.Add(asset);
                    }
                }
                bool anyChanged = false;
                foreach (UnityEngine.Object draggedObject in DragAndDrop.objectReferences)
                {
                    if (draggedObject is not EventInterfaceAsset asset || existingAssets.Contains(asset))
                    {
                        continue;
                    }
                    // AddItems grows the array by one, so the new slot is always the last index,
                    // which the next line fetches.
                    listView.viewController.AddItems(1);
                    SerializedProperty newElement = this.property.GetArrayElementAtIndex(this.property.arraySize - 1);
                    newElement.objectReferenceValue = asset;
                    anyChanged = true;
                }
                // Changes are applied only when at least one reference was written, so a drop made
                // only of non-asset objects or duplicates leaves the serialized object untouched.
                if (anyChanged)
                {
                    this.property.serializedObject.ApplyModifiedProperties();
                }
                // The drag is accepted and the event is stopped even when nothing was added, so
                // the foldout does not process the same drop afterwards.
                DragAndDrop.AcceptDrag();
                evt.StopImmediatePropagation();
            });
            listView.BindProperty(property);

            // Setup add button
            Button addButton = listView.Q<Button>(name = BaseListView.footerAddButtonName);
            addButton.AddToClassList(StringTable.GetString110());
            addButton.text = StringTable.GetString0();
            addButton.Add(new Image {
                image = EditorGUIUtility.FindTexture(StringTable.GetString111()),
                scaleMode = ScaleMode.ScaleToFit,
            });

            Add(listView);
            AddToClassList(InspectorElement.ussClassName);
        }

        /// <summary>
        /// Replaces the default add behaviour with a popup menu. The first entry creates a new
        /// asset, and the remaining entries are the project's event interface assets that the array
        /// does not yet reference. Each entry receives the list view and the array property so it
        /// can append itself when chosen.
        /// </summary>
        private void OverridingAddButtonBehavior(BaseListView baseListView, Button addButtonPosition)
        {
            AdvancedMenu menu = new();

            CreateAssetMenuItem createAssetMenuItem = menu.AddItem<CreateAssetMenuItem>(StringTable.GetString112() + L10n.Tr(StringTable.GetString113()) + StringTable.GetString114());
            createAssetMenuItem.listView = baseListView;
            createAssetMenuItem.elementProperty = property;

            HashSet<EventInterfaceAsset> existingAssets = new();
            for (int i = 0; i < property.arraySize; i++)
            {
                SerializedProperty element = property.GetArrayElementAtIndex(i);
                if (element.objectReferenceValue is EventInterfaceAsset asset)
                {
                    existingAssets.Add(asset);
                }
            }
            // Assets already referenced are skipped here, so a list that already holds every asset
            // in the project shows only the create entry.
            foreach (EventInterfaceAsset asset in AssetUtility.FindAssets<EventInterfaceAsset>(false, Array.Empty<string>()))
            {
                if (existingAssets.Contains(asset))
                {
                    continue;
                }
                AssetMenuItem assetMenuItem = menu.AddItem<AssetMenuItem>(asset.name);
                assetMenuItem.listView = baseListView;
                assetMenuItem.elementProperty = property;
                assetMenuItem.asset = asset;
            }
            // The button's world bounds are converted to screen coordinates so the popup opens at
            // the add button.
            Rect screenWorldBounds = addButtonPosition.panel.WorldToScreen(addButtonPosition.worldBound);
            // Only AssignItemBase entries are executed when chosen, and each one performs its own
            // append.
            menu.Show(screenWorldBounds, static menuItem => {
                if (menuItem is AssignItemBase assignItem)
                {
                    assignItem.Execute();
                }
            });
        }

        private VisualElement CreateItem()
        {
            return new EventInterfaceField(graphAsset);
        }

        /// <summary>
        /// Rows are recycled by the virtualized list, so binding always targets the array element
        /// at the current index, and unbinding detaches the row's object field before the row is
        /// reused.
        /// </summary>
        private void BindItem(VisualElement element, int index)
        {
            EventInterfaceField eventInterfaceField = (EventInterfaceField)element;
            SerializedProperty indexProperty = property.GetArrayElementAtIndex(index);
            eventInterfaceField.BindProperty(indexProperty);
        }

        private void UnbindItem(VisualElement element, int _)
        {
            EventInterfaceField eventInterfaceField = (EventInterfaceField)element;
            eventInterfaceField.UnbindProperty();
        }

        private abstract class AssignItemBase : AdvancedMenuItem
        {
            public BaseListView listView;
            public SerializedProperty elementProperty;

            public abstract void Execute();

            /// <summary>
            /// SetProperty is subscribed only for the duration of AddItems, so it fills just the
            /// indices that this call adds and is never left attached to later additions. The
            /// reference is written into the new elements and the change is applied once after all
            /// of them are set.
            /// </summary>
            protected void ExecuteWith(EventInterfaceAsset eventInterface)
            {
                listView.itemsAdded += SetProperty;
                listView.viewController.AddItems(1);
                listView.itemsAdded -= SetProperty;
                return;

                void SetProperty(IEnumerable<int> indices)
                {
                    foreach (int index in indices)
                    {
                        SerializedProperty element = elementProperty.GetArrayElementAtIndex(index);
                        element.objectReferenceValue = eventInterface;
                    }
                    elementProperty.serializedObject.ApplyModifiedProperties();
                }
            }
        }

        private class AssetMenuItem : AssignItemBase
        {
            public EventInterfaceAsset asset;

            public override void Execute()
            {
                ExecuteWith(asset);
            }
        }

        /// <summary>
        /// Ignores the inherited asset field and creates a fresh asset instead. When creation
        /// returns null, nothing is selected and no element is added.
        /// </summary>
        private class CreateAssetMenuItem : AssetMenuItem
        {
            public override void Execute()
            {
                EventInterfaceAsset eventInterface = AssetUtility.CreateAssetOf<EventInterfaceAsset>(null);
                if (eventInterface == null)
                {
                    return;
                }
                Selection.activeObject = eventInterface;
                ExecuteWith(eventInterface);
            }
        }

        private partial class EventInterfaceField : VisualElement
        {
            /// <summary>
            /// Disabled in the constructor, so a row shows its reference but cannot be retargeted.
            /// Changes to the array still arrive through its binding.
            /// </summary>
            private readonly ObjectField objectField;
            /// <summary>
            /// Holds the serialized object of the displayed asset while a blackboard editor exists
            /// for it, and is released whenever the row's target changes or the row leaves the
            /// panel.
            /// </summary>
            private SerializedObjectScope serializedObjectScope;
            private readonly Core.IControllerHost graphAsset;
            private DataItemListView itemListView;

            public EventInterfaceField(Core.IControllerHost graphAsset)
            {
                this.graphAsset = graphAsset;
                objectField = new ObjectField {
                    objectType = typeof(EventInterfaceAsset),
                };
                objectField.SetEnabled(false);
                Add(objectField);
                objectField.RegisterValueChangedCallback(OnValueChanged);
                RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
                RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            }

            /// <summary>
            /// Attaching rebuilds the blackboard editor for the current value, and detaching passes
            /// null, which releases the scope and removes the editor. A row that is re-added to a
            /// panel therefore gets a fresh editor.
            /// </summary>
            private void OnAttachToPanel(AttachToPanelEvent _)
            {
                OnValueChanged(objectField.value);
            }

            private void OnDetachFromPanel(DetachFromPanelEvent _)
            {
                OnValueChanged((UnityEngine.Object)null);
            }

            private void OnValueChanged(UnityEngine.Object eventInterface)
            {
                // The early return keeps the existing editor when the target has not changed, for
                // example when an attach repeats a value that was already shown.
                if (serializedObjectScope != null && serializedObjectScope.SerializedObject.targetObject == eventInterface) return;
                serializedObjectScope?.Dispose();
                serializedObjectScope = null;
                if (itemListView != null)
                {
                    itemListView.RemoveFromHierarchy();
                    itemListView = null;
                }
                if (eventInterface != null)
                {
                    serializedObjectScope = SerializedObjectCache.Acquire(eventInterface);
                    // The blackboard is read from the asset's own serialized object, not from the
                    // array element, so edits in the nested list are made on the asset itself.
                    SerializedProperty blackboard = serializedObjectScope.SerializedObject.FindProperty(EventInterfaceAsset.GetBlackboardPropertyName());
                    itemListView = new DataItemListView(blackboard, graphAsset, null);
                    Add(itemListView);
                }
            }

            private void OnValueChanged(ChangeEvent<UnityEngine.Object> evt)
            {
                OnValueChanged(evt.newValue);
            }

            public void BindProperty(SerializedProperty property)
            {
                objectField.BindProperty(property);
            }

            public void UnbindProperty()
            {
                objectField.Unbind();
            }
        }
    }
}
