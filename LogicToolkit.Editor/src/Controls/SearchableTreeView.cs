/*
 * Wraps a UI Toolkit TreeView with a toolbar that holds a search field and an optional filter
 * button, all fed by one TreeViewDataSource. Typing in the search field asks the data source to
 * apply the search asynchronously. The source's Refreshed event then calls Refresh, which reloads
 * the visible root items and reselects the remembered node by searching the new items. Arrow and
 * Enter keys pressed in the search field move the selection and expand or collapse nodes without
 * leaving the field. Choosing or selecting a row unwraps any WrapperItem and raises ItemChosen
 * with the inner model.
 */
using System;
using System.Collections.Generic;
using Localization;
using LogicToolkit.Editors;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    /// <summary>
    /// T is the row element type; the new() constraint lets CreateVisualElement build one per
    /// recycled row.
    /// </summary>
    internal class SearchableTreeView<T> : VisualElement where T : TreeItemView, new()
    {
        public static readonly string TreeClassName = StringTable.GetString334();
        public static readonly string PlaceholderClassName = TreeClassName + StringTable.GetString335();

        TreeViewDataSource m_DataSource;
        TreeView m_TreeView;
        ScrollView m_ListScrollView;
        public event Action<TreeItemModel> ItemChosen;
        public readonly Toolbar Toolbar;
        FocusableSearchField m_SearchField;
        TextButton m_PopupField;
        /// <summary>
        /// The unwrapped model of the current selection, kept by reference because Refresh replaces
        /// the items and their ids, so it is the only way to restore the selection afterwards.
        /// </summary>
        TreeItemModel selectedNode = null;

        public TreeView TreeView => m_TreeView;

        public TreeViewDataSource DataSource
        {
            get => m_DataSource;
            set
            {
                // Assigning the same instance returns early, so the search text is not cleared and
                // Refreshed is not subscribed a second time.
                if (ReferenceEquals(m_DataSource, value)) return;
                if (m_DataSource != null)
                {
                    // The old source's filter button is hidden and its event is unhooked, so
                    // refreshes of a source no longer shown cannot rebuild this tree.
                    m_PopupField.style.display = DisplayStyle.None;
                    m_DataSource.Refreshed -= Refresh;
                }
                m_DataSource = value;
                // The search text is cleared without notification so SearchStringChanged does not
                // fire against the new source; Refresh is called directly instead.
                m_SearchField.SetValueWithoutNotify(StringTable.GetString0());
                Refresh();
                if (m_DataSource != null)
                {
                    if (m_DataSource.Filter != null)
                    {
                        m_PopupField.style.display = DisplayStyle.Flex;
                        UpdateActivePopupFilterLabel();
                    }
                    m_DataSource.Refreshed += Refresh;
                    // A SelectedIndex of -1 means the source asks for no initial selection.
                    if (m_DataSource.SelectedIndex != -1)
                    {
                        m_TreeView.SetSelectionById(m_DataSource.SelectedIndex);
                        m_TreeView.ScrollToItemById(m_DataSource.SelectedIndex);
                    }
                }
            }
        }

        /// <summary>
        /// A non-null SearchItems marks search mode, which turns on the placeholder style class and
        /// stops the Left, Right and Escape keys from being handled in the search field.
        /// </summary>
        public bool IsPlaceholderShown => DataSource.SearchItems != null;

        public bool SearchActive
        {
            get => m_SearchField.GetIsFocusTracking();
            set => m_SearchField.SetIsFocusTracking(value);
        }

        public SearchableTreeView(TreeViewDataSource dataSource, Action<TreeItemModel> itemChosen)
        {
            StyleSheetLoader.ApplyStyleSheets(this);
            StyleSheetLoader.ApplyStyleSheet(this, StringTable.GetString330());
            m_DataSource = dataSource;
            ItemChosen += itemChosen;
            Toolbar = new Toolbar();
            Add(Toolbar);
            m_SearchField = new FocusableSearchField();
            m_SearchField.AddToClassList(StringTable.GetString7());
            m_SearchField.RegisterValueChangedCallback(SearchStringChanged);
            Toolbar.Add(m_SearchField);
            m_PopupField = new TextButton
            {
                tooltip = L10n.Tr(StringTable.GetString331()),
                style = { display = DisplayStyle.None }
            };
            m_PopupField.AddToClassList(StringTable.GetString332());
            m_PopupField.clicked += OnFilterDropdownClicked;
            Toolbar.Add(m_PopupField);

            // Rows are built by CreateVisualElement and filled by BindVisualElement as the view
            // recycles them while scrolling.
            m_TreeView = new TreeView(20, CreateVisualElement, BindVisualElement);
            m_TreeView.virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;
            m_TreeView.viewDataKey = StringTable.GetString0();
            m_TreeView.AddToClassList(TreeClassName);
            m_TreeView.itemsChosen += OnNodeChosen;
            m_TreeView.selectionChanged += TreeViewSelectionChanged;
            Add(m_TreeView);
            // The inner scroll view is looked up by its USS class so the constructor can wait for
            // its content to be laid out.
            m_ListScrollView = m_TreeView.Q<ScrollView>(null, BaseVerticalCollectionView.listScrollViewUssClassName);

            if (m_DataSource != null)
            {
                m_DataSource.Refreshed += Refresh;
                if(m_DataSource.Filter != null)
                {
                    m_PopupField.style.display = DisplayStyle.Flex;
                    UpdateActivePopupFilterLabel();
                }
                m_TreeView.SetRootItems(m_DataSource.VisibleItems);
                if (m_DataSource.SelectedIndex != -1)
                {
                    SelectByIdWithoutNotify(m_DataSource.SelectedIndex);
                    // Scrolling to the preselected row is deferred to GeometryChangedEvent, which
                    // waits until the content has a height and then unregisters itself.
                    m_ListScrollView.contentContainer.RegisterCallback<GeometryChangedEvent>(GeometryChangedEvent,TrickleDown.NoTrickleDown);
                }
            }
            // Registered for the trickle-down phase so it runs before the field's own key
            // handling, and StopPropagation keeps handled keys from reaching the text input.
            m_SearchField.RegisterCallback<KeyDownEvent>(OnSearchKeyDownEvent,TrickleDown.TrickleDown);
        }
        /// <summary>
        /// Scrolls to the top first so new results start there; the tree is rebuilt later, when the
        /// data source raises Refreshed.
        /// </summary>
        private async void SearchStringChanged(ChangeEvent<string> evt)
        {
            m_TreeView.ScrollToItem(0);
            await m_DataSource.ApplySearchAsync(evt.newValue);
        }

        private void OnFilterDropdownClicked()
        {
            // The filter window is anchored to the button's rectangle after conversion to screen
            // coordinates.
            TreeViewFilterWindow.ShowWindow(GUIUtility.GUIToScreenRect(m_PopupField.worldBound), m_DataSource);
        }

        /// <summary>
        /// Ids are used to select nodes by identity; the id is then mapped to its visible row index
        /// so selectedNode can be updated. The selection is set without notification, so ItemChosen
        /// is not raised.
        /// </summary>
        private void SelectByIdWithoutNotify(int id)
        {
            m_TreeView.SetSelectionByIdWithoutNotify(new[] { id });
            SelectWithoutNotifyInternal(m_TreeView.viewController.GetIndexForId(id));
        }
        private void SelectWithoutNotify(int index)
        {
            m_TreeView.SetSelectionWithoutNotify(new[] { index });
            SelectWithoutNotifyInternal(index);
        }

        /// <summary>
        /// An index of -1, such as an id that is not visible, clears selectedNode.
        /// </summary>
        void SelectWithoutNotifyInternal(int index)
        {
            if (index == -1)
            {
                selectedNode = null;
                return;
            }
            var item = m_TreeView.viewController.GetItemForIndex(index) as TreeItemModel;
            if(item is WrapperItem wrapper) item = wrapper.Inner;
            selectedNode = item;
        }
        void OnSearchKeyDownEvent(KeyDownEvent evt)
        {
            switch (evt.keyCode)
            {
                case KeyCode.DownArrow:
                    // Moving down wraps to the top: with 5 rows, index 4 becomes 5 and then 0, and
                    // no selection (-1) becomes 0. Moving up from -1 gives -2, which wraps to the
                    // last row. Both use the no-notify path, so only Enter raises ItemChosen.
                    int nextIndex = m_TreeView.selectedIndex + 1;
                    if (nextIndex >= m_TreeView.viewController.itemsSource.Count) nextIndex = 0;

                    SelectWithoutNotify(nextIndex);
                    m_TreeView.ScrollToItem(nextIndex);
                    evt.StopPropagation();
                    break;
                case KeyCode.UpArrow:
                    int previousIndex = m_TreeView.selectedIndex - 1;
                    if (previousIndex < 0) previousIndex = m_TreeView.viewController.itemsSource.Count - 1;

                    SelectWithoutNotify(previousIndex);
                    m_TreeView.ScrollToItem(previousIndex);
                    evt.StopPropagation();
                    break;
                case KeyCode.KeypadEnter:
                case KeyCode.Return:
                    // Enter commits the current selection and raises ItemChosen through the same
                    // path as a double-click.
                    OnNodeChosen(m_TreeView.selectedItems);
                    m_TreeView.ScrollToItem(m_TreeView.selectedIndex);
                    evt.StopPropagation();
                    break;
                default:
                    // In search mode the results are shown without tree navigation, so Left, Right
                    // and Escape are left to the field.
                    if (IsPlaceholderShown) break;
                    switch (evt.keyCode)
                    {
                        case KeyCode.RightArrow:
                            OnRightArrow();
                            evt.StopPropagation();
                            break;
                        case KeyCode.LeftArrow:
                            OnLeftArrow();
                            evt.StopPropagation();
                            break;
                        case KeyCode.Escape:
                            // Escape is sent again with this control as its target so that
                            // handlers on this control and its ancestors receive it; the original
                            // event is not stopped.
                            using (var newEvt = KeyDownEvent.GetPooled(evt.imguiEvent))
                            {
                                newEvt.target = this;
                                SendEvent(newEvt);
                            }
                            break;
                    }
                break;
            }
        }

        /// <summary>
        /// Collapses an expanded parent; otherwise it moves to the parent, and at a root (parent id
        /// -1) it does nothing.
        /// </summary>
        private void OnLeftArrow()
        {
            var selectedIndex = m_TreeView.selectedIndex;
            if (selectedIndex < 0) return;

            var id = m_TreeView.GetIdForIndex(selectedIndex);
            var viewController = m_TreeView.viewController;
            if (viewController.HasChildren(id) && viewController.IsExpanded(id))
            {
                viewController.CollapseItem(id, false);
            }
            else
            {
                var parentId = viewController.GetParentId(id);
                if (parentId == -1) return;
                SelectByIdWithoutNotify(parentId);
                m_TreeView.ScrollToItemById(parentId);
            }
        }
        /// <summary>
        /// Expands a collapsed parent. Otherwise it moves to the first child that has children of
        /// its own, or failing that to the next sibling with children after the current node.
        /// Example: on leaf B among roots A, B, C, where only C has children, C is selected.
        /// </summary>
        private void OnRightArrow()
        {
            var selectedIndex = m_TreeView.selectedIndex;
            if (selectedIndex < 0) return;

            var id = m_TreeView.GetIdForIndex(selectedIndex);
            var viewController = m_TreeView.viewController;
            // collapsed parent
            if (viewController.HasChildren(id) && !viewController.IsExpanded(id))
            {
                viewController.ExpandItem(id, false);
            }
            // expanded parent: select the first child that has children
            // otherwise, search current parent for the next expandable item
            else
            {
                foreach (var childrenId in viewController.GetChildrenIds(id))
                {
                    if (!m_TreeView.viewController.HasChildren(childrenId)) continue;
                    SelectByIdWithoutNotify(childrenId);
                    m_TreeView.ScrollToItemById(childrenId);
                    return;
                }

                var child = id;
                var parent = viewController.GetParentId(id);
                // A node with no parent is compared with the root items, since it has no parent
                // whose children could be listed.
                var roots = parent != -1 ? viewController.GetChildrenIds(parent) : viewController.GetRootItemIds();
                bool checkNext = false;
                foreach (var sibling in roots)
                {
                    if (checkNext && viewController.HasChildren(sibling)) {
                        SelectByIdWithoutNotify(sibling);
                        m_TreeView.ScrollToItemById(sibling);
                        return;
                    }
                    // checkNext is set only after the current node is passed, so earlier siblings
                    // are never picked.
                    if (sibling == child) checkNext = true;
                }
            }
        }   
        private void GeometryChangedEvent(GeometryChangedEvent evt)
        {
            // A zero or negative height means layout has not happened yet, so the callback stays
            // registered for a later pass.
            if (evt.newRect.height <= 0) return;
            m_ListScrollView.contentContainer.UnregisterCallback<GeometryChangedEvent>(GeometryChangedEvent,TrickleDown.NoTrickleDown);
            m_TreeView.ScrollToItem(m_TreeView.selectedIndex);
        }
        void OnNodeChosen(IEnumerable<object> items)
        {
            var node = m_TreeView.FindItemOrFirst<TreeItemModel>(items);
            // Unwrapping once is enough, because the WrapperItem constructor never stores a
            // wrapper as Inner.
            if (node is WrapperItem wrapper) node = wrapper.Inner;
            if (node == null) return;
            selectedNode = node;
            ItemChosen?.Invoke(node);
        }
        void TreeViewSelectionChanged(IEnumerable<object> items)
        {
            // A selection change also raises ItemChosen, so mouse selection takes effect at once,
            // while keyboard moves go through the no-notify path.
            OnNodeChosen(items);
        }
        /// <summary>
        /// A depth-first search that compares each item's unwrapped data by reference and returns
        /// the first match. The id of 0 on failure means nothing, so callers must check the result.
        /// </summary>
        static bool FindNodeId(IList<TreeViewItemData<TreeItemModel>> items, TreeItemModel node, out int id)
        {
            foreach (var item in items)
            {
                var target = item.data;
                while (target is WrapperItem wrapper) target = wrapper.Inner;
                if (target == node)
                {
                    id = item.id;
                    return true;
                }
                if (FindNodeId(item.data.children, node, out id))
                {
                    return true;
                }
            }

            id = 0;
            return false;
        }

        public void Refresh()
        {
            if (m_TreeView == null)return;
            // The placeholder class styles the tree while search mode is active.
            m_TreeView.EnableInClassList(PlaceholderClassName, m_DataSource != null && IsPlaceholderShown);
            var items = m_DataSource?.VisibleItems;
            m_TreeView.SetRootItems(items);
            // After SetRootItems, Rebuild rebinds the existing rows to the new items.
            m_TreeView.Rebuild();
            // Ids change on every refresh, so the selection is found again by node identity; if
            // the node is not found, the selection is cleared.
            if (selectedNode != null && items != null && FindNodeId(items, selectedNode, out var id))
                m_TreeView.SetSelectionByIdWithoutNotify(new[] { id });
            else
                m_TreeView.ClearSelection();
            
            UpdateActivePopupFilterLabel();
        }

        private void UpdateActivePopupFilterLabel()
        {
            // The guards are needed because the constructor and Refresh call this even when the
            // source has no filter.
            if (m_PopupField is not null && m_DataSource?.Filter is not null) 
                m_PopupField.EnableInClassList(StringTable.GetString333(), m_DataSource.Filter.IsNarrowed);
        }

        VisualElement CreateVisualElement()
        {
            var item = new T();
            // Each row is given the tree view it belongs to before it is returned for binding.
            item.SetTreeView(m_TreeView);
            return item;
        }

        void BindVisualElement(VisualElement element, int index)
        {
            var item = element as T;
            // The row's TreeItemModel is looked up by index and passed to the row element, which
            // shows it.
            item.Bind(m_TreeView.GetItemDataForIndex<TreeItemModel>(index));
        }
    }
}
