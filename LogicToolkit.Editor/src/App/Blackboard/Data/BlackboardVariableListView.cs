/*
 * Shows a blackboard's serialized variable array as an editable, searchable two-column list in the
 * Unity editor. Edits (add, paste, delete, reorder) go through the SerializedProperty array. A
 * watcher on that array calls RefreshItems, which re-reads the items, re-applies the search filter
 * and applies any selection queued by the edit. The SerializedList wrapper maps visible rows to
 * array indices through its sorting, so every method that touches an element converts indices with
 * MapIndex or clears the search first. Type-menu construction, copy/paste through the editor
 * clipboard, drag payloads and a temporary highlight badge for locating a variable by id complete
 * the flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Extensions;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.UIElements;

namespace App.Blackboard.Data
{
    internal partial class BlackboardVariableListView : VisualElement
    {
        private ToolbarSearchField searchField;
        private MultiColumnListView listView;
        private ScrollView scrollView;
        public readonly SerializedProperty SourceProperty;
        private SerializedProperty variablesProperty;
        /// <summary>
        /// Wraps the variables array and is the list's itemsSource; its sorting field holds the
        /// filtered order, or null for array order.
        /// </summary>
        private SerializedList<VariableDrawer> itemsView;
        /// <summary>
        /// Badge added by SelectVariableById; non-null only until RemoveDropIndicator runs, and
        /// BindItem re-attaches it to whichever row shows its ItemIndex.
        /// </summary>
        private TypeBadge highlighted;
        /// <summary>
        /// Array size seen at the last RefreshItems; both bind callbacks skip work while the live
        /// size differs, so stale row indices are never used between an edit and the refresh that
        /// follows it. A value of -1 would disable that check.
        /// </summary>
        private int lastKnownCount;
        private ScrollView panelScrollView;
        /// <summary>
        /// Used only when building drag payloads in SetupDrag, together with OwnerId.
        /// </summary>
        internal BlackboardSource Source = default(BlackboardSource);
        internal UniqueId OwnerId = UniqueId.Empty;
        public readonly bool IsReadOnly;
        /// <summary>
        /// Visible index of a just-added row that needs its name field refreshed and to be scrolled
        /// into view once bound; -1 means none.
        /// </summary>
        private int focusIndex = -1;
        /// <summary>
        /// Index to select after the next RefreshItems; set by AddVariable and PasteVariables
        /// because their rows only exist after the property watcher refreshes the list.
        /// </summary>
        private int pendingSelectIndex = -1;
        /// <summary>
        /// Pending delayed highlight from SelectVariableById; kept so a newer request can pause the
        /// older one.
        /// </summary>
        private IVisualElementScheduledItem focusNewlyCreated;

        /// <summary>
        /// Type menu shared by every instance; built once by BuildMenuAsync and reused afterwards.
        /// </summary>
        static AdvancedMenu menuCache = null;
        public static readonly string PrefixKey = StringTable.GetString49();
        /// <summary>
        /// Each key extends the previous one, so FullKey starts with SessionKey, which starts with
        /// PrefixKey.
        /// </summary>
        public static readonly string SessionKey = string.Concat(PrefixKey, StringTable.GetString50());
        public static readonly string FullKey = string.Concat(SessionKey, StringTable.GetString51());

        public MultiColumnListView ListView => listView;

        public BlackboardVariableListView(SerializedProperty property, bool hideFooterButton, string title, bool isReadOnly = false)
        {
            SourceProperty = property;
            IsReadOnly = isReadOnly;
            StyleSheetLoader.ApplyStyleSheets(this);
            StyleSheetLoader.ApplyStyleSheet(this, StringTable.GetString39());

            // Add serialized variable changed callbacks.
            var variablesContainer = SourceProperty.FindPropertyRelative(LogicToolkit.Blackboard.GetVariablesPropertyName());
            // The variables live in a nested list inside the blackboard's variables field, so the
            // lookup takes two steps.
            variablesProperty = variablesContainer.FindPropertyRelative(
                Internal.IdentifiedList<long, Internal.BlackboardEntry>.Label());
            itemsView = new SerializedList<VariableDrawer>(variablesProperty);
            // Records the starting size so the bind callbacks accept rows from the first build.
            lastKnownCount = itemsView.Property.arraySize;

            VisualElement searchToolbar = new Toolbar();
            searchToolbar.AddToClassList(StringTable.GetString40());
            Add(searchToolbar);

            if (!isReadOnly)
            {
                var addVisualElement = new TextButton
                {
                    tooltip = L10n.Tr(StringTable.GetString41())
                };
                addVisualElement.AddToClassList(StringTable.GetString42());
                addVisualElement.AddToClassList(StringTable.GetString43());
                addVisualElement.RegisterCallback<ClickEvent>(OnClickAddButton);
                searchToolbar.Add(addVisualElement);
            }

            // A null title falls back to the property's localized display name; an empty string
            // shows no title label or spacer.
            if (title == null)
                title = SerializedPropertyExtensions.GetLocalizedDisplayName(SourceProperty);
            if (!string.IsNullOrEmpty(title))
            {
                var titleLabel = new Label();
                titleLabel.AddToClassList(StringTable.GetString44());
                titleLabel.text = title;
                titleLabel.tooltip = property.tooltip;
                searchToolbar.Add(titleLabel);
                searchToolbar.Add(new ToolbarSpacer { flex = true });
            }

            searchField = new ToolbarSearchField();
            searchField.AddToClassList(StringTable.GetString7());
            searchField.RegisterValueChangedCallback(OnSearchChanged);
            searchToolbar.Add(searchField);

            var columns = new Columns
            {
                reorderable = false,
                stretchMode = Columns.StretchMode.GrowAndFill
            };
            // The first column draws the variable row; the second draws the value editor for the
            // same item.
            var variableColumn = new Column
            {
                title = L10n.Tr(StringTable.GetString45()),
                minWidth = 120,
                makeCell = CreateItemCell,
                bindCell = BindItem,
                unbindCell = UnbindItem,
                optional = false
            };
            columns.Add(variableColumn);
            columns.Add(new Column
            {
                title = L10n.Tr(StringTable.GetString46()),
                stretchable = true,
                makeCell = CreateHeaderCell,
                bindCell = BindHeaderItem,
                optional = false
            });

            listView = new MultiColumnListView(columns)
            {
                reorderMode = ListViewReorderMode.Simple,
                reorderable = true,
                showBorder = true,
                virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight
            };
            listView.canStartDrag += args => true;
            listView.setupDragAndDrop += SetupDrag;
            listView.AddToClassList(StringTable.GetString47());
            // The custom controller works on the serialized list so that reordering and removal
            // change the underlying array.
            listView.SetViewController(new SerializedMultiColumnListController<VariableDrawer>(
                                           listView.columns,
                                           listView.sortColumnDescriptions, listView.sortedColumns.ToList()));
            // Clears the header context menu, so column visibility cannot be toggled from it.
            listView.viewController.columnController.headerContextMenuPopulateEvent +=
                (evt, column) => evt.menu.ClearItems();

            listView.itemsSource = itemsView;
            listView.selectionChanged += FocusSelectedItem;
            Add(listView);

            listView.RegisterCallback<MouseCaptureEvent>(OnMouseCaptureOut);
            listView.Rebuild();

            // Calls OnPropertyChanged whenever the variables array changes while attached to a
            // panel; this is what turns serialized edits into a refreshed list.
            var propertyWatcher = new PanelAttachManipulator(variablesProperty, OnPropertyChanged);
            this.AddManipulator(propertyWatcher);

            if (!hideFooterButton && !isReadOnly)
            {
                var footerContainer = new VisualElement
                {
                    style =
                    {
                        flexDirection = FlexDirection.Row,
                        alignSelf = Align.Center
                    }
                };
                Add(footerContainer);

                var footerButton = new Button
                {
                    text = L10n.Tr(StringTable.GetString41())
                };
                footerButton.style.paddingLeft = 8;
                footerButton.style.paddingRight = 8;
                footerButton.style.paddingTop = 4;
                footerButton.style.paddingBottom = 4;
                footerButton.RegisterCallback<ClickEvent>(OnClickAddButton);
                footerContainer.Add(footerButton);
            }

            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            // Registered in the trickle-down phase so any focus change inside the view removes the
            // highlight badge before children handle the event.
            RegisterCallback<FocusInEvent>(OnFocusIn, TrickleDown.TrickleDown);
            scrollView = listView.Q<ScrollView>();
            scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
            scrollView.contentViewport.pickingMode = PickingMode.Position;
            // The viewport must pick by position for the blackboard context menu to receive clicks
            // on empty space below the rows.
            scrollView.contentViewport.AddManipulator(new BlackboardContextMenu(this));
        }

        /// <summary>
        /// Unbinding exceptions are logged rather than thrown so teardown of the surrounding UI can
        /// continue.
        /// </summary>
        public void UnbindView()
        {
            try
            {
                this.Unbind();
            }
            catch (Exception x)
            {
                Debug.LogException(x);
            }
        }

        /// <summary>
        /// Uses the last selected object, finds its visible index in the items source, focuses that
        /// row and scrolls the outer panel so it is visible; it does nothing when the row is not
        /// realized.
        /// </summary>
        void FocusSelectedItem(IEnumerable<object> selection)
        {
            var selectedVariable = selection.LastOrDefault();
            var selectedIndex = listView.itemsSource.IndexOf(selectedVariable);
            if (selectedIndex < 0)
                return;
            var newVariableVisual = listView.GetRootElementForIndex(selectedIndex);
            if (newVariableVisual == null) return;
            newVariableVisual.Focus();
            ScrollIntoView(newVariableVisual.worldBound);
        }

        void OnAttachToPanel(AttachToPanelEvent evt)
        {
            // Looks up the enclosing panel's scroll view, which ScrollIntoView scrolls; attaching
            // also refreshes so the list matches the array.
            panelScrollView = panel.visualTree.Q<ScrollView>(null, StringTable.GetString48());
            RefreshItems();
        }

        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            panelScrollView = null;
        }

        /// <summary>
        /// Resolves the blackboard object behind SourceProperty through reflection and copies the
        /// chosen entries into one clipboard payload.
        /// </summary>
        internal void CopySelected()
        {
            var fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(SourceProperty, out Type _);
            var blackboard = SerializedPropertyExtensions.GetFieldValue<LogicToolkit.Blackboard>(SourceProperty, fieldInfo);
            var variableList = new VariableListData();
            var selectedIndices = listView.selectedIndices.ToList();
            // Sorting keeps the clipboard in on-screen order regardless of the order in which rows
            // were selected.
            selectedIndices.Sort();
            foreach (var selectedIndex in selectedIndices)
            {
                // Selected indices are visible positions; MapIndex converts them to array
                // positions when a search filter is active.
                var itemsIndex = itemsView.MapIndex(selectedIndex);
                var entry = blackboard.GetEntryAt(itemsIndex);
                // Entries without a variable value are left out of the copy.
                if (((Internal.IValueSource<Variable>)entry).GetValue() == null)
                    continue;

                variableList.VariableList.Add(entry);
            }
            ScriptableSingleton<LogicToolkit.Editors.Clipboard>.instance.Copy(variableList);
        }

        internal void CutSelected()
        {
            CopySelected();
            // Copies first, because DeleteSelected changes the selection that CopySelected reads.
            DeleteSelected();
        }

        internal void PasteVariables()
        {
            if (!ScriptableSingleton<LogicToolkit.Editors.Clipboard>.instance.TryGetContext(out VariableListData clipboardData))
                return;

            var variableList = clipboardData?.VariableList;
            if (variableList == null)
                return;

            // Syncs the serialized object so arraySize and existing names are current before
            // appending.
            variablesProperty.serializedObject.Update();

            foreach (var entry in variableList)
            {
                if (((Internal.IValueSource<Variable>)entry).GetValue() == null)
                    continue;

                // Names are re-read every iteration, so entries pasted earlier in the same loop
                // count too; pasting the same name twice gives two distinct names such as a name
                // and its numbered variant from ObjectNames.GetUniqueName.
                var variableNames = GetVariableNames();
                var variableNameCopy = ObjectNames.GetUniqueName(variableNames, entry.GetName());
                var sourceVariable = ((Internal.IValueSource<Variable>)entry).GetValue();
                var variableType = sourceVariable.GetType();
                // A new instance of the same runtime type gets the copied serialized fields, so
                // the pasted variable is a separate object from the clipboard's.
                var variableCopy = Activator.CreateInstance(variableType) as Variable;
                EditorUtility.CopySerializedManagedFieldsOnly(sourceVariable, variableCopy);

                // The post-increment yields the old size, which is the index of the newly added
                // element.
                var index = variablesProperty.arraySize++;
                using (PooledPropertyEditor<VariableDrawer>.Get(variablesProperty.GetArrayElementAtIndex(index),
                           out var newArrayItem))
                {
                    newArrayItem.Variable = variableCopy;
                    newArrayItem.Name = variableNameCopy;
                    // Clears managed-reference data on the new element's ReferenceProperty after
                    // its variable and name are set.
                    ManagedReferenceEditorUtility.ClearSerializedReferences(newArrayItem.ReferenceProperty);
                }
            }

            variablesProperty.serializedObject.ApplyModifiedProperties();
            // Queues selection of the last array element; RefreshItems applies it after the
            // property watcher sees the change.
            pendingSelectIndex = variablesProperty.arraySize - 1;
        }

        internal void DeleteSelected()
        {
            var selectedIndex = listView.selectedIndex;
            if (selectedIndex < 0)
                return; // Only occurs attempting to delete list item when there's no list items.

            // The Deleted event is raised while the element still exists, since removal shifts the
            // array and invalidates the property.
            var item = itemsView[selectedIndex].Property;
            SerializedPropertyEvents.Raise(new SerializedPropertyKey(item), SerializedPropertyEventType.Deleted);
            listView.viewController.RemoveItem(selectedIndex);

            // Selection moves to the previous row. Deleting row 0 of three selects the new row 0
            // (formerly row 1); deleting the only row leaves Count at 0, so the selection is
            // cleared.
            var newIndex = selectedIndex - 1;
            if (newIndex < 0)
                newIndex = 0;
            if (newIndex < itemsView.Count)
            {
                listView.SetSelection(newIndex);
                listView.ScrollToItem(newIndex);
            }
            else
            {
                listView.ClearSelection();
            }
        }

        internal bool HasSelection()
        {
            return HasSelectedItems();
        }

        internal bool ClipboardHasItems()
        {
            return ScriptableSingleton<LogicToolkit.Editors.Clipboard>.instance.HasContextOfType<VariableListData>();
        }

        bool HasSelectedItems()
        {
            var itemCount = listView.selectedIndices.Count();
            return itemCount > 0;
        }

        /// <summary>
        /// Each type item carries its type, icon and tint; ItemType is what ShowTypeMenu later
        /// wraps into a variable type.
        /// </summary>
        static void AddMenuItem(AdvancedMenu menu, string menuName, Type type)
        {
            var menuItem = menu.AddItem<VariableMenuItem>(menuName, type);
            menuItem.ItemType = type;
            menuItem.Icon = MemberIcons.IconForType(type);
            menuItem.Tint = TypeDisplayUtility.GetTypeColor(type);
        }

        static async Task<MenuSearcher> BuildMenuAsync(CancellationToken ct)
        {
            // Waits one frame, observing cancellation, before any menu work happens.
            await Awaitable.NextFrameAsync(ct);
            if (menuCache == null)
            {
                var catalog = await VariableTypeCatalog.GetCatalogAsync();
                var menu = new AdvancedMenu();
                menu.SetRootName(L10n.Tr(StringTable.GetString154()));
                menuCache = menu;
                foreach (var entry in catalog.Entries)
                    AddMenuItem(menuCache, entry.Label, entry.Type);
            }

            // A new searcher is built on each call, but it shares the cached root items.
            return new MenuSearcher(menuCache.RootItem);
        }

        internal void ShowTypeMenu(Rect buttonPosition)
        {
            // The menu window is positioned in screen coordinates, so the world rectangle is
            // converted through the panel.
            buttonPosition = panel.WorldToScreen(buttonPosition);
            // Extra control shown in the menu window; its value is read when an item is chosen,
            // not when the menu opens.
            var variableTypeMenu = new EnumField(VariableType.Single);
            AdvancedMenuWindow.Show(buttonPosition, ct => BuildMenuAsync(ct), menuItem =>
                {
                    var selectedVariableType = (VariableType)variableTypeMenu.value;
                    // VariableMenuItem derives from TypedMenuItem, so it must be tested first or
                    // catalog types would fall into the second branch.
                    if (menuItem is VariableMenuItem variableMenuItem)
                    {
                        var fullTypeName = variableMenuItem.ItemType;
                        var proposedName = menuItem.Path;
                        switch (selectedVariableType)
                        {
                            // List picks wrap the element type in VariableList<> and append a
                            // suffix to the proposed name; every other choice wraps it in
                            // Variable<>.
                            case VariableType.List:
                                fullTypeName = typeof(VariableList<>).MakeGenericType(fullTypeName);
                                proposedName += StringTable.GetString538();
                                break;
                            default:
                                fullTypeName = typeof(Variable<>).MakeGenericType(fullTypeName);
                                break;
                        }

                        AddVariable(fullTypeName, proposedName);
                    }
                    else if (menuItem is TypedMenuItem typedMenuItem)
                    {
                        var variableType = typedMenuItem.ItemType;
                        // Plain typed items are used as-is only when they are already Variable
                        // types; anything else is ignored.
                        if (typeof(Variable).IsAssignableFrom(variableType))
                        {
                            var typeInfo = TypeMenuInfo.Get(variableType);
                            AddVariable(variableType, typeInfo.Name);
                        }
                    }
                }, null, variableTypeMenu, null, Array.Empty<string>()
            );
        }

        void OnClickAddButton(ClickEvent evt)
        {
            var buttonPanel = evt.target as VisualElement;
            ShowTypeMenu(buttonPanel.worldBound);
        }

        /// <summary>
        /// Returns every variable name in array order, skipping ignoredIndex. With four items and
        /// ignoredIndex 1, the result has three names, from elements 0, 2 and 3; an ignoredIndex
        /// outside the array returns all four.
        /// </summary>
        public static string[] GetVariableNames(SerializedProperty itemsProperty, int ignoredIndex = -1)
        {
            var arraySize = itemsProperty.arraySize;
            if (ignoredIndex >= 0 && ignoredIndex < arraySize)
                arraySize--;
            var variableNames = new string[arraySize];
            for (int i = 0, index = 0; i < itemsProperty.arraySize; i++)
            {
                if (i == ignoredIndex)
                    continue;
                var current = itemsProperty.GetArrayElementAtIndex(i);
                variableNames[index] = VariableDrawer.GetName(current);
                index++;
            }

            return variableNames;
        }

        public string[] GetVariableNames(int ignoredIndex = -1)
        {
            return GetVariableNames(variablesProperty, ignoredIndex);
        }

        void AddVariable(Type fullTypeName, string proposedName)
        {
            // The search is cleared first so the new row is visible and visible indices equal
            // array indices, which focusIndex relies on in BindItem.
            ClearSearch();
            variablesProperty.serializedObject.Update();
            var variableNames = GetVariableNames();
            // An existing name gets a unique variant, so the new variable never duplicates a name
            // already in the list.
            proposedName = ObjectNames.GetUniqueName(variableNames, proposedName);

            var index = variablesProperty.arraySize++;
            using (PooledPropertyEditor<VariableDrawer>.Get(variablesProperty.GetArrayElementAtIndex(index),
                       out var current))
            {
                current.Variable = Activator.CreateInstance(fullTypeName) as Variable;
                current.Name = proposedName;
            }

            variablesProperty.serializedObject.ApplyModifiedProperties();

            // focusIndex drives the name-field refresh and scrolling in BindItem;
            // pendingSelectIndex drives the selection in RefreshItems.
            focusIndex = index;
            pendingSelectIndex = index;
            listView.Focus();
        }

        void ClearSearch()
        {
            if (!string.IsNullOrEmpty(searchField.value))
            {
                // Setting without notify avoids OnSearchChanged, so the filter is re-applied
                // exactly once by the next line.
                searchField.SetValueWithoutNotify(StringTable.GetString0());
                ApplySearchFilter(StringTable.GetString0());
            }
        }

        public void SelectItem(int index)
        {
            // An index that is already selected is left alone, so right-clicking inside a
            // multi-selection keeps the other rows selected.
            if (listView.selectedIndices.Contains(index))
                return;
            listView.SetSelection(index);
        }

        void RefreshItems()
        {
            // lastKnownCount is updated right after the refresh so the bind callbacks accept rows
            // again before the filter triggers a rebuild.
            itemsView.Refresh();
            lastKnownCount = itemsView.Property.arraySize;
            ApplySearchFilter(searchField.value);

            if (pendingSelectIndex == -1)
                return;

            listView.SetSelection(pendingSelectIndex);
            listView.ScrollToItem(pendingSelectIndex);
            pendingSelectIndex = -1;
        }

        /// <summary>
        /// Builds a visible-to-array index order from space-separated, lowercased terms. Every term
        /// must occur in a name's compared form. Names whose compared form starts with the first
        /// term come first, then the other matches, each group in array order. For a search of
        /// "sp", a name starting with "sp" lands in the first group and one that only contains it
        /// in the second. Names missing any term are hidden.
        /// </summary>
        void ApplySearchFilter(string searchString)
        {
            List<int> newSorting = null;

            if (!string.IsNullOrEmpty(searchString))
            {
                // Leading or repeated spaces produce empty terms, which every name contains and
                // starts with; a leading space therefore puts every match in the first group.
                string[] searchTerms = searchString.ToLower().Split(' ');
                var exactMatches = new List<int>();
                var containingMatches = new List<int>();

                for (int index = 0; index < variablesProperty.arraySize; index++)
                {
                    var name = VariableDrawer.GetName(variablesProperty.GetArrayElementAtIndex(index));
                    var nameCompare = name.ToLower().Replace(StringTable.GetString3(), string.Empty);
                    bool isContains = true;
                    bool isStartsWith = false;
                    for (int termIndex = 0; termIndex < searchTerms.Length; ++termIndex)
                    {
                        var searchTerm = searchTerms[termIndex];
                        if (nameCompare.Contains(searchTerm))
                        {
                            if (termIndex == 0 && nameCompare.StartsWith(searchTerm, StringComparison.Ordinal)) isStartsWith = true;
                        }
                        else
                        {
                            isContains = false;
                            break;
                        }
                    }

                    if (isContains)
                    {
                        if (isStartsWith)
                        {
                            exactMatches.Add(index);
                        }
                        else
                        {
                            containingMatches.Add(index);
                        }
                    }
                }
                exactMatches.AddRange(containingMatches);
                newSorting = exactMatches;
            }

            // A null sorting shows all items in array order.
            itemsView.sorting = newSorting;

            // Reordering is allowed only without a filter, since dragging filtered rows would not
            // match array positions.
            if (itemsView.sorting != null)
                listView.reorderable = false;
            else
                listView.reorderable = true;

            listView.Rebuild();
        }

        VisualElement CreateItemCell()
        {
            var itemViewBindable = new VariableRowElement(this);
            return itemViewBindable;
        }

        /// <summary>
        /// Updates the controls bound to our blackboard variable fields.
        /// </summary>
        void BindItem(VisualElement itemElement, int visibleIndex)
        {
            // Skips binding while the array size differs from the last refresh; the refresh
            // triggered by the property watcher rebuilds the list and binds again.
            if (lastKnownCount != -1
                && itemsView.Property.arraySize != lastKnownCount)
                return;

            var itemIndex = itemsView.MapIndex(visibleIndex);
            var item = itemsView[visibleIndex];

            var row = itemElement as VariableRowElement;
            // Index is the visible row and listIndex the array element; the two differ only while
            // a search filter is active.
            row.Index = visibleIndex;
            row.listIndex = itemIndex;
            row.Bind(item);
            if (focusIndex != -1 && focusIndex == visibleIndex)
            {
                // The just-added row is scrolled only after its layout is known, through a
                // one-shot geometry callback.
                row.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                row.schedule.Execute(() => row.RefreshNameField());
                focusIndex = -1;
            }

            // When the highlighted item's row is bound, which may happen after DoHighlight ran,
            // the badge follows the new row element.
            if (highlighted != null && highlighted.ItemIndex == itemIndex)
            {
                highlighted.SetPingTarget(row);
            }
        }

        void UnbindItem(VisualElement searchItem, int index)
        {
            var row = searchItem as VariableRowElement;
            // Recycled rows must not keep the badge, or it would follow an element now showing
            // another item.
            if (highlighted != null && highlighted.GetPingTarget() == row)
                highlighted.SetPingTarget(null);
        }

        /// <summary>
        /// Scrolls the outer panel by the least amount that makes the rectangle visible. With a
        /// viewport 300 high and a rectangle ending at 340 in viewport space, the offset grows by
        /// 40; a rectangle starting at -20 reduces it by 20.
        /// </summary>
        void ScrollIntoView(Rect worldBound)
        {
            if (panelScrollView == null)
                return;
            var contentViewport = panelScrollView.contentViewport;
            var viewport = contentViewport.layout;
            worldBound = contentViewport.WorldToLocal(worldBound);
            var pos = panelScrollView.scrollOffset;
            if (worldBound.yMin < 0)
                pos.y += worldBound.yMin;
            else if (worldBound.yMax > viewport.height)
                pos.y += worldBound.yMax - viewport.height;
            panelScrollView.scrollOffset = pos;
        }

        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            var element = evt.target as VisualElement;
            // The callback runs only for the first geometry change of the row.
            element.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            // Delayed by 100 ms so layout can settle before the list and the outer panel are
            // scrolled to the row.
            schedule.Execute(() =>
            {
                var row = element as VariableRowElement;
                listView.ScrollToItem(row.Index);
                if (panelScrollView != null)
                    ScrollIntoView(element.worldBound);
            }).ExecuteLater(100);
        }

        VisualElement CreateHeaderCell()
        {
            var valueElement = new VariableValueElement();
            // Button 1 is the right mouse button; the row is selected before the context menu
            // opens, and trickle-down runs this before the value element's children handle the
            // event.
            valueElement.RegisterCallback<MouseDownEvent>(evt =>
            {
                if (evt.button == 1)
                    SelectItem((int)valueElement.userData);
            }, TrickleDown.TrickleDown);
            // Stops context-menu events here, so the list's own context menu does not open over
            // value editors.
            valueElement.AddManipulator(new ContextualMenuManipulator(evt => evt.StopPropagation()));
            return valueElement;
        }

        void BindHeaderItem(VisualElement element, int visibleIndex)
        {
            if (lastKnownCount != -1
                && itemsView.Property.arraySize != lastKnownCount)
                return;

            var item = itemsView[visibleIndex];
            var valueElement = element as VariableValueElement;
            // userData stores the visible index that the right-click handler passes to SelectItem.
            valueElement.userData = visibleIndex;
            valueElement.Rebuild(item);
        }

        void OnFocusIn(FocusInEvent evt)
        {
            RemoveDropIndicator();
        }

        void RemoveDropIndicator()
        {
            if (highlighted != null)
            {
                highlighted.RemoveFromHierarchy();
                highlighted = null;
            }
        }

        /// <summary>
        /// Finds the variable with the given id and, after a delay, adds a badge over its row and
        /// scrolls to it. Any earlier badge or pending highlight is dropped first, and the search
        /// is cleared so the found index is also the visible index. An unknown id does nothing.
        /// </summary>
        public void SelectVariableById(long guid)
        {
            RemoveDropIndicator();
            if (focusNewlyCreated != null)
            {
                focusNewlyCreated.Pause();
                focusNewlyCreated = null;
            }

            ClearSearch();
            int index = -1;
            VariableDrawer searchItem = null;
            for (var i = 0; i < itemsView.GetItemCount(); ++i)
            {
                var item = itemsView.GetItemAt(i);
                if (item.Id != guid) continue;
                index = i;
                searchItem = item;
                break;
            }

            if (index < 0)
                return;

            focusNewlyCreated = schedule.Execute(DoHighlight);
            // The highlight runs at least 100 ms later, after the cleared search has been applied
            // to the list.
            focusNewlyCreated.ExecuteLater(100); // A minimum delay, it could be longer.

            void DoHighlight()
            {
                if (focusNewlyCreated != null)
                {
                    focusNewlyCreated.Pause();
                    focusNewlyCreated = null;
                }

                // The badge removes itself through RemoveDropIndicator when its callback fires.
                highlighted = new TypeBadge(searchItem, () => RemoveDropIndicator()) { ItemIndex = index };
                scrollView.contentContainer.Add(highlighted);

                // For item 0 in a list of more than two, the list first scrolls to item 1, then to
                // item 0.
                if (index == 0 && itemsView.Count > 2)
                {
                    listView.ScrollToItem(1);
                }

                listView.ScrollToItem(index);
                // The row may not be realized yet; in that case BindItem attaches the badge when
                // the row is bound.
                var bindableItem = listView.GetRootElementForIndex(index);
                var element = bindableItem?.Q<VariableRowElement>();
                if (element != null)
                {
                    highlighted.SetPingTarget(element);
                }
            }
        }

        void OnSearchChanged(ChangeEvent<string> evt) => ApplySearchFilter(evt.newValue);

        /// <summary>
        /// Builds the drag payload from the first selected id, which is used directly as the row
        /// index.
        /// </summary>
        StartDragArgs SetupDrag(SetupDragAndDropArgs args)
        {
            // Get the corresponding variable.
            int firstSelectedIndex = args.selectedIds.FirstOrDefault();
            var item = itemsView[firstSelectedIndex];

            // Populate drag event payload.
            var dragArgs = args.startDragArgs;
            // The payload carries the serialized object owning the list, the variable's id and
            // value type, plus Source and OwnerId.
            var targetObject = item.Property.serializedObject.targetObject; // I.e. blackboard.
            long variableGuid = item.Id;
            Type variableType = item.Variable.GetValueType();
            DragPayload.Create(ref dragArgs, targetObject, default(VariableSource), Source, OwnerId, variableGuid, variableType);
            return dragArgs;
        }

        /// <summary>
        /// Workaround to release the mouse and allow initiating a new capture if the ListView itself is receiving a capture
        /// event while it is being dragged.
        /// </summary>
        void OnMouseCaptureOut(MouseCaptureEvent evt)
        {
            // The mouse is released only when this list is both the list being dragged and the
            // current mouse capturer; otherwise capture is left unchanged.
            var mouseCapturingListView = DragDropHelper.GetDraggedListView();
            var capturingElement = (evt.target as VisualElement).panel.GetCapturingElement(PointerId.mousePointerId);
            if (listView == mouseCapturingListView && listView == capturingElement)
                MouseCaptureController.ReleaseMouse(listView);
        }

        void OnPropertyChanged(SerializedProperty property)
        {
            RefreshItems();
        }

        class VariableMenuItem : TypedMenuItem
        {
        }

        static class LocalizedStrings
        {
            public static readonly string LocalizedLabel;
            public static readonly string LocalizedTooltip;
            public static readonly string MovedFromTypeName;

            /// <summary>
            /// Resolves the localized strings once. MovedFromTypeName is the MovedFromAttribute
            /// full name cut before the last occurrence of a separator string, or the full name
            /// when that string does not occur.
            /// </summary>
            static LocalizedStrings()
            {
                LocalizedLabel = L10n.Tr(StringTable.GetString534());
                LocalizedTooltip = L10n.Tr(StringTable.GetString535());
                MovedFromTypeName = typeof(MovedFromAttribute).FullName;
                int index = MovedFromTypeName.LastIndexOf(StringTable.GetString536(), StringComparison.Ordinal);
                if (index >= 0)
                    MovedFromTypeName = MovedFromTypeName.Substring(0, index);
            }
        }
    }
}
