/*
 * An editable list view over a serialized list of named items, where each row shows an editable
 * name label and its own list of parameter types. New items get a fresh id, a unique default name
 * and an empty type list, and edited names pass through MakeUniqueName to stay distinct.
 * TryRevealItem finds an item by id, opens the foldout header if needed, scrolls its row into view
 * and shows a preview popup over it; focus entering the view closes that popup. A row starts a
 * drag of the item's owner object and id once the pointer moves past a small threshold.
 */
using UnityEditor;
using LogicToolkit;
using System;
using Connectors;
using UnityEditor.UIElements;
using UnityEngine.UIElements;
namespace PropertyDrawers;
using UnityEngine;
using UnityEngine.Pool;
using Controls;
using Localization;
using Reflection;
using Object = UnityEngine.Object;

internal partial class DataItemListView : SerializedListBase<BlackboardLinkDrawer>
{
    /// <summary>
    /// Passed on as the asset of the drag payload when a row is dragged.
    /// </summary>
    private Core.IControllerHost graphAsset;
    /// <summary>
    /// At most one popup exists at a time; BindItem re-targets it when its row is rebound.
    /// </summary>
    private ItemPreviewPopup previewPopup;

    public DataItemListView(SerializedProperty property, Core.IControllerHost asset, string title) : base(property.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Internal.FunctionDefinition>.Label()))
    {
        StyleSheetLoader.ApplyStyleSheets(this);
        graphAsset = asset;
        if (!string.IsNullOrEmpty(title))
        {
            listView.showFoldoutHeader = true;
            listView.headerTitle = title;
        }
        listView.reorderable = true;
        listView.reorderMode = ListViewReorderMode.Animated;
        listView.showAddRemoveFooter = true;
        // Row heights differ because each row holds its own type list.
        listView.virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;
        listView.showBorder = true;
        listView.style.maxHeight = new StyleLength(StyleKeyword.Auto);
        // Trickle-down registration lets focus entering any child, including row labels, close the
        // preview popup.
        RegisterCallback<FocusInEvent>(OnFocusIn, TrickleDown.TrickleDown);
    }

    protected override void OnItemAdded(BlackboardLinkDrawer property)
    {
        string name = StringTable.GetString109();
        // Passing null excludes nothing, so the default name is made unique against every current
        // name.
        string[] existingNames = GetItemNamesExcluding(null);
        name = ObjectNames.GetUniqueName(existingNames, name);
        property.LinkId = UniqueId.NewId();
        property.Name = name;
        SerializedProperty typesProperty = property.SourceProperty.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.ParameterType>.Label());
        // Cleared so the new item starts with no parameter types.
        typesProperty.ClearArray();
    }

    protected override void OnItemChanged(int index)
    {
        VisualElement element = listView.GetRootElementForIndex(index);
        // A row scrolled out of view has no element, and nothing is bound for it.
        if (element == null)
            return;
        // The root may be the row itself or a wrapper around it, so both are tried.
        ItemRow row = element as ItemRow ?? element.Q<ItemRow>();
        row.Unbind();
    }

    protected override VisualElement MakeItem() => new ItemRow(this);

    protected override void BindItem(VisualElement element, int index)
    {
        BlackboardLinkDrawer item = GetItems()[index];
        ItemRow row = element as ItemRow;
        row.rowIndex = index;
        row.BindItem(item);
        // rowIndex is the view index, while the popup stores the mapped item index, so MapIndex is
        // applied before the comparison.
        int itemIndex = GetItems().MapIndex(index);
        if (previewPopup is not null && previewPopup.itemIndex == itemIndex)
        {
            previewPopup.SetPingTarget(row);
        }
    }

    protected override void OnItemFocused(VisualElement element, int index)
    {
        ItemRefreshContext context = new ItemRefreshContext()
        {
            row = element as ItemRow
        };
        // Name editing starts on a later scheduler tick rather than inside the focus callback.
        context.row.schedule.Execute(new Action(context.RefreshItemName));
    }

    protected override void UnbindItem(VisualElement element, int index) => (element as ItemRow).Unbind();

    /// <summary>
    /// Items are skipped by reference. E.g. three items with one excluded give a two-entry array.
    /// </summary>
    public string[] GetItemNamesExcluding(BlackboardLinkDrawer excluded = null)
    {
        SerializedList<BlackboardLinkDrawer> items = GetItems();
        int count = items.GetItemCount();
        if (excluded != null)
        {
            count--;
        }
        string[] names = new string[count];
        int nameIndex = 0;
        for (int itemIndex = 0; itemIndex < items.GetItemCount(); itemIndex++)
        {
            BlackboardLinkDrawer item = items.GetItemAt(itemIndex);
            if (item == excluded)
            {
                continue;
            }
            names[nameIndex] = item.Name;
            nameIndex++;
        }
        return names;
    }

    private void ClosePreviewPopup()
    {
        if (previewPopup is not null)
        {
            previewPopup.RemoveFromHierarchy();
            previewPopup = null;
        }
    }

    private void OnFocusIn(FocusInEvent evt) => ClosePreviewPopup();

    /// <summary>
    /// Returns false when no item has the id. If a collapsed foldout header exists, the preview
    /// waits for its change event and then an editor delayCall before it is shown; otherwise it is
    /// shown at once.
    /// </summary>
    public bool TryRevealItem(UniqueId id)
    {
        HeaderExpandContext context = new HeaderExpandContext();
        context.owner = this;
        ClosePreviewPopup();
        SerializedList<BlackboardLinkDrawer> items = GetItems();
        context.index = -1;
        for (int itemIndex = 0; itemIndex < items.GetItemCount(); itemIndex++)
        {
            BlackboardLinkDrawer item = items.GetItemAt(itemIndex);
            if (item.LinkId != id)
            {
                continue;
            }
            context.index = itemIndex;
            break;
        }
        if (context.index == -1)
        {
            return false;
        }
        Foldout foldout = listView.Q<Foldout>(null, BaseListView.foldoutHeaderUssClassName);
        if (foldout is not null && !foldout.value)
        {
            foldout.RegisterCallbackOnce<ChangeEvent<bool>>(context.OnFoldoutChanged, TrickleDown.NoTrickleDown);
            foldout.value = true;
        }
        else
        {
            ShowPreviewAt(context.index);
        }
        return true;
    }

    /// <summary>
    /// Scrolls the list to the item. If the row element exists, the inner scroll view is also
    /// scrolled to it, after the first geometry change if the row has no layout yet (NaN height).
    /// </summary>
    private void ShowPreviewAt(int index)
    {
        ScrollToItemContext context = new ScrollToItemContext();
        context.owner = this;
        BlackboardLinkDrawer item = GetItems().GetItemAt(index);
        listView.ScrollToItem(index);
        VisualElement element = listView.GetRootElementForIndex(index);
        context.row = element?.Q<ItemRow>();
        context.scrollView = listView.GetFirstOfType<ScrollView>();
        if (context.row is not null && context.scrollView is not null)
        {
            if (float.IsNaN(context.row.layout.height))
            {
                context.row.RegisterCallbackOnce<GeometryChangedEvent>(context.OnGeometryChanged, TrickleDown.NoTrickleDown);
            }
            else
            {
                context.scrollView.ScrollTo(context.row);
            }
        }
        ScrollView contentScrollView = listView.Q<ScrollView>();
        DataItemListView view = this;
        // The popup's close callback clears previewPopup through ClosePreviewPopup.
        ItemPreviewPopup popup = new ItemPreviewPopup(item, context.ShowPopupAfterLayout);
        // The ping target is null when no row element was found for the index.
        popup.SetPingTarget(context.row);
        popup.itemIndex = index;
        view.previewPopup = popup;
        // previewPopup is assigned first, so the new popup is the one added to the content
        // container.
        contentScrollView.contentContainer.Add(previewPopup);
    }

    internal partial class ItemRow : BindableElement
    {
        /// <summary>
        /// A row is bound to one item at a time: BindItem replaces the previous type list, and
        /// Unbind clears both the binding and the type list so a recycled row carries nothing over.
        /// </summary>
        private DataItemListView owner;
        private EditableLabel nameLabel;
        private BlackboardLinkDrawer boundItem;
        private SerializableTypeListView typeList;
        internal int rowIndex;

        public BlackboardLinkDrawer BoundItem()
        {
            return boundItem;
        } public ItemRow(DataItemListView listOwner)
        {
            base.focusable = true;
            owner = listOwner;
            nameLabel = new EditableLabel()
            {
                bindingPath = Internal.FunctionDefinition.GetNameKey(),
                style =
                {
                    flexGrow = 1
                }
            };
            // Edited names are transformed through MakeUniqueName.
            nameLabel.ValueTransform = MakeUniqueName;
            nameLabel.SetFocusSource(this);
            Add(nameLabel);
            // The drag manipulator sits on the label, so presses on the name drive both selection
            // and dragging.
            nameLabel.AddManipulator(new ItemDragManipulator(this));
        }

        public void BindItem(BlackboardLinkDrawer item)
        {
            boundItem = item;
            this.BindProperty(item.Property);
            // A rebound row drops the type list built for its previous item before building one
            // for the new item.
            if (typeList is not null)
            {
                typeList.RemoveFromHierarchy();
                typeList = null;
            }
            SerializedProperty typesProperty = item.SourceProperty.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.ParameterType>.Label());
            typeList = new SerializableTypeListView(typesProperty);
            // Type list edits call MarkSuppressRefresh on the owning list view.
            typeList.AddChangedListener(new Action(OnTypeListChanged));
            typeList.AddToClassList(StringTable.GetString546());
            Add(typeList);
        }

        public void Unbind()
        {
            if (boundItem is not null)
            {
                boundItem = null;
                UnityEditor.UIElements.BindingExtensions.Unbind(this);
            }
            if (typeList is not null)
            {
                typeList.RemoveFromHierarchy();
                typeList = null;
            }
        }

        public void RefreshName()
        {
            nameLabel.BeginEdit();
        }

        /// <summary>
        /// The row's own item is excluded, so keeping its current name does not count as a clash.
        /// </summary>
        private string MakeUniqueName(string name)
        {
            string[] existingNames = owner.GetItemNamesExcluding(boundItem);
            return ObjectNames.GetUniqueName(existingNames, name);
        }

        private void OnTypeListChanged()
        {
            owner.MarkSuppressRefresh();
        }

        internal partial class ItemDragManipulator : MouseCaptureManipulator
        {
            /// <summary>
            /// Distance, in local mouse position units, the pointer must move after a press before
            /// a drag starts; the static constructor sets it to 6.
            /// </summary>
            private static readonly float dragThreshold;
            private readonly ItemRow row;
            private Vector2 mouseDownPosition;

            public ItemDragManipulator(ItemRow itemRow)
            {
                row = itemRow;
                activators.Add(new ManipulatorActivationFilter
                {
                    button = MouseButton.LeftMouse
                });
            }

            protected override void RegisterCallbacksOnTarget()
            {
                base.RegisterCallbacksOnTarget();
                base.target.RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.NoTrickleDown);
            }

            protected override void UnregisterCallbacksFromTarget()
            {
                base.UnregisterCallbacksFromTarget();
                base.target.UnregisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.NoTrickleDown);
            }

            private void OnPointerDown(PointerDownEvent evt)
            {
                if (!evt.isPrimary)
                {
                    return;
                }
                if (evt.button != (int)MouseButton.LeftMouse)
                {
                    return;
                }
                if (evt.pointerType != UnityEngine.UIElements.PointerType.mouse)
                {
                    return;
                }
                // Stops only primary left-button mouse pointer-down events; other pointers and
                // buttons pass through untouched.
                evt.StopPropagation();
            }

            protected override void OnMouseDown(MouseDownEvent evt)
            {
                mouseDownPosition = evt.localMousePosition;
                BaseVerticalCollectionView collectionView = row.owner.listView;
                // The pressed row gets the selected style at once, while the list's selection
                // itself is only set in OnMouseUp.
                if (collectionView.selectedIndex != row.rowIndex)
                {
                    VisualElement selectedElement = collectionView.GetRootElementForIndex(collectionView.selectedIndex);
                    selectedElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, false);
                    VisualElement rowElement = collectionView.GetRootElementForIndex(row.rowIndex);
                    rowElement?.EnableInClassList(BaseVerticalCollectionView.itemSelectedVariantUssClassName, true);
                }
                evt.StopPropagation();
            }

            protected override void OnMouseMove(MouseMoveEvent evt)
            {
                // E.g. a move from (0,0) to (5,4) is about 6.4 and starts a drag; (3,4) is exactly
                // 5 and does not.
                if (Vector2.Distance(mouseDownPosition, evt.localMousePosition) > dragThreshold)
                {
                    BlackboardLinkDrawer item = row.boundItem;
                    Object owner = item.Property.serializedObject.targetObject;
                    UniqueId id = item.LinkId;
                    // The payload pairs the serialized object that owns the item with the item's
                    // id, sent together with the list's asset.
                    Internal.OwnerIdKey target = new(owner, id);
                    Core.IControllerHost asset = row.owner.graphAsset;
                    DragAndDrop.PrepareStartDrag();
                    DragDropContext.SetData(asset, target);
                    DragAndDrop.StartDrag(item.Name);
                    // Capture ends once the drag has started.
                    EndCapture();
                }
                evt.StopPropagation();
            }

            protected override void OnMouseUp(MouseUpEvent evt)
            {
                base.OnMouseUp(evt);
                row.owner.listView.SetSelection(row.rowIndex);
            }

            static ItemDragManipulator() => dragThreshold = 6f;
        }
    }

    private partial class ItemPreviewPopup : PingOverlay
    {
        /// <summary>
        /// The label ignores picking, so the popup's text does not take pointer events.
        /// </summary>
        private Label label;
        /// <summary>
        /// Mapped item index that BindItem compares against to re-target the popup.
        /// </summary>
        internal int itemIndex;

        public ItemPreviewPopup(BlackboardLinkDrawer item, Action onClose) : base(onClose)
        {
            AddToClassList(StringTable.GetString547());
            label = new Label
            {
                pickingMode = PickingMode.Ignore,
                text = item.Name
            };
            base.Add(label);
        }
    }

    private sealed partial class HeaderExpandContext
    {
        /// <summary>
        /// Carries the item index across the foldout's change event; delayCall then shows the
        /// preview on a later editor update.
        /// </summary>
        internal DataItemListView owner;
        internal int index;

        internal void OnFoldoutChanged(ChangeEvent<bool> evt) => EditorApplication.delayCall += ExpandItem;

        internal void ExpandItem() => owner.ShowPreviewAt(index);
    }

    private sealed partial class ScrollToItemContext
    {
        /// <summary>
        /// Holds the row and scroll view for the deferred scroll.
        /// </summary>
        internal DataItemListView owner;
        internal ItemRow row;
        internal ScrollView scrollView;

        internal void OnGeometryChanged(GeometryChangedEvent evt)
        {
            scrollView.ScrollTo(row);
        }

        /// <summary>
        /// Used as the popup's close callback: it removes the popup and clears previewPopup.
        /// </summary>
        internal void ShowPopupAfterLayout() => owner.ClosePreviewPopup();
    }

    private sealed partial class ItemRefreshContext
    {
        internal ItemRow row;

        internal void RefreshItemName() => row.RefreshName();
    }
}
