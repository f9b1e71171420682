using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Extensions;
using LogicToolkit.UnityEditorBridge;
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using Metadata;

namespace Reflection
{
    /// <summary>
    /// Master-detail editor for a serialized list of data links. The left pane lists the links and
    /// the right pane shows the selected link's fields plus a preview of its linked blackboard.
    /// Selection is tracked by LinkId rather than by index, so it survives reordering and removal.
    /// </summary>
    internal class DataLinkListView : VisualElement, IRectLayout
    {
        // settings
        private const float MinSplitPaneSize = 100f;

        // serialized properties
        public readonly SerializedProperty SourceProperty;
        private readonly SerializedProperty m_VariablesProperty;
        private readonly SerializedList<DataLinkDrawer> m_VariablesListSource;

        /// <summary>
        /// Array size seen at the last refresh. BindVariableItem skips binding while the serialized
        /// size differs from it, which keeps rows from binding to stale indices.
        /// </summary>
        private int m_CachedVariablesListSize;

        // ui
        private readonly ListView m_VariablesListView;
        private readonly VisualElement m_VariableDetails;
        private BlackboardVariableListView m_BlackboardPreview;

        private DataLinkDrawer m_VariableController;
        private UniqueId m_SelectedVariableId;
        /// <summary>
        /// Set just before a list change this view makes itself. It makes the next
        /// OnListSizeChanged skip its refresh once, because the caller refreshes on its own.
        /// </summary>
        private bool m_ReselectVariable;
        /// <summary>
        /// Index of a freshly added link that should enter rename mode when its row is bound. -1
        /// means none pending.
        /// </summary>
        private int m_PendingNewVariableIndex = -1;

        /// <summary>
        /// Serialized object of the blackboard asset shown in the preview. It is disposed whenever
        /// the preview target changes.
        /// </summary>
        private SerializedObjectScope m_BlackboardDraggedOn;
        private BlackboardDataLinkReference m_BlackboardDataLinkReference;
        /// <summary>
        /// Lets the first value-change event after building the fields pass unnoticed, because it
        /// fires when the field binds rather than from a user edit.
        /// </summary>
        private bool m_BlackboardDataLinkReferenceValueChanged;

        public DataLinkListView(SerializedProperty property)
        {
            SourceProperty = property;
            var dataLinkProperty = property.FindPropertyRelative(BlackboardDataLink.ReferencesPropertyName());
            m_VariablesProperty = dataLinkProperty.FindPropertyRelative(
                Internal.IdentifiedList<UniqueId, BlackboardDataLinkReference>.Label());

            m_VariablesListSource = new SerializedList<DataLinkDrawer>(m_VariablesProperty);
            // Seeds the size guard so that the first binds are accepted.
            m_CachedVariablesListSize = m_VariablesListSource.Property.arraySize;

            var panelAttachManipulator = new PanelAttachManipulator(m_VariablesProperty, OnListSizeChanged);
            this.AddManipulator(panelAttachManipulator);

            // Uses the stored pane width, clamped so that a saved width below the minimum can't
            // collapse the pane.
            var splitView = new TwoPaneSplitView(0, Mathf.Max(s_SplitPaneWidth.GetValue(), MinSplitPaneSize),
                TwoPaneSplitViewOrientation.Horizontal);
            Add(splitView);

            var variables = new VisualElement()
                { style = { flexGrow = 1f, minWidth = MinSplitPaneSize } };
            variables.RegisterCallback<GeometryChangedEvent>(VariablesOnGeometryChanged);
            splitView.Add(variables);

            // Toolbar
            var toolbar = new Toolbar();
            variables.Add(toolbar);

            var btnAdd = new ToolbarButton()
            {
                tooltip = L10n.Tr(StringTable.GetString113()),
            };
            btnAdd.RegisterCallback<ClickEvent>((evt) => CreateItemAt(btnAdd.worldBound));
            btnAdd.AddToClassList(StringTable.GetString43());

            btnAdd.Add(new Image() { image = EditorGUIUtility.FindTexture(StringTable.GetString259()) });
            toolbar.Add(btnAdd);

            // View
            m_VariablesListView = new ListView()
            {
                makeItem = MakeVariableItem,
                bindItem = BindVariableItem,
                unbindItem = UnbindVariableItem,
                reorderable = true,
                reorderMode = ListViewReorderMode.Simple,
                style = { flexGrow = 1f }
            };

            // The serialized controller makes reordering and removal through the ListView act on
            // the serialized array.
            m_VariablesListView.SetViewController(new SerializedListController<DataLinkDrawer>());
            m_VariablesListView.itemsSource = m_VariablesListSource;
            m_VariablesListView.selectionChanged += OnSplitViewVariableSelectionChanged;

            variables.Add(m_VariablesListView);

            m_VariableDetails = new VisualElement()
                { style = { flexGrow = 1f, minWidth = MinSplitPaneSize } };
            m_VariableDetails.AddToClassList(InspectorElement.ussClassName);
            splitView.Add(m_VariableDetails);

            var scrollView = m_VariablesListView.Q<ScrollView>();
            scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
            // Lets the viewport receive pointer events so drops are caught even over empty space
            // below the rows.
            scrollView.contentViewport.pickingMode = PickingMode.Position;

            scrollView.contentViewport.AddManipulator(new ScrollDropManipulator(this));

            this.AddManipulator(new PlayModeListener(OnPlayModeStateChanged));
        }

        /// <summary>
        /// True while at least one link is selected.
        /// </summary>
        public bool CanRemoveSelected() => m_VariablesListView.selectedIndices.Count() > 0;

        /// <summary>
        /// Handler for the add button, which adds a new data link.
        /// </summary>
        public void CreateItemAt(Rect buttonRect)
        {
            // Pulls in external edits first so the names and array size are current.
            m_VariablesProperty.serializedObject.Update();

            string baseName = StringTable.GetString532();
            // The list doesn't contain the new element yet, so this passes no exclusion. The new
            // name is compared against every existing link.
            string[] names = GetItemNames(); // get link names, which don't include the one we're adding
            string variableName = ObjectNames.GetUniqueName(names, baseName);

            // add the new link at the end of the list
            int index = m_VariablesProperty.arraySize++;
            using (PooledPropertyEditor<DataLinkDrawer>.Get(m_VariablesProperty.GetArrayElementAtIndex(index), out var variable))
            {
                // A new array element copies the previous last element's values, so every field is
                // overwritten, including a fresh id.
                variable.LinkId = UniqueId.NewId();
                variable.Name = variableName;
                variable.ValueProperty.stringValue = StringTable.GetString0();
                variable.SourceProperty.objectReferenceValue = null;
            }

            m_VariablesProperty.serializedObject.ApplyModifiedProperties();

            // the new item is renamed and scrolled to when it gets bound
            m_PendingNewVariableIndex = index;
        }

        /// <summary>
        /// Removes the selected links and selects a neighbouring one.
        /// </summary>
        public void RemoveSelectedItems()
        {
            ResetViews();
            m_VariableDetails.Clear();

            var indices = m_VariablesListView.selectedIndices.ToList();

            var currentVariableIndex = m_VariablesListView.selectedIndex;
            var currentVariableController = m_VariablesListSource[currentVariableIndex];
            int index = m_VariablesListSource.IndexOfElement(currentVariableController);

            // figure out where the selection should be after removal
            int nextIndex = index + 1;
            if (nextIndex >= m_VariablesListSource.GetItemCount())
                nextIndex -= 2; // select the previous item instead

            m_VariableController = null;
            // The new selection is stored by id, so UpdateVariablesList can find it after the
            // indices shift.
            m_SelectedVariableId = nextIndex >= 0 ? m_VariablesListSource.GetItemAt(nextIndex).LinkId : UniqueId.Empty;

            // unsubscribe from selection change while we remove the items from the list view
            m_VariablesListView.selectionChanged -= OnSplitViewVariableSelectionChanged;
            // Clearing with the handler attached would rebuild the details pane for an item that
            // is about to be removed.
            m_VariablesListView.ClearSelection();
            m_VariablesListView.selectionChanged += OnSplitViewVariableSelectionChanged;

            // remove the items
            m_VariablesListView.viewController.RemoveItems(indices);

            // The removal will trigger OnListSizeChanged. The flag makes it skip, since the list
            // is refreshed right below.
            m_ReselectVariable = true;

            UpdateVariablesList();
            m_VariablesListView.Focus(); // set focus back to the list view
        }

        /// <summary>
        /// Re-resolves the selected data link and its blackboard preview when the play mode changes.
        /// </summary>
        private void OnPlayModeStateChanged(PlayModeStateChange pmsc)
        {
            // Entering or leaving play mode can change the reference object and the asset behind
            // it, so both are resolved again.
            HandleBlackboardDrag();
            OnBlackboardChange();
        }

        internal BlackboardVariableListView GetLinkHeader() => m_BlackboardPreview;

        /// <summary>
        /// Removes the preview of the linked blackboard's variables.
        /// </summary>
        private void RemoveBlackboardPreview()
        {
            if (m_BlackboardPreview != null)
            {
                m_BlackboardPreview.RemoveFromHierarchy();
                m_BlackboardPreview = null;
            }
        }

        /// <summary>
        /// Releases the serialized object of the linked blackboard asset.
        /// </summary>
        private void UnsubscribeFromTargetObject()
        {
            if (m_BlackboardDraggedOn != null)
            {
                m_BlackboardDraggedOn.Dispose();
                m_BlackboardDraggedOn = null;
            }
        }

        /// <summary>
        /// Unsubscribe from the data link reference that the currently edited link depends on.
        /// </summary>
        private void UnsubscribeFromSelectedBlackboard()
        {
            if (m_BlackboardDataLinkReference is not null)
            {
                m_BlackboardDataLinkReference.changeCallback -= OnBlackboardChange;
                m_BlackboardDataLinkReference = null;
            }
        }

        /// <summary>
        /// Clears the preview and all subscriptions of the current selection.
        /// </summary>
        internal void ResetViews()
        {
            RemoveBlackboardPreview();
            UnsubscribeFromTargetObject();
            // The preview is removed before its serialized object is disposed, so no view is left
            // bound to a released object.
            UnsubscribeFromSelectedBlackboard();
        }

        public void SelectById(UniqueId id)
        {
            DataLinkDrawer selectedVariable = null;
            foreach (DataLinkDrawer variable in m_VariablesListSource)
            {
                if (variable.LinkId == id)
                {
                    selectedVariable = variable;
                    break;
                }
            }

            if (selectedVariable != null)
                SetSelectionInListView(selectedVariable);
        }

        /// <summary>
        /// Handler for when a link is selected in the list. Builds the fields of the
        /// selected link in the details pane.
        /// </summary>
        private void SetSelectionInListView(DataLinkDrawer variableController)
        {
            // Reselecting the same controller is ignored, so the fields and preview aren't rebuilt
            // and listeners aren't doubled.
            if (m_VariableController == variableController)
                return;

            ResetViews();
            m_VariableDetails.Clear();

            m_VariableController = variableController;
            m_SelectedVariableId = m_VariableController?.LinkId ?? UniqueId.Empty;

            int index = m_VariablesListSource.IndexOf(m_VariableController);
            // Sets the selection without notifying, to avoid recursion through
            // OnSplitViewVariableSelectionChanged. A null controller yields index -1.
            m_VariablesListView.SetSelectionWithoutNotify(new[] { index });

            // The next value-change event comes from binding the new field, not from the user.
            m_BlackboardDataLinkReferenceValueChanged = false;

            // build the link editor
            if (m_VariableController != null)
            {
                var idField = PropertyFieldUtility.CreatePropertyField(m_VariableController.IdProperty, true, null);
                m_VariableDetails.Add(idField);

                var valueField = PropertyFieldUtility.CreatePropertyField(m_VariableController.ValueProperty, true, null);
                valueField.RegisterValueChangeCallback(OnDefaultValuePropertyChanged);
                m_VariableDetails.Add(valueField);

                var sourceField = PropertyFieldUtility.CreatePropertyField(m_VariableController.SourceProperty, true, null);
                sourceField.RegisterValueChangeCallback(OnSourcePropertyChanged);
                m_VariableDetails.Add(sourceField);
            }

            // The reference is resolved first, because OnBlackboardChange does nothing without it.
            HandleBlackboardDrag();
            OnBlackboardChange();
        }

        /// <summary>
        /// Resolves the data link reference held by the selected link and listens to its changes
        /// so the blackboard preview can be updated.
        /// </summary>
        private void HandleBlackboardDrag()
        {
            BlackboardDataLinkReference dataLinkReference = null;

            if (m_VariableController != null)
            {
                // We need to get the value held by the property. But that requires the FieldInfo, so we
                // extract that first, from which we get the value of the field.
                FieldInfo fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(m_VariableController.Property,
                    out Type _);

                // get the value of the underlying field
                dataLinkReference = m_VariableController.Property.GetFieldValue<BlackboardDataLinkReference>(fieldInfo);
            }

            // only do anything if the data link changed
            if (ReferenceEquals(m_BlackboardDataLinkReference, dataLinkReference))
                return;

            // clean up from previous binding
            UnsubscribeFromSelectedBlackboard();

            // handle new binding
            m_BlackboardDataLinkReference = dataLinkReference;
            if (m_BlackboardDataLinkReference is not null)
                m_BlackboardDataLinkReference.changeCallback += OnBlackboardChange;
        }

        /// <summary>
        /// Forwards selection on the splitview's list view to SetSelectionInListView.
        /// </summary>
        private void OnSplitViewVariableSelectionChanged(IEnumerable<object> controllers)
        {
            // With multi-selection, the last selected item is the one edited. An empty selection
            // clears the details.
            SetSelectionInListView(controllers.LastOrDefault() as DataLinkDrawer);
        }

        /// <summary>
        /// Get the list of link names that are currently displayed.
        /// </summary>
        /// <param name="variableController">Optionally, a link that should be excluded from the list.</param>
        internal string[] GetItemNames(DataLinkDrawer variableController = null)
        {
            int numEntries = m_VariablesListSource.GetItemCount();
            // The excluded link is assumed to be in the list, or the array would be one slot
            // short.
            if (variableController != null)
                numEntries--;
            var res = new string[numEntries];

            int j = 0;
            for (int i = 0; i < m_VariablesListSource.GetItemCount(); i++)
            {
                DataLinkDrawer current = m_VariablesListSource.GetItemAt(i);
                if (current == variableController)
                    continue;
                res[j] = current.Name;
                j++;
            }

            return res;
        }

        static readonly string s_SplitPaneWidthTranslation = StringTable.GetString533();
        /// <summary>
        /// The width persists in EditorPrefs across sessions, with the minimum as its default.
        /// </summary>
        static EditorPrefsValue<float> s_SplitPaneWidth = new EditorPrefsValue<float>(s_SplitPaneWidthTranslation, MinSplitPaneSize);

        /// <summary>
        /// GeometryChanged event binding to store the width when the user changes it.
        /// </summary>
        private void VariablesOnGeometryChanged(GeometryChangedEvent evt)
        {
            s_SplitPaneWidth.SetValue(evt.newRect.width);
        }

        /// <summary>
        /// Called when the list size has changed, thus requiring a re-bind.
        /// </summary>
        private void OnListSizeChanged(SerializedProperty prop)
        {
            // Consumes the one-time skip set by a change this view made itself.
            if (m_ReselectVariable)
                m_ReselectVariable = false;
            else
                UpdateVariablesList();
        }

        /// <summary>
        /// Handler for the value field on SerializedPropertyChanged. The first change after a
        /// selection only marks the field as changed; later changes set the reselect flag.
        /// </summary>
        private void OnDefaultValuePropertyChanged(SerializedPropertyChangeEvent evt)
        {
            // Once the initial bind event has passed, each later edit arms a one-time skip of the
            // next size-change refresh.
            if (m_BlackboardDataLinkReferenceValueChanged)
                m_ReselectVariable = true;
            else
                m_BlackboardDataLinkReferenceValueChanged = true;
        }

        /// <summary>
        /// Called when the source field of the selected link changed; refreshes the blackboard preview.
        /// </summary>
        private void OnSourcePropertyChanged(SerializedPropertyChangeEvent evt)
        {
            OnBlackboardChange();
        }

        /// <summary>
        /// The blackboard asset behind the selected data link reference may have changed;
        /// rebuilds the preview of its variables.
        /// </summary>
        private void OnBlackboardChange()
        {
            if (m_BlackboardDataLinkReference is null)
                return;

            BlackboardAsset blackboardAsset = m_BlackboardDataLinkReference.BlackboardAsset;
            // The preview already shows this asset, so it isn't rebuilt, which keeps any scroll
            // and edit state.
            if (m_BlackboardDraggedOn != null && m_BlackboardDraggedOn.SerializedObject.targetObject == blackboardAsset)
                return;

            RemoveBlackboardPreview();
            UnsubscribeFromTargetObject();

            if (blackboardAsset != null)
            {
                // Acquired from the cache and released in UnsubscribeFromTargetObject. Acquire and
                // release must stay paired.
                m_BlackboardDraggedOn = SerializedObjectCache.Acquire(blackboardAsset);

                var serializedBlackboard = m_BlackboardDraggedOn.SerializedObject.FindProperty(BlackboardAsset.BlackboardPropertyName());
                m_BlackboardPreview = new BlackboardVariableListView(serializedBlackboard, true,
                    StringTable.GetString0(),
                    m_BlackboardDataLinkReference.HasLinkedInstance())
                {
                    style = { flexGrow = 1f }
                };

                m_BlackboardPreview.Source = BlackboardSource.DataLink;
                m_BlackboardPreview.OwnerId = m_BlackboardDataLinkReference.Id;

                m_VariableDetails.Add(m_BlackboardPreview);
            }
        }

        /// <summary>
        /// Refreshes the list after links were added or removed, restores the selection and rebuilds the view.
        /// </summary>
        void UpdateVariablesList()
        {
            DataLinkDrawer selected = null;
            // Captured before the rebuild, because binding the rows resets
            // m_PendingNewVariableIndex to -1.
            int pendingIndex = m_PendingNewVariableIndex;

            m_VariablesListSource.Refresh();
            m_CachedVariablesListSize = m_VariablesListSource.Property.arraySize;

            for (int i = 0; i < m_VariablesListSource.GetItemCount(); i++)
            {
                DataLinkDrawer controllerAtIndex = m_VariablesListSource.GetItemAt(i);
                if (controllerAtIndex.LinkId == m_SelectedVariableId)
                {
                    selected = controllerAtIndex;
                    break;
                }
            }

            // A null selection, when the id is gone, clears the details pane.
            SetSelectionInListView(selected);
            m_VariablesListView.Rebuild();

            // Selects and scrolls to the added link so its row is realized and bound, which
            // triggers the rename.
            if (pendingIndex != -1)
            {
                m_VariablesListView.SetSelection(pendingIndex);
                m_VariablesListView.ScrollToItem(pendingIndex);
            }
        }

        VisualElement MakeVariableItem()
        {
            var result = new LinkRowElement(this);
            result.RegisterCallback<MouseDownEvent>(_ =>
            {
                // A right-click on an unselected row selects it first, so the context menu acts on
                // the clicked link.
                if (_.button == (int)MouseButton.RightMouse)
                {
                    int index = result.index;
                    if (!m_VariablesListView.selectedIndices.Contains(index))
                    {
                        m_VariablesListView.SetSelection(index);
                    }
                }
            });
            return result;
        }

        void BindVariableItem(VisualElement ve, int i)
        {
            // -1 turns the guard off. Otherwise, a bind that runs between the array resize and the
            // refresh would read the wrong elements.
            if (m_CachedVariablesListSize != -1 && m_VariablesListSource.Property.arraySize != m_CachedVariablesListSize)
            {
                return; // the bind got invoked on a dirty array size; ignore
            }

            // Rebind the item to the new index
            var variableElement = ve as LinkRowElement;

            var variable = m_VariablesListSource[i];
            variableElement.index = i;
            variableElement.Bind(variable);

            if (m_PendingNewVariableIndex != -1 && m_PendingNewVariableIndex == i)
            {
                // Rename and scroll wait until the row has a layout. Editing or scrolling before
                // that targets an unsized element.
                variableElement.RegisterCallback<GeometryChangedEvent>(OnPendingNewVariableItemChanged);
                variableElement.schedule.Execute(() => variableElement.Refresh());
                // Cleared so that rebinding the same row later doesn't enter rename mode again.
                m_PendingNewVariableIndex = -1;
            }
        }

        void OnPendingNewVariableItemChanged(GeometryChangedEvent evt)
        {
            var target = evt.target as VisualElement;
            // Handled once, since later layout changes shouldn't scroll again.
            target.UnregisterCallback<GeometryChangedEvent>(OnPendingNewVariableItemChanged);

            // schedule a delay and scroll to the new item
            schedule.Execute(() =>
            {
                LinkRowElement variableElement = target as LinkRowElement;
                m_VariablesListView.ScrollToItem(variableElement.index);
            }).ExecuteLater(100);
        }

        void UnbindVariableItem(VisualElement ve, int i)
        {
            var variableElement = ve as LinkRowElement;
            variableElement.Unbind();
        }

        private class LinkRowElement : BindableElement
        {
            private readonly DataLinkListView m_Owner;
            private EditableLabel m_Label;
            private DataLinkDrawer m_Link;
            public int index;

            public LinkRowElement(DataLinkListView owner)
            {
                focusable = true;
                AddToClassList(StringTable.GetString359());
                m_Owner = owner;

                m_Label = new EditableLabel() { bindingPath = BlackboardDataLinkReference.NamePath() };
                m_Label.AddToClassList(StringTable.GetString361());
                // Renames are made unique against every other link. The link's own current name is
                // excluded so it can be kept.
                m_Label.ValueTransform = MakeUniqueName;
                m_Label.SetFocusSource(this);
                Add(m_Label);

                this.AddManipulator(new ContextualMenuManipulator(OnPopulateContextMenu));
            }

            public void Bind(DataLinkDrawer link)
            {
                m_Link = link;
                this.BindProperty(link.Property);
            }

            public void Unbind()
            {
                m_Link = null;
                BindingExtensions.Unbind(this);
            }

            public void Refresh()
            {
                m_Label.BeginEdit();
            }

            private void OnPopulateContextMenu(ContextualMenuPopulateEvent evt)
            {
                DropdownMenu menu = evt.menu;
                menu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString53()), OnRenameAction,
                    _ => DropdownMenuAction.Status.Normal, null);
            }

            private string MakeUniqueName(string value)
            {
                string[] names = m_Owner.GetItemNames(m_Link);
                return ObjectNames.GetUniqueName(names, value);
            }

            private void OnRenameAction(DropdownMenuAction action)
            {
                Refresh();
            }
        }
    }

}
