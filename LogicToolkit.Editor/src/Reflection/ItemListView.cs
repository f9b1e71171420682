/*
 * Shows a serialized list of NameEditor entries as a reorderable editor list, with a toolbar for
 * adding entries by type and a search field that filters and reorders the rows. Each ItemRow
 * carries an ItemDragManipulator that starts a drag once the mouse moves far enough. It records
 * the row's item and index through PooledEntryKey. The list's trickle-down drag callbacks read
 * that data back, swap the selected styling onto the dragged row, scroll near the edges, draw an
 * insertion bar and, on drop, move the item in the view controller. Adding works in two steps: a
 * menu choice stores createItemType, then one item is added and OnItemAdded builds its instance
 * from that type. Searching sets the items' sorting to a list of indices, so prefix matches come
 * first.
 */
namespace Reflection
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UIElements;
    using UnityEditor;
    using UnityEditor.UIElements;
    using LogicToolkit;
    using LogicToolkit.Editors;
    using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
    using Localization;
    using Controls;
    using Metadata;
    using Connectors;
    using App.Blackboard.Data;

    internal class ItemListView : SerializedListBase<NameEditor>, IRectLayout
    {
        ToolbarSearchField searchField;
        LogicEditorWindow editorWindow;
        ScrollView scrollView;
        VisualElement dragHoverBar;
        /// <summary>
        /// Insertion slot the drag bar currently marks, or -1 when the bar is hidden;
        /// ShowDragAndDropBar returns early while the slot is unchanged.
        /// </summary>
        int cachedLastHighlightIndex = -1;
        /// <summary>
        /// Set by OnToolbarMenuSelected and read by OnItemAdded, so it must hold a type before an
        /// item is added.
        /// </summary>
        Type createItemType;
        /// <summary>
        /// Overlay placed by HighlightItem over one row; DestroyActionItem removes it and resets
        /// this to null.
        /// </summary>
        DragPreview destroyItemVisual;

        public ItemListView(LogicEditorWindow editorWindow, SerializedProperty property)
            : base(property)
        {
            this.editorWindow = editorWindow;

            style.flexGrow = 1;

            var header = new UnityEditor.UIElements.Toolbar();
            // Inserted at index 0 of the hierarchy so the toolbar sits before the list content.
            hierarchy.Insert(0, header);

            var addFunctionButton = new TextButton { tooltip = L10n.Tr(StringTable.GetString113()) };
            // The type menu is anchored to the button's world bounds, which CreateItemAt converts
            // to screen space.
            addFunctionButton.RegisterCallback<ClickEvent>(evt => CreateItemAt(addFunctionButton.worldBound));
            addFunctionButton.AddToClassList(StringTable.GetString42());
            addFunctionButton.AddToClassList(StringTable.GetString43());
            header.Add(addFunctionButton);

            searchField = new ToolbarSearchField();
            searchField.AddToClassList(StringTable.GetString7());
            searchField.RegisterValueChangedCallback(SearchField_OnValueChanged);
            header.Add(searchField);

            scrollView = listView.Q<ScrollView>();
            scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
            // With picking by position the viewport itself receives drag events, including over
            // empty space below the last row.
            scrollView.contentViewport.pickingMode = PickingMode.Position;
            scrollView.contentViewport.AddManipulator(new ScrollDropManipulator(this));
            scrollView.contentViewport.RegisterCallback<DragExitedEvent>(UpdateDragAndDropHoverVisual, TrickleDown.TrickleDown);
            // Visible overflow lets children placed in the content container, such as the
            // highlight overlay, draw past its bounds.
            scrollView.contentContainer.style.overflow = Overflow.Visible;

            // Callbacks are registered in the trickle-down phase so the list handles drag events
            // before the rows under the mouse. DragUpdated and DragPerform bind to the
            // IDragAndDropEvent overload, while DragLeave and DragExited have their own overloads.
            RegisterCallback<DragLeaveEvent>(UpdateDragAndDropHoverVisual, TrickleDown.TrickleDown);
            RegisterCallback<DragUpdatedEvent>(UpdateDragAndDropHoverVisual, TrickleDown.TrickleDown);
            RegisterCallback<DragPerformEvent>(UpdateDragAndDropHoverVisual, TrickleDown.TrickleDown);
            RegisterCallback<FocusInEvent>(OnFocusIn, TrickleDown.TrickleDown);
        }

        /// <summary>
        /// A drag that ends anywhere, dropped or cancelled, undoes the temporary selection styling
        /// and hides the bar.
        /// </summary>
        void UpdateDragAndDropHoverVisual(DragExitedEvent evt)
        {
            ResetTargetItemAndDragBar();
        }

        /// <summary>
        /// DragLeave also trickles down from child rows, so only leaving the list element itself
        /// resets the visuals; moving between rows does not.
        /// </summary>
        void UpdateDragAndDropHoverVisual(DragLeaveEvent evt)
        {
            if (evt.target == this)
            {
                ResetTargetItemAndDragBar();
            }
        }

        /// <summary>
        /// Undoes the styling swap made during drag updates: the real selected row gets its
        /// selected class back and the dragged row loses it. Drags that carry no PooledEntryKey
        /// data, started outside this list, are ignored.
        /// </summary>
        void ResetTargetItemAndDragBar()
        {
            var draggedEntry = DragDataHelper<PooledEntryKey>.GetDragData();
            if (draggedEntry == null)
            {
                return;
            }
            var view = listView;
            if (view.selectedIndex != draggedEntry.EntryId())
            {
                var selectedElement = view.GetRootElementForIndex(view.selectedIndex);
                selectedElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, true);

                var draggedElement = view.GetRootElementForIndex(draggedEntry.EntryId());
                draggedElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, false);
            }
            DisableDragAnDropBar();
        }

        /// <summary>
        /// Handles both DragUpdated and DragPerform. A drop selects the dragged item; reordering is
        /// offered only while the search field is empty. With a filter active, a drop just selects.
        /// </summary>
        void UpdateDragAndDropHoverVisual(IDragAndDropEvent evt)
        {
            var dragEvent = evt as EventBase;
            var draggedEntry = DragDataHelper<PooledEntryKey>.GetDragData();
            if (draggedEntry == null)
            {
                return;
            }

            if (dragEvent is DragPerformEvent)
            {
                SelectItem(draggedEntry.Entry().Target);
                if (string.IsNullOrEmpty(searchField.value))
                {
                    HighlightInsertOperation(evt, draggedEntry.Entry());
                }
            }
            else
            {
                // Updates scroll the list when the mouse is near an edge and make the dragged row
                // look selected instead of the current selection, until ResetTargetItemAndDragBar
                // reverses it.
                var mouseEvent = evt as IMouseEvent;
                ScrollNearEdges(mouseEvent.mousePosition);

                var view = listView;
                if (view.selectedIndex != draggedEntry.EntryId())
                {
                    var selectedElement = view.GetRootElementForIndex(view.selectedIndex);
                    selectedElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, false);

                    var draggedElement = view.GetRootElementForIndex(draggedEntry.EntryId());
                    draggedElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, true);
                }
                if (string.IsNullOrEmpty(searchField.value))
                {
                    HighlightInsertOperation(evt, draggedEntry.Entry());
                }
                // Generic mode marks the drag as accepted over this list.
                DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
            }
            // Stopping the event here, in the trickle-down phase, keeps rows and later handlers
            // from also processing it.
            dragEvent.StopPropagation();
        }

        /// <summary>
        /// Scrolls 20 units per drag event when the mouse is within 5 units below the top or 10
        /// units above the bottom of the scroll view. Vector2.down lowers the offset, scrolling up.
        /// The result is clamped to the scrollable range, which Mathf.Max floors at 0 for short
        /// content. For example, with content 300 tall, a viewport 200 tall and an offset of 190
        /// near the bottom, 210 clamps to 100.
        /// </summary>
        void ScrollNearEdges(Vector2 mousePosition)
        {
            var view = scrollView;
            bool nearTop = mousePosition.y < view.worldBound.yMin + 5f;
            bool nearBottom = mousePosition.y > view.worldBound.yMax - 10f;
            if (nearTop | nearBottom)
            {
                var offset = view.scrollOffset + (nearTop ? Vector2.down : Vector2.up) * 20f;
                offset.y = Mathf.Clamp(offset.y, 0f, Mathf.Max(0f, view.contentContainer.worldBound.height - view.contentViewport.worldBound.height));
                view.scrollOffset = offset;
            }
        }

        /// <summary>
        /// Linear scan over every index, returning the first realized row whose world bounds
        /// contain the point. Rows with no element yet are skipped.
        /// </summary>
        VisualElement GetRootElementWithWorldPosition(Vector2 mousePosition)
        {
            int count = listView.itemsSource.Count;
            for (int i = 0; i < count; i++)
            {
                var element = listView.GetRootElementForIndex(i);
                if (element == null)
                    continue;
                if (element.worldBound.Contains(mousePosition))
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Finds an insertion slot from 0 to Count, where slot i means before item i. Outside the
        /// list it fails. Inside but off any row, it picks Count below the content and 0 otherwise.
        /// On a row it uses 5-unit bands. For a row at index 3 spanning y 100 to 120, y 117 gives
        /// slot 4, and y 103 gives slot 3. In the middle, at y 110, it scrolls the row into view
        /// and retries, but only if the scroll offset changed; otherwise it fails.
        /// </summary>
        bool HighlightInsertOperation(Vector2 mousePosition, out int targetIndex)
        {
            targetIndex = -1;  // return value when no match

            var rootElementAtMouse = GetRootElementWithWorldPosition(mousePosition);
            if (rootElementAtMouse == null)
            {   // we are not over an element.
                if (!listView.worldBound.Contains(mousePosition))
                {
                    return false;
                }
                else
                {
                    if (mousePosition.y >= scrollView.contentContainer.worldBound.yMax)
                        targetIndex = GetItems().Count;
                    else
                        targetIndex = 0;
                    return true;
                }
            }
            else
            {
                var targetClosestPropertyItem = rootElementAtMouse.Q<ItemRow>();

                if (rootElementAtMouse.worldBound.yMax - mousePosition.y < 5f)
                {   // Mouse Y position is in the bottom part of the element, show Drag Bar BELOW the element
                    // The next row's element supplies the slot; when no next element exists, the
                    // slot falls back to Count.
                    var targetIndexBottom = targetClosestPropertyItem.index + 1;
                    var targetElementBottom = listView.GetRootElementForIndex(targetIndexBottom);
                    var targetItemBottom = targetElementBottom != null ? targetElementBottom.Q<ItemRow>() : null;
                    if (targetItemBottom == null)
                    {
                        targetIndex = GetItems().Count;
                        return true;
                    }
                    targetIndex = targetItemBottom.index;
                    return true;
                }
                else
                {
                    if (mousePosition.y - rootElementAtMouse.worldBound.yMin > 5f)
                    {
                        Vector2 previousScrollOffset = scrollView.scrollOffset;
                        scrollView.ScrollTo(rootElementAtMouse);

                        if (previousScrollOffset != scrollView.scrollOffset) // retry only if has been scrolled.
                        {
                            return HighlightInsertOperation(mousePosition, out targetIndex);
                        }
                    }
                    else
                    {   // Mouse is at the top of the element, show Drag Bar ABOVE it
                        targetIndex = targetClosestPropertyItem.index;
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// A drop turns the slot into a destination for Move. Removing the item first shifts every
        /// later slot down by one, so slots past the current index are decremented. With A,B,C,D
        /// and B at index 1 dropped at slot 3, the target becomes 2 and the order becomes A,C,B,D.
        /// Slot 2 becomes 1, equal to the current index, so nothing moves.
        /// </summary>
        void HighlightInsertOperation(IDragAndDropEvent evt, IComponentSource draggedSource)
        {
            var mouseEvent = evt as IMouseEvent;
            bool mouseUp = evt is DragPerformEvent;
            var draggedItem = draggedSource as NameEditor;
            int targetIndex;
            if (draggedItem != null && HighlightInsertOperation(mouseEvent.mousePosition, out targetIndex))
            {
                if (mouseUp)
                {
                    int currentIndex = GetItems().IndexOf(draggedItem);
                    if (targetIndex > currentIndex)
                    {
                        targetIndex--;
                    }
                    if (currentIndex != targetIndex)
                    {
                        listView.viewController.Move(currentIndex, targetIndex);
                    }
                    SelectItem(draggedItem.Target);
                    DragAndDrop.AcceptDrag();
                    DisableDragAnDropBar();
                }
                else
                {
                    ShowDragAndDropBar(targetIndex);
                }
            }
            else
            {
                // With no valid slot, updates hide the bar, while a failed drop leaves cleanup to
                // DragExited.
                if (!mouseUp)
                    DisableDragAnDropBar();
            }
        }

        /// <summary>
        /// The bar is created once and lazily, with a geometry callback that keeps its width
        /// matched to the list. It lives in the content viewport, so its top is in viewport-local
        /// coordinates. Slot 0 draws at the top. Other slots draw at the bottom of the row before
        /// them, and slot Count at the bottom of the last row. If that row has no element, the bar
        /// stays hidden, but the slot is still cached.
        /// </summary>
        void ShowDragAndDropBar(int index)
        {
            if (cachedLastHighlightIndex == index)
                return;
            if (dragHoverBar == null)
            {
                dragHoverBar = new VisualElement();
                dragHoverBar.AddToClassList(BaseVerticalCollectionView.dragHoverBarUssClassName);
                dragHoverBar.style.width = listView.localBound.width;
                dragHoverBar.style.visibility = Visibility.Hidden;
                // Ignoring picking keeps the bar from becoming the target of pointer and drag
                // events.
                dragHoverBar.pickingMode = PickingMode.Ignore;
                listView.RegisterCallback<GeometryChangedEvent>(HighlightInsertOnGeometryChanged);
                scrollView.contentViewport.Add(dragHoverBar);
            }

            DisableDragAnDropBar();
            cachedLastHighlightIndex = index;

            if (index == 0)
            {
                MoveDragAndDropBarAt(0f);
            }
            else if (index < GetItems().Count)
            {
                var item = listView.GetRootElementForIndex(index - 1);
                if (item != null)
                    MoveDragAndDropBarAt(item);
            }
            else
            {
                var lastItem = listView.GetRootElementForIndex(listView.itemsSource.Count - 1);
                if (lastItem != null)
                    MoveDragAndDropBarAt(lastItem);
            }
        }

        /// <summary>
        /// The row's bottom edge is converted into viewport space and capped just inside the
        /// viewport, so a row partly below view still puts the bar at the visible bottom.
        /// </summary>
        float GetDragAndDropBarYPosition(VisualElement element)
        {
            var targetArea = scrollView.contentViewport;

            var top = Mathf.Min(targetArea.WorldToLocal(element.worldBound).yMax, targetArea.localBound.yMax - 2f); // 2px is for the bottom border

            return top;
        }

        void MoveDragAndDropBarAt(VisualElement element)
        {
            MoveDragAndDropBarAt(GetDragAndDropBarYPosition(element));
        }

        void MoveDragAndDropBarAt(float top)
        {
            dragHoverBar.style.top = top;
            dragHoverBar.style.visibility = Visibility.Visible;
            dragHoverBar.style.width = listView.localBound.width;
        }

        void DisableDragAnDropBar()
        {
            cachedLastHighlightIndex = -1;

            if (dragHoverBar != null)
                dragHoverBar.style.visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds a menu of the types MenuBuilder adds for FunctionGraphBase. The world rect is
        /// converted to screen coordinates for the menu. A chosen entry comes back through
        /// OnToolbarMenuSelected.
        /// </summary>
        public void CreateItemAt(Rect rect)
        {
            var menu = new AdvancedMenu();
            menu.SetRootName(L10n.Tr(StringTable.GetString445()));
            MenuBuilder.AddItemsByType(menu, typeof(FunctionGraphBase), null);

            rect = PanelExtensions.WorldToScreen(panel, rect);
            menu.Show(rect, OnToolbarMenuSelected);
        }

        public bool CanRemoveSelected() => true;

        /// <summary>
        /// Removes the selected row and keeps a neighbour selected: the same index, which is now
        /// the next item, or the previous index when the last item was removed. Removing index 2 of
        /// 3 selects 1, and removing the only item gives -1, which raises RaiseItemAdded with null.
        /// The filter is reapplied after removal so the sorting indices match the shorter list.
        /// </summary>
        public void RemoveSelectedItems()
        {
            int index = listView.selectedIndex;
            if (index < 0)
                return;

            int toSelect = index;
            if (index >= GetItems().Count - 1)
                toSelect--;

            ClearSelection();
            editorWindow.DisposeGraphEditor();
            listView.viewController.RemoveItem(index);
            FilterElements(searchField.value);

            listView.selectedIndex = toSelect;
            if (toSelect < 0)
                RaiseItemAdded(null);
            listView.Focus();
        }

        public bool ContainsItem(InstanceReference target)
        {
            return TryGetPropertyItemIndex(target, out _);
        }

        /// <summary>
        /// Linear search that compares each item's Target with == and yields the first matching
        /// index, or -1.
        /// </summary>
        bool TryGetPropertyItemIndex(InstanceReference target, out int index)
        {
            for (int i = 0; i < GetItems().Count; i++)
            {
                if (GetItems()[i].Target == target)
                {
                    index = i;
                    return true;
                }
            }

            index = -1;
            return false;
        }

        public bool SelectItem(InstanceReference target)
        {
            if (TryGetPropertyItemIndex(target, out var index))
            {
                listView.selectedIndex = index;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears a non-empty search without firing the value-changed callback, then refilters once
        /// directly. Sorting is thereby reset so rows appear in item order.
        /// </summary>
        void ResetWithoutFilterAndSearch()
        {
            if (!string.IsNullOrEmpty(searchField.value))
            {
                searchField.SetValueWithoutNotify(StringTable.GetString0());
                FilterElements(StringTable.GetString0());
            }
        }

        void DestroyActionItem()
        {
            if (destroyItemVisual != null)
            {
                destroyItemVisual.RemoveFromHierarchy();
                destroyItemVisual = null;
            }
        }

        void OnFocusIn(FocusInEvent evt)
        {
            DestroyActionItem();
        }

        /// <summary>
        /// Clears any previous overlay and the search before computing positions, so the index maps
        /// directly to a row. The overlay sits in the scrolling content at index times the fixed
        /// row height plus 4; index 3 with rows 22 tall puts it at 70. It disappears when its exit
        /// callback fires or when focus enters the list.
        /// </summary>
        public bool HighlightItem(InstanceReference target)
        {
            DestroyActionItem();
            ResetWithoutFilterAndSearch();
            if (TryGetPropertyItemIndex(target, out var index))
            {
                listView.ScrollToItem(index);
                var item = GetItems()[index];
                destroyItemVisual = new DragPreview(item, OnDestroyItemVisualExited);
                destroyItemVisual.style.display = DisplayStyle.Flex;
                destroyItemVisual.style.left = 0f;
                destroyItemVisual.style.top = index * listView.fixedItemHeight + 4f;
                scrollView.contentContainer.Add(destroyItemVisual);
                return true;
            }
            return false;
        }

        protected override void RebuildList()
        {
            FilterElements(searchField.value);
        }

        /// <summary>
        /// Lowercases the filter and splits it on spaces. An item stays only if its lowercased
        /// name, with one substring removed, contains every keyword. Names that start with the
        /// first keyword come first, the rest after, each group in item order. With filter "ab cd",
        /// "abxcd" goes first, "cdab" second, and "abx" is dropped. Doubled spaces produce empty
        /// keywords, which every name contains. An empty filter sets sorting to null.
        /// </summary>
        void FilterElements(string filter)
        {
            List<int> customOrder = null;

            if (!string.IsNullOrEmpty(filter))
            {
                string[] keywords = filter.ToLower().Split(' ');
                List<int> orderByStart = new List<int>();
                List<int> orderByInclude = new List<int>();

                for (var i = 0; i < GetItems().GetItemCount(); i++)
                {
                    var item = GetItems().GetItemAt(i);
                    var title = item.Name;

                    var filteredTitle = title.ToLower().Replace(StringTable.GetString3(), string.Empty);
                    var success = true;
                    var match = false;
                    for (int j = 0; j < keywords.Length; j++)
                    {
                        var keyWord = keywords[j];
                        if (filteredTitle.Contains(keyWord))
                        {
                            if (j == 0 && filteredTitle.StartsWith(keyWord, StringComparison.Ordinal))
                                match = true;
                            continue;
                        }

                        success = false;
                        break;
                    }

                    if (success)
                    {
                        if (match)
                        {
                            orderByStart.Add(i);
                        }
                        else
                        {
                            orderByInclude.Add(i);
                        }
                    }
                }
                orderByStart.AddRange(orderByInclude);
                customOrder = orderByStart;
            }

            // The sorting list holds item indices in display order; Rebuild redraws the rows from
            // it.
            GetItems().sorting = customOrder;
            listView.Rebuild();
        }

        /// <summary>
        /// The row keeps its index, which drag positioning and the drag manipulator's selection
        /// styling use.
        /// </summary>
        protected override void BindItem(VisualElement item, int index)
        {
            var nameEditor = GetItems()[index];
            var propertyItem = item as ItemRow;
            propertyItem.index = index;
            propertyItem.Bind(nameEditor);
        }

        protected override void OnItemFocused(VisualElement item, int index)
        {
            var propertyItem = item as ItemRow;
            // Editing starts on a later scheduler tick rather than inside the focus event.
            propertyItem.schedule.Execute(() => propertyItem.RefreshNameField());
        }

        /// <summary>
        /// Runs for an item added after a menu choice. The name is the nicified type name, with a
        /// number appended by ObjectNames.GetUniqueName when it collides with an existing name; a
        /// type named FunctionGraph yields "Function Graph". The instance comes from the type's
        /// parameterless constructor.
        /// </summary>
        protected override void OnItemAdded(NameEditor property)
        {
            var typeToCreate = createItemType;
            var name = ObjectNames.NicifyVariableName(typeToCreate.Name);
            name = ObjectNames.GetUniqueName(GetItemNames(null), name);
            property.Reference = Activator.CreateInstance(createItemType);
            property.Name = name;
            ManagedReferenceEditorUtility.ClearSerializedReferences(property.ReferenceProperty);
        }

        protected override VisualElement MakeItem()
        {
            return new ItemRow(this);
        }

        protected override void OnItemChanged(int index)
        {
            var rootElement = listView.GetRootElementForIndex(index);
            // A row scrolled out of view has no element, and nothing is bound for it.
            if (rootElement == null)
                return;
            // The root element may be the row itself or a container holding it.
            var propertyItem = rootElement as ItemRow ?? rootElement.Q<ItemRow>();
            propertyItem.Unbind();
        }

        protected override void UnbindItem(VisualElement item, int index)
        {
            var propertyItem = item as ItemRow;
            propertyItem.Unbind();
        }

        /// <summary>
        /// When ignoreItem is given, the array is one shorter, so ignoreItem is expected to be in
        /// the list. MakeUniqueName passes the row's own item so a row keeping its name is not
        /// treated as a clash.
        /// </summary>
        public string[] GetItemNames(NameEditor ignoreItem = null)
        {
            var items = GetItems();
            var itemsCount = items.GetItemCount();
            if (ignoreItem != null)
                itemsCount--;
            var titles = new string[itemsCount];
            var count = 0;
            for (int i = 0; i < items.GetItemCount(); i++)
            {
                var item = items.GetItemAt(i);
                if (item == ignoreItem)
                    continue;
                titles[count] = item.Name;
                count++;
            }

            return titles;
        }

        void SearchField_OnValueChanged(ChangeEvent<string> evt)
        {
            FilterElements(evt.newValue);
        }

        /// <summary>
        /// Registered only when the bar is created, so dragHoverBar is set whenever this runs.
        /// </summary>
        void HighlightInsertOnGeometryChanged(GeometryChangedEvent evt)
        {
            dragHoverBar.style.width = listView.localBound.width;
        }

        /// <summary>
        /// Only typed entries create items. The search is cleared first, and the type is stored
        /// before AddItems so OnItemAdded can read it.
        /// </summary>
        void OnToolbarMenuSelected(AdvancedMenuItem menuItem)
        {
            if (menuItem is TypedMenuItem typedItem)
            {
                ResetWithoutFilterAndSearch();
                createItemType = typedItem.ItemType;

                listView.viewController.AddItems(1);
            }
        }

        void OnDestroyItemVisualExited()
        {
            DestroyActionItem();
        }

        /// <summary>
        /// One list row: icon and editable name, bound to a NameEditor's property. It handles its
        /// own drag start, click selection and rename menu.
        /// </summary>
        internal class ItemRow : BindableElement
        {
            internal static readonly string ussClassName = StringTable.GetString705();
            internal static readonly string iconUssClassName = string.Concat(ussClassName, StringTable.GetString574());
            internal static readonly string labelUssClassName = string.Concat(ussClassName, StringTable.GetString575());

            /// <summary>
            /// Back reference used for name uniqueness, selection and access to the list view.
            /// </summary>
            internal ItemListView owner;
            internal NameEditor boundItem;
            internal int index;
            Image icon;
            EditableLabel nameField;

            public NameEditor BoundItem => boundItem;

            public Image IconImage => icon;

            public ItemRow(ItemListView owner)
            {
                // Rows are focusable so the list can focus them, which triggers OnItemFocused and
                // name editing.
                focusable = true;
                AddToClassList(StringTable.GetString359());
                AddToClassList(ussClassName);
                this.owner = owner;

                icon = new Image { scaleMode = ScaleMode.ScaleToFit };
                icon.AddToClassList(StringTable.GetString360());
                icon.AddToClassList(iconUssClassName);
                Add(icon);

                // The name field resolves its binding path relative to the property that Bind
                // attaches to this row.
                nameField = new EditableLabel { bindingPath = Internal.NodeGraphData.DefaultGraphName };
                nameField.ValueTransform = MakeUniqueName;
                nameField.AddToClassList(StringTable.GetString361());
                nameField.AddToClassList(labelUssClassName);
                nameField.SetFocusSource(this);
                Add(nameField);

                this.AddManipulator(new ContextualMenuManipulator(ContextualMenuBuilder));
                this.AddManipulator(new ItemDragManipulator());
            }

            /// <summary>
            /// Binding to the item's property lets the name field's binding path resolve. The icon
            /// comes from the referenced object's runtime type, or a null type when there is no
            /// reference.
            /// </summary>
            public void Bind(NameEditor item)
            {
                boundItem = item;
                this.BindProperty(boundItem.Property);
                Type type = item.Reference?.GetType();
                icon.image = MemberIcons.IconForTypeOrMember(type);
            }

            /// <summary>
            /// Guarded by boundItem, so a second call after OnItemChanged has already unbound the
            /// row does nothing.
            /// </summary>
            public void Unbind()
            {
                if (boundItem != null)
                {
                    boundItem = null;
                    UnityEditor.UIElements.BindingExtensions.Unbind(this);
                }
            }

            public void RefreshNameField()
            {
                nameField.BeginEdit();
            }

            void ContextualMenuBuilder(ContextualMenuPopulateEvent evt)
            {
                var dropdownMenu = evt.menu;
                // A single, always-enabled rename entry that starts editing the name field.
                dropdownMenu.AppendAction(ShortcutUtility.GetLocalizedMenuText(StringTable.GetString53()), OnRenameAction, _ => DropdownMenuAction.Status.Normal, null);
            }

            string MakeUniqueName(string value)
            {
                string[] usedNames = owner.GetItemNames(boundItem);
                return ObjectNames.GetUniqueName(usedNames, value);
            }

            void OnRenameAction(DropdownMenuAction action)
            {
                RefreshNameField();
            }

            /// <summary>
            /// Left-button manipulator that keeps presses from propagating, applies selection
            /// styling on press and real selection on release, and starts a drag once the mouse
            /// moves more than dragThreshold from the press.
            /// </summary>
            internal class ItemDragManipulator : MouseCaptureManipulator
            {
                static readonly float dragThreshold = 6f;

                Vector2 mouseDownPosition;

                public ItemDragManipulator()
                {
                    activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
                }

                protected override void RegisterCallbacksOnTarget()
                {
                    base.RegisterCallbacksOnTarget();
                    target.RegisterCallback<PointerDownEvent>(OnPointerDown);
                }

                protected override void UnregisterCallbacksFromTarget()
                {
                    base.UnregisterCallbacksFromTarget();
                    target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
                }

                /// <summary>
                /// Primary left-mouse pointer presses stop here, so selection is applied by
                /// OnMouseUp rather than on press.
                /// </summary>
                void OnPointerDown(PointerDownEvent evt)
                {
                    if (!evt.isPrimary)
                        return;
                    if (evt.button != 0)
                        return;
                    if (evt.pointerType != UnityEngine.UIElements.PointerType.mouse)
                        return;
                    evt.StopPropagation();
                }

                /// <summary>
                /// Shows this row as selected without changing selectedIndex, so a row dragged from
                /// an unselected state looks selected.
                /// </summary>
                protected override void OnMouseDown(MouseDownEvent evt)
                {
                    mouseDownPosition = evt.localMousePosition;
                    var row = target as ItemRow;
                    var view = row.owner.listView;
                    if (view.selectedIndex != row.index)
                    {
                        var selectedElement = view.GetRootElementForIndex(view.selectedIndex);
                        selectedElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, false);

                        var rowElement = view.GetRootElementForIndex(row.index);
                        rowElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, true);
                    }
                    evt.StopPropagation();
                }

                /// <summary>
                /// Beyond 6 units of movement in local coordinates, the row's item and index are
                /// recorded through PooledEntryKey.Obtain for the list's drag handlers to read
                /// back. The drag is titled with the item name, and capture ends so DragAndDrop
                /// takes over.
                /// </summary>
                protected override void OnMouseMove(MouseMoveEvent evt)
                {
                    if (Vector2.Distance(mouseDownPosition, evt.localMousePosition) > dragThreshold)
                    {
                        var row = target as ItemRow;
                        DragAndDrop.PrepareStartDrag();
                        PooledEntryKey.Obtain(row.boundItem, row.index);
                        DragAndDrop.StartDrag(row.boundItem.Name);
                        EndCapture();
                    }
                    evt.StopPropagation();
                }

                /// <summary>
                /// A release without a drag selects the row's item through the owner, which sets
                /// the list's selectedIndex.
                /// </summary>
                protected override void OnMouseUp(MouseUpEvent evt)
                {
                    base.OnMouseUp(evt);
                    var row = target as ItemRow;
                    row.owner.SelectItem(row.boundItem.Target);
                }
            }
        }

        /// <summary>
        /// Non-interactive copy of a row, icon and name, styled with the row's classes and shown on
        /// a PingOverlay that calls onExit. Its children ignore picking, so pointer events reach
        /// the overlay itself.
        /// </summary>
        class DragPreview : PingOverlay
        {
            Image icon;
            Label label;

            public DragPreview(NameEditor item, Action onExit)
                : base(onExit)
            {
                AddToClassList(StringTable.GetString547());
                AddToClassList(ItemRow.ussClassName);

                Type type = item.Reference?.GetType();
                icon = new Image
                {
                    scaleMode = ScaleMode.ScaleToFit,
                    pickingMode = PickingMode.Ignore,
                    image = MemberIcons.IconForTypeOrMember(type)
                };
                icon.AddToClassList(ItemRow.iconUssClassName);
                Add(icon);

                label = new Label
                {
                    pickingMode = PickingMode.Ignore,
                    text = item.Name
                };
                label.AddToClassList(ItemRow.labelUssClassName);
                Add(label);
            }
        }
    }
}
