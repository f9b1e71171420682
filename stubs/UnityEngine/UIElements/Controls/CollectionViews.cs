// Stand-in for Unity's UIElements collection views (BaseVerticalCollectionView, BaseListView, ListView, MultiColumnListView, BaseTreeView,
// TreeView) and their controllers. There is no virtualization: every item gets a row, made with makeItem and bound with bindItem when
// itemsSource is set or Rebuild/RefreshItems is called (rows are unbound and destroyed first). Selection is kept by index and id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum SelectionType
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public enum AlternatingRowBackground
    {
        None = 0,
        ContentOnly = 1,
        All = 2
    }

    public enum CollectionVirtualizationMethod
    {
        FixedHeight = 0,
        DynamicHeight = 1
    }

    public enum ListViewReorderMode
    {
        Simple = 0,
        Animated = 1
    }

    public enum BindingSourceSelectionMode
    {
        Manual = 0,
        AutoAssign = 1
    }

    public enum DragVisualMode
    {
        None = 0,
        Copy = 1,
        Move = 2,
        Rejected = 3
    }

    public readonly struct CanStartDragArgs
    {
        public readonly VisualElement draggedElement;
        public readonly int id;
        public readonly IEnumerable<int> selectedIds;

        internal CanStartDragArgs(VisualElement draggedElement, int id, IEnumerable<int> selectedIds)
        {
            this.draggedElement = draggedElement;
            this.id = id;
            this.selectedIds = selectedIds;
        }
    }

    public struct StartDragArgs
    {
        Dictionary<string, object> m_GenericData;
        List<Object> m_UnityObjectReferences;

        public StartDragArgs(string title, DragVisualMode visualMode)
        {
            this.title = title;
            this.visualMode = visualMode;
            m_GenericData = null;
            m_UnityObjectReferences = null;
        }

        public string title { get; }
        public DragVisualMode visualMode { get; }

        /// <summary>The data set with SetGenericData (the editor stand-in hands it to DragAndDrop).</summary>
        public IReadOnlyDictionary<string, object> genericData => m_GenericData ?? new Dictionary<string, object>();
        public IEnumerable<Object> unityObjectReferences => m_UnityObjectReferences ?? new List<Object>();

        public void SetGenericData(string key, object data)
        {
            m_GenericData ??= new Dictionary<string, object>();
            m_GenericData[key] = data;
        }

        public void SetUnityObjectReferences(IEnumerable<Object> references)
        {
            m_UnityObjectReferences = references?.ToList();
        }
    }

    public readonly struct SetupDragAndDropArgs
    {
        public readonly VisualElement draggedElement;
        public readonly IEnumerable<int> selectedIds;
        public readonly StartDragArgs startDragArgs;

        internal SetupDragAndDropArgs(VisualElement draggedElement, IEnumerable<int> selectedIds, StartDragArgs startDragArgs)
        {
            this.draggedElement = draggedElement;
            this.selectedIds = selectedIds;
            this.startDragArgs = startDragArgs;
        }
    }

    // ---------------------------------------------------------------- controllers

    public abstract class CollectionViewController : IDisposable
    {
        IList m_ItemsSource;

        public event Action itemsSourceChanged;
        public event Action<int, int> itemIndexChanged;

        protected BaseVerticalCollectionView view { get; private set; }

        public virtual IList itemsSource
        {
            get => m_ItemsSource;
            set
            {
                if (m_ItemsSource == value)
                    return;
                m_ItemsSource = value;
                if (view != null && view.GetProperty(BaseVerticalCollectionView.internalBindingKey) == null)
                    view.RefreshItems();
                RaiseItemsSourceChanged();
            }
        }

        protected void SetItemsSourceWithoutNotify(IList source) => m_ItemsSource = source;

        public void SetView(BaseVerticalCollectionView collectionView)
        {
            view = collectionView;
            PrepareView();
        }

        protected virtual void PrepareView() { }

        public virtual void Dispose()
        {
            itemsSourceChanged = null;
            itemIndexChanged = null;
            view = null;
        }

        public virtual int GetItemsCount() => m_ItemsSource?.Count ?? 0;
        internal virtual int GetItemsMinCount() => GetItemsCount();
        public virtual int GetIndexForId(int id) => id;
        public virtual int GetIdForIndex(int index) => index;

        public virtual object GetItemForIndex(int index)
        {
            if (m_ItemsSource == null || index < 0 || index >= m_ItemsSource.Count)
                return null;
            return m_ItemsSource[index];
        }

        public virtual object GetItemForId(int id) => GetItemForIndex(GetIndexForId(id));

        protected internal abstract VisualElement MakeItem();
        protected internal abstract void BindItem(VisualElement element, int index);
        protected internal abstract void UnbindItem(VisualElement element, int index);
        protected internal abstract void DestroyItem(VisualElement element);

        protected void RaiseItemsSourceChanged() => itemsSourceChanged?.Invoke();

        protected void RaiseItemIndexChanged(int srcIndex, int dstIndex)
        {
            itemIndexChanged?.Invoke(srcIndex, dstIndex);
            view?.RefreshItems();
        }
    }

    public abstract class BaseListViewController : CollectionViewController
    {
        public event Action itemsSourceSizeChanged;
        public event Action<IEnumerable<int>> itemsAdded;
        public event Action<IEnumerable<int>> itemsRemoved;

        protected BaseListView baseListView => view as BaseListView;

        public virtual bool NeedsDragHandle(int index) => baseListView != null && baseListView.reorderable && baseListView.reorderMode == ListViewReorderMode.Animated;

        /// <summary>Adds itemsCount default items at the end of the source (a list or array is grown).</summary>
        public virtual void AddItems(int itemCount)
        {
            var start = GetItemsCount();
            var indices = new List<int>();
            for (int i = 0; i < itemCount; i++)
                indices.Add(start + i);
            var source = itemsSource;
            if (source == null)
            {
                source = new List<object>();
                SetItemsSourceWithoutNotify(source);
            }
            if (source.IsFixedSize)
            {
                var elementType = source.GetType().GetElementType() ?? typeof(object);
                var grown = Array.CreateInstance(elementType, source.Count + itemCount);
                for (int i = 0; i < source.Count; i++)
                    grown.SetValue(source[i], i);
                SetItemsSourceWithoutNotify(grown);
            }
            else
            {
                var elementType = ItemType(source);
                for (int i = 0; i < itemCount; i++)
                    source.Add(elementType.IsValueType ? Activator.CreateInstance(elementType) : null);
            }
            RaiseItemsAdded(indices);
            RaiseOnSizeChanged();
        }

        static Type ItemType(IList list)
        {
            var t = list.GetType();
            if (t.IsArray)
                return t.GetElementType();
            foreach (var i in t.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                    return i.GetGenericArguments()[0];
            return typeof(object);
        }

        public virtual void Move(int index, int newIndex)
        {
            if (itemsSource == null || index == newIndex)
                return;
            var item = itemsSource[index];
            if (itemsSource.IsFixedSize)
            {
                if (index < newIndex)
                    for (int i = index; i < newIndex; i++)
                        itemsSource[i] = itemsSource[i + 1];
                else
                    for (int i = index; i > newIndex; i--)
                        itemsSource[i] = itemsSource[i - 1];
                itemsSource[newIndex] = item;
            }
            else
            {
                itemsSource.RemoveAt(index);
                itemsSource.Insert(newIndex, item);
            }
            RaiseItemIndexChanged(index, newIndex);
        }

        public virtual void RemoveItem(int index)
        {
            RemoveItems(new List<int> { index });
        }

        public virtual void RemoveItems(List<int> indices)
        {
            if (itemsSource == null || indices == null)
                return;
            indices.Sort();
            if (itemsSource.IsFixedSize)
            {
                var elementType = itemsSource.GetType().GetElementType() ?? typeof(object);
                var kept = new List<object>();
                for (int i = 0; i < itemsSource.Count; i++)
                    if (!indices.Contains(i))
                        kept.Add(itemsSource[i]);
                var shrunk = Array.CreateInstance(elementType, kept.Count);
                for (int i = 0; i < kept.Count; i++)
                    shrunk.SetValue(kept[i], i);
                SetItemsSourceWithoutNotify(shrunk);
            }
            else
            {
                for (int i = indices.Count - 1; i >= 0; i--)
                    itemsSource.RemoveAt(indices[i]);
            }
            RaiseItemsRemoved(indices);
            RaiseOnSizeChanged();
        }

        public virtual void ClearItems()
        {
            if (itemsSource == null)
                return;
            var indices = Enumerable.Range(0, itemsSource.Count).ToList();
            if (itemsSource.IsFixedSize)
                SetItemsSourceWithoutNotify(Array.CreateInstance(itemsSource.GetType().GetElementType() ?? typeof(object), 0));
            else
                itemsSource.Clear();
            RaiseItemsRemoved(indices);
            RaiseOnSizeChanged();
        }

        protected void RaiseOnSizeChanged()
        {
            itemsSourceSizeChanged?.Invoke();
            view?.RefreshItems();
        }

        protected void RaiseItemsAdded(IEnumerable<int> indices)
        {
            var list = indices.ToList();
            itemsAdded?.Invoke(list);
            baseListView?.RaiseItemsAdded(list);
        }

        protected void RaiseItemsRemoved(IEnumerable<int> indices)
        {
            var list = indices.ToList();
            itemsRemoved?.Invoke(list);
            baseListView?.RaiseItemsRemoved(list);
        }
    }

    public class ListViewController : BaseListViewController
    {
        protected ListView listView => view as ListView;

        protected internal override VisualElement MakeItem()
        {
            // With makeItem unset, this stub returns a Label even when bindItem is set. Unity
            // throws NotImplementedException when bindItem is given without makeItem.
            if (listView?.makeItem == null)
                return new Label();
            return listView.makeItem();
        }

        protected internal override void BindItem(VisualElement element, int index)
        {
            if (listView?.bindItem != null)
            {
                listView.bindItem(element, index);
                return;
            }
            // With bindItem unset, a row made by a user makeItem that is not a Label is left
            // unbound. Unity throws NotImplementedException when makeItem is given without
            // bindItem.
            if (element is Label label)
                label.text = GetItemForIndex(index)?.ToString() ?? "null";
        }

        protected internal override void UnbindItem(VisualElement element, int index) => listView?.unbindItem?.Invoke(element, index);

        protected internal override void DestroyItem(VisualElement element) => listView?.destroyItem?.Invoke(element);
    }

    // ---------------------------------------------------------------- base view

    public abstract class BaseVerticalCollectionView : BindableElement, ISerializationCallbackReceiver
    {
        public static readonly string ussClassName = "unity-collection-view";
        public static readonly string borderUssClassName = ussClassName + "--with-border";
        public static readonly string itemUssClassName = ussClassName + "__item";
        public static readonly string dragHoverBarUssClassName = ussClassName + "__drag-hover-bar";
        public static readonly string dragHoverMarkerUssClassName = ussClassName + "__drag-hover-marker";
        public static readonly string itemDragHoverUssClassName = itemUssClassName + "--drag-hover";
        public static readonly string itemSelectedVariantUssClassName = itemUssClassName + "--selected";
        public static readonly string itemAlternativeBackgroundUssClassName = itemUssClassName + "--alternative-background";
        public static readonly string listScrollViewUssClassName = ussClassName + "__scroll-view";

        internal static readonly PropertyName internalBindingKey = new PropertyName("__unity-collection-view-internal-binding");

        /// <summary>Raised when a drag starts from a collection view (the editor stand-in forwards it to DragAndDrop).</summary>
        public static event Action<BaseVerticalCollectionView, StartDragArgs> dragStarted;

        internal readonly ScrollView m_ScrollView;
        internal readonly List<VisualElement> m_Rows = new List<VisualElement>();
        readonly List<int> m_SelectedIds = new List<int>();
        CollectionViewController m_ViewController;
        SelectionType m_SelectionType = SelectionType.Single;
        bool m_ShowBorder;
        float m_FixedItemHeight = 22f;

        public event Action<IEnumerable<object>> itemsChosen;
        public event Action<IEnumerable<object>> selectionChanged;
        public event Action<IEnumerable<int>> selectedIndicesChanged;
        public event Action<int, int> itemIndexChanged;
        public event Action itemsSourceChanged;
        public event Func<CanStartDragArgs, bool> canStartDrag;
        public event Func<SetupDragAndDropArgs, StartDragArgs> setupDragAndDrop;

        protected BaseVerticalCollectionView()
        {
            AddToClassList(ussClassName);
            focusable = true;
            m_ScrollView = new ScrollView { viewDataKey = "unity-collection-view-scroll" };
            m_ScrollView.AddToClassList(listScrollViewUssClassName);
            hierarchy.Add(m_ScrollView);
            RegisterCallback<KeyDownEvent>(OnKeyDown);
        }

        public override VisualElement contentContainer => null;

        public IList itemsSource
        {
            get => viewController?.itemsSource;
            set
            {
                GetOrCreateViewController();
                m_ViewController.itemsSource = value;
            }
        }

        public CollectionViewController viewController => m_ViewController;

        protected CollectionViewController GetOrCreateViewController()
        {
            if (m_ViewController == null)
                SetViewController(CreateViewController());
            return m_ViewController;
        }

        protected abstract CollectionViewController CreateViewController();

        public virtual void SetViewController(CollectionViewController controller)
        {
            if (m_ViewController != null)
            {
                m_ViewController.itemIndexChanged -= OnItemIndexChanged;
                m_ViewController.itemsSourceChanged -= OnItemsSourceChanged;
                m_ViewController.Dispose();
            }
            m_ViewController = controller;
            if (m_ViewController != null)
            {
                m_ViewController.SetView(this);
                m_ViewController.itemIndexChanged += OnItemIndexChanged;
                m_ViewController.itemsSourceChanged += OnItemsSourceChanged;
            }
            RefreshItems();
        }

        void OnItemIndexChanged(int src, int dst) => itemIndexChanged?.Invoke(src, dst);
        void OnItemsSourceChanged() => itemsSourceChanged?.Invoke();

        public SelectionType selectionType
        {
            get => m_SelectionType;
            set
            {
                m_SelectionType = value;
                if (value == SelectionType.None)
                    ClearSelection();
                else if (value == SelectionType.Single && m_SelectedIds.Count > 1)
                    SetSelectionInternal(new[] { m_SelectedIds[0] }, true);
            }
        }

        public float fixedItemHeight
        {
            get => m_FixedItemHeight;
            // This stub stores any value, including a negative one, and nothing lays rows out with
            // it. Unity throws ArgumentOutOfRangeException for a negative height and refreshes the
            // items when the height changes.
            set => m_FixedItemHeight = value;
        }

        public bool showBorder
        {
            get => m_ShowBorder;
            set
            {
                m_ShowBorder = value;
                EnableInClassList(borderUssClassName, value);
            }
        }

        /// <summary>
        /// This stub only stores the flag and wires no pointer drag to reorder rows. Rows move only
        /// through the controller's Move or through StartDrag. In Unity, setting this flag enables
        /// reordering by dragging rows.
        /// </summary>
        public bool reorderable { get; set; }
        /// <summary>
        /// This stub only stores the flag and leaves the scroll view's mode alone. Unity switches
        /// the scroll view between vertical and vertical-and-horizontal scrolling.
        /// </summary>
        public bool horizontalScrollingEnabled { get; set; }
        public AlternatingRowBackground showAlternatingRowBackgrounds { get; set; }
        public CollectionVirtualizationMethod virtualizationMethod { get; set; }

        // ---------------------------------------------------------------- rows

        /// <summary>Recreates every row: the old ones are unbound and destroyed, then one row per item is made and bound.</summary>
        public virtual void Rebuild()
        {
            ClearRows();
            var controller = GetOrCreateViewController();
            int count = controller.GetItemsCount();
            for (int i = 0; i < count; i++)
            {
                var element = MakeRow();
                m_Rows.Add(element);
                m_ScrollView.Add(element);
                BindRow(element, i);
            }
            ApplySelectionClasses();
        }

        /// <summary>Rebinds the rows to the items (rows are made or dropped to match the item count).</summary>
        public virtual void RefreshItems()
        {
            var controller = m_ViewController;
            if (controller == null)
            {
                ClearRows();
                return;
            }
            int count = controller.GetItemsCount();
            if (count != m_Rows.Count)
            {
                Rebuild();
                ClampSelection(count);
                return;
            }
            for (int i = 0; i < m_Rows.Count; i++)
            {
                UnbindRow(m_Rows[i], i);
                BindRow(m_Rows[i], i);
            }
            ApplySelectionClasses();
        }

        public void RefreshItem(int index)
        {
            if (index < 0 || index >= m_Rows.Count)
                return;
            UnbindRow(m_Rows[index], index);
            BindRow(m_Rows[index], index);
        }

        void ClampSelection(int count)
        {
            var kept = m_SelectedIds.Where(id => { var i = m_ViewController.GetIndexForId(id); return i >= 0 && i < count; }).ToList();
            if (kept.Count != m_SelectedIds.Count)
                SetSelectionInternal(kept, true);
        }

        void ClearRows()
        {
            for (int i = m_Rows.Count - 1; i >= 0; i--)
            {
                var row = m_Rows[i];
                UnbindRow(row, i);
                row.RemoveFromHierarchy();
                DestroyRow(row);
            }
            m_Rows.Clear();
        }

        internal virtual VisualElement MakeRow()
        {
            var element = m_ViewController.MakeItem();
            element.AddToClassList(itemUssClassName);
            element.RegisterCallback<PointerDownEvent>(OnRowPointerDown);
            return element;
        }

        internal virtual void BindRow(VisualElement row, int index)
        {
            row.userData ??= null;
            m_RowIndex[row] = index;
            // ContentOnly and All act alike here: the alternative-background class goes on
            // odd-indexed rows (1, 3, 5...) as each row is bound. A change to the setting shows
            // only after the next Rebuild or RefreshItems. Unity's All also paints the empty area
            // below the last row.
            row.EnableInClassList(itemAlternativeBackgroundUssClassName, showAlternatingRowBackgrounds != AlternatingRowBackground.None && index % 2 == 1);
            m_ViewController.BindItem(row, index);
        }

        internal virtual void UnbindRow(VisualElement row, int index)
        {
            if (m_RowIndex.Remove(row))
                m_ViewController?.UnbindItem(row, index);
        }

        internal virtual void DestroyRow(VisualElement row) => m_ViewController?.DestroyItem(row);

        readonly Dictionary<VisualElement, int> m_RowIndex = new Dictionary<VisualElement, int>();

        public VisualElement GetRootElementForIndex(int index) => index >= 0 && index < m_Rows.Count ? m_Rows[index] : null;

        public VisualElement GetRootElementForId(int id) => GetRootElementForIndex(m_ViewController?.GetIndexForId(id) ?? -1);

        void OnRowPointerDown(PointerDownEvent evt)
        {
            if (evt.button != (int)MouseButton.LeftMouse || !(evt.currentTarget is VisualElement row))
                return;
            int index = m_Rows.IndexOf(row);
            if (index < 0)
                return;
            if (evt.clickCount >= 2)
            {
                SetSelection(index);
                itemsChosen?.Invoke(new[] { m_ViewController.GetItemForIndex(index) });
                return;
            }
            if (selectionType == SelectionType.Multiple && evt.actionKey)
            {
                int id = m_ViewController.GetIdForIndex(index);
                if (m_SelectedIds.Contains(id))
                    RemoveFromSelection(index);
                else
                    AddToSelection(index);
            }
            else if (selectionType == SelectionType.Multiple && evt.shiftKey && m_SelectedIds.Count > 0)
            {
                int anchor = m_ViewController.GetIndexForId(m_SelectedIds[0]);
                var range = new List<int>();
                for (int i = Math.Min(anchor, index); i <= Math.Max(anchor, index); i++)
                    range.Add(i);
                SetSelection(range);
            }
            else
            {
                SetSelection(index);
            }
        }

        void OnKeyDown(KeyDownEvent evt)
        {
            int count = m_ViewController?.GetItemsCount() ?? 0;
            if (count == 0)
                return;
            // Only Up, Down, Return and KeypadEnter are handled. Unity's collection views also
            // move the selection with Home, End, PageUp and PageDown, and Unity's tree views
            // expand or collapse with the Left and Right arrows. None of those keys does anything
            // in this stub.
            switch (evt.keyCode)
            {
                case KeyCode.UpArrow:
                    SetSelection(Math.Max(0, selectedIndex - 1));
                    evt.StopPropagation();
                    break;
                case KeyCode.DownArrow:
                    SetSelection(Math.Min(count - 1, selectedIndex + 1));
                    evt.StopPropagation();
                    break;
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    if (m_SelectedIds.Count > 0)
                        itemsChosen?.Invoke(selectedItems.ToList());
                    evt.StopPropagation();
                    break;
            }
        }

        // ---------------------------------------------------------------- selection

        public int selectedIndex
        {
            get => m_SelectedIds.Count == 0 ? -1 : m_ViewController?.GetIndexForId(m_SelectedIds[0]) ?? -1;
            set => SetSelection(value);
        }

        public IEnumerable<int> selectedIndices => m_SelectedIds.Select(id => m_ViewController.GetIndexForId(id)).ToList();
        public IEnumerable<int> selectedIds => m_SelectedIds.ToList();
        public object selectedItem => selectedIndex < 0 ? null : m_ViewController.GetItemForIndex(selectedIndex);
        public IEnumerable<object> selectedItems => selectedIndices.Select(i => m_ViewController.GetItemForIndex(i)).ToList();

        public void AddToSelection(int index)
        {
            if (selectionType == SelectionType.None || m_ViewController == null)
                return;
            int id = m_ViewController.GetIdForIndex(index);
            if (m_SelectedIds.Contains(id))
                return;
            var ids = selectionType == SelectionType.Single ? new List<int>() : new List<int>(m_SelectedIds);
            ids.Add(id);
            SetSelectionInternal(ids, true);
        }

        public void RemoveFromSelection(int index)
        {
            if (m_ViewController == null)
                return;
            int id = m_ViewController.GetIdForIndex(index);
            if (!m_SelectedIds.Contains(id))
                return;
            var ids = new List<int>(m_SelectedIds);
            ids.Remove(id);
            SetSelectionInternal(ids, true);
        }

        public void SetSelection(int index)
        {
            if (index < 0 || m_ViewController == null)
            {
                ClearSelection();
                return;
            }
            SetSelection(new[] { index });
        }

        public void SetSelection(IEnumerable<int> indices) => SetSelectionByIndices(indices, true);

        public void SetSelectionWithoutNotify(IEnumerable<int> indices) => SetSelectionByIndices(indices, false);

        void SetSelectionByIndices(IEnumerable<int> indices, bool notify)
        {
            if (m_ViewController == null)
                return;
            var ids = new List<int>();
            int count = m_ViewController.GetItemsCount();
            foreach (var i in indices ?? Array.Empty<int>())
                if (i >= 0 && i < count)
                    ids.Add(m_ViewController.GetIdForIndex(i));
            SetSelectionInternal(ids, notify);
        }

        protected void SetSelectionIdsInternal(IEnumerable<int> ids, bool notify) => SetSelectionInternal(ids.ToList(), notify);

        void SetSelectionInternal(IList<int> ids, bool notify)
        {
            if (selectionType == SelectionType.None)
                ids = Array.Empty<int>();
            else if (selectionType == SelectionType.Single && ids.Count > 1)
                ids = new[] { ids[ids.Count - 1] };
            if (m_SelectedIds.SequenceEqual(ids))
                return;
            m_SelectedIds.Clear();
            foreach (var id in ids)
                if (!m_SelectedIds.Contains(id))
                    m_SelectedIds.Add(id);
            ApplySelectionClasses();
            if (notify)
            {
                selectedIndicesChanged?.Invoke(selectedIndices);
                selectionChanged?.Invoke(selectedItems);
            }
        }

        void ApplySelectionClasses()
        {
            if (m_ViewController == null)
                return;
            var indices = new HashSet<int>(selectedIndices);
            for (int i = 0; i < m_Rows.Count; i++)
                m_Rows[i].EnableInClassList(itemSelectedVariantUssClassName, indices.Contains(i));
        }

        public void ClearSelection()
        {
            if (m_SelectedIds.Count == 0)
                return;
            SetSelectionInternal(Array.Empty<int>(), true);
        }

        public void ScrollToItem(int index)
        {
            if (index == -1)
                index = m_Rows.Count - 1;
            var row = GetRootElementForIndex(index);
            if (row != null && m_ScrollView.contentContainer.Contains(row))
                m_ScrollView.ScrollTo(row);
        }

        public void ScrollToItemById(int id) => ScrollToItem(m_ViewController?.GetIndexForId(id) ?? -1);

        public void ScrollTo(VisualElement visualElement) => m_ScrollView.ScrollTo(visualElement);

        /// <summary>Starts dragging the selected items: asks canStartDrag, builds the drag with setupDragAndDrop and raises dragStarted.</summary>
        public bool StartDrag()
        {
            var ids = selectedIds.ToList();
            if (ids.Count == 0)
                return false;
            var element = GetRootElementForId(ids[0]);
            if (canStartDrag != null && !canStartDrag(new CanStartDragArgs(element, ids[0], ids)))
                return false;
            var args = new StartDragArgs(string.Empty, DragVisualMode.Move);
            if (setupDragAndDrop != null)
                args = setupDragAndDrop(new SetupDragAndDropArgs(element, ids, args));
            dragStarted?.Invoke(this, args);
            return true;
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }
    }

    // ---------------------------------------------------------------- list views

    public abstract class BaseListView : BaseVerticalCollectionView
    {
        public new static readonly string ussClassName = "unity-list-view";
        public static readonly string itemsFixedSizeUssClassName = ussClassName + "__items-fixed-size";
        public static readonly string emptyLabelUssClassName = ussClassName + "__empty-label";
        public static readonly string reorderableUssClassName = ussClassName + "__reorderable";
        public new static readonly string itemUssClassName = ussClassName + "__item";
        public static readonly string reorderableItemUssClassName = reorderableUssClassName + "-item";
        public static readonly string reorderableItemContainerUssClassName = reorderableItemUssClassName + "__container";
        public static readonly string reorderableItemHandleUssClassName = reorderableUssClassName + "-handle";
        public static readonly string footerUssClassName = ussClassName + "__footer";
        public static readonly string foldoutHeaderUssClassName = ussClassName + "__foldout-header";
        public static readonly string arraySizeFieldUssClassName = ussClassName + "__size-field";
        public static readonly string listViewWithHeaderUssClassName = ussClassName + "--with-header";
        public static readonly string listViewWithFooterUssClassName = ussClassName + "--with-footer";
        public static readonly string scrollViewWithFooterUssClassName = ussClassName + "__scroll-view--with-footer";
        public static readonly string footerAddButtonName = ussClassName + "__add-button";
        public static readonly string footerRemoveButtonName = ussClassName + "__remove-button";

        bool m_ShowAddRemoveFooter;
        bool m_ShowFoldoutHeader;
        string m_HeaderTitle;
        VisualElement m_Footer;
        Foldout m_Foldout;

        public event Action<IEnumerable<int>> itemsAdded;
        public event Action<IEnumerable<int>> itemsRemoved;

        protected BaseListView()
        {
            AddToClassList(ussClassName);
        }

        public new BaseListViewController viewController => base.viewController as BaseListViewController;

        public bool showBoundCollectionSize { get; set; } = true;
        public bool allowAdd { get; set; } = true;
        public bool allowRemove { get; set; } = true;
        public ListViewReorderMode reorderMode { get; set; }
        public Action<BaseListView, Button> overridingAddButtonBehavior { get; set; }
        public Action<BaseListView> onAdd { get; set; }
        public Action<BaseListView> onRemove { get; set; }

        public string headerTitle
        {
            get => m_HeaderTitle;
            set
            {
                m_HeaderTitle = value;
                if (m_Foldout != null)
                    m_Foldout.text = value;
            }
        }

        public bool showFoldoutHeader
        {
            get => m_ShowFoldoutHeader;
            set
            {
                if (m_ShowFoldoutHeader == value)
                    return;
                m_ShowFoldoutHeader = value;
                EnableInClassList(listViewWithHeaderUssClassName, value);
                if (value)
                {
                    m_Foldout = new Foldout { name = foldoutHeaderUssClassName, text = m_HeaderTitle };
                    m_Foldout.AddToClassList(foldoutHeaderUssClassName);
                    hierarchy.Insert(0, m_Foldout);
                    m_ScrollView.RemoveFromHierarchy();
                    m_Foldout.Add(m_ScrollView);
                    if (m_Footer != null)
                        m_Foldout.Add(m_Footer);
                }
                else if (m_Foldout != null)
                {
                    m_Foldout.RemoveFromHierarchy();
                    hierarchy.Add(m_ScrollView);
                    if (m_Footer != null)
                        hierarchy.Add(m_Footer);
                    m_Foldout = null;
                }
            }
        }

        public bool showAddRemoveFooter
        {
            get => m_ShowAddRemoveFooter;
            set
            {
                if (m_ShowAddRemoveFooter == value)
                    return;
                m_ShowAddRemoveFooter = value;
                EnableInClassList(listViewWithFooterUssClassName, value);
                m_ScrollView.EnableInClassList(scrollViewWithFooterUssClassName, value);
                if (value)
                {
                    m_Footer = new VisualElement { name = footerUssClassName };
                    m_Footer.AddToClassList(footerUssClassName);
                    var add = new Button { name = footerAddButtonName, text = "+" };
                    add.clicked += () => OnAddClicked(add);
                    var remove = new Button(OnRemoveClicked) { name = footerRemoveButtonName, text = "-" };
                    m_Footer.Add(add);
                    m_Footer.Add(remove);
                    if (m_Foldout != null)
                        m_Foldout.Add(m_Footer);
                    else
                        hierarchy.Add(m_Footer);
                }
                else
                {
                    m_Footer?.RemoveFromHierarchy();
                    m_Footer = null;
                }
            }
        }

        void OnAddClicked(Button button)
        {
            if (overridingAddButtonBehavior != null)
            {
                overridingAddButtonBehavior(this, button);
            }
            else if (onAdd != null)
            {
                onAdd(this);
            }
            else
            {
                GetOrCreateViewController();
                viewController?.AddItems(1);
            }
            SetSelection(itemsSource != null ? itemsSource.Count - 1 : -1);
        }

        void OnRemoveClicked()
        {
            if (onRemove != null)
            {
                onRemove(this);
                return;
            }
            var controller = viewController;
            if (controller == null || controller.GetItemsCount() == 0)
                return;
            var indices = selectedIndices.ToList();
            if (indices.Count > 0)
            {
                ClearSelection();
                controller.RemoveItems(indices);
            }
            else
            {
                controller.RemoveItem(controller.GetItemsCount() - 1);
            }
        }

        internal void RaiseItemsAdded(IEnumerable<int> indices) => itemsAdded?.Invoke(indices);
        internal void RaiseItemsRemoved(IEnumerable<int> indices) => itemsRemoved?.Invoke(indices);

        public override void SetViewController(CollectionViewController controller)
        {
            base.SetViewController(controller);
        }
    }

    public class ListView : BaseListView
    {
        Func<VisualElement> m_MakeItem;
        Action<VisualElement, int> m_BindItem;

        public ListView() { }

        public ListView(IList itemsSource, float itemHeight = -1, Func<VisualElement> makeItem = null, Action<VisualElement, int> bindItem = null)
        {
            if (itemHeight >= 0)
                fixedItemHeight = itemHeight;
            m_MakeItem = makeItem;
            m_BindItem = bindItem;
            this.itemsSource = itemsSource;
        }

        public new ListViewController viewController => base.viewController as ListViewController;

        protected override CollectionViewController CreateViewController() => new ListViewController();

        public Func<VisualElement> makeItem
        {
            get => m_MakeItem;
            set
            {
                if (m_MakeItem == value)
                    return;
                m_MakeItem = value;
                Rebuild();
            }
        }

        public Action<VisualElement, int> bindItem
        {
            get => m_BindItem;
            set
            {
                if (m_BindItem == value)
                    return;
                m_BindItem = value;
                RefreshItems();
            }
        }

        public Action<VisualElement, int> unbindItem { get; set; }
        public Action<VisualElement> destroyItem { get; set; }
        public VisualTreeAsset itemTemplate { get; set; }
    }

    // ---------------------------------------------------------------- multi-column

    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1
    }

    public enum ColumnSortingMode
    {
        None = 0,
        Default = 1,
        Custom = 2
    }

    public class SortColumnDescription
    {
        public SortColumnDescription() { }

        public SortColumnDescription(string columnName, SortDirection direction)
        {
            this.columnName = columnName;
            this.direction = direction;
        }

        public SortColumnDescription(int columnIndex, SortDirection direction)
        {
            this.columnIndex = columnIndex;
            this.direction = direction;
        }

        public string columnName { get; set; }
        public int columnIndex { get; set; } = -1;
        public Column column { get; internal set; }
        public SortDirection direction { get; set; }
    }

    public class SortColumnDescriptions : ICollection<SortColumnDescription>
    {
        readonly List<SortColumnDescription> m_Descriptions = new List<SortColumnDescription>();

        public event Action changed;

        public int Count => m_Descriptions.Count;
        public bool IsReadOnly => false;
        public SortColumnDescription this[int index] => m_Descriptions[index];

        public void Add(SortColumnDescription item)
        {
            m_Descriptions.Add(item ?? throw new ArgumentNullException(nameof(item)));
            changed?.Invoke();
        }

        public void Clear()
        {
            m_Descriptions.Clear();
            changed?.Invoke();
        }

        public bool Contains(SortColumnDescription item) => m_Descriptions.Contains(item);
        public void CopyTo(SortColumnDescription[] array, int arrayIndex) => m_Descriptions.CopyTo(array, arrayIndex);

        public bool Remove(SortColumnDescription item)
        {
            bool removed = m_Descriptions.Remove(item);
            if (removed)
                changed?.Invoke();
            return removed;
        }

        public IEnumerator<SortColumnDescription> GetEnumerator() => m_Descriptions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Column
    {
        public Column() { }

        public string name { get; set; }
        public string title { get; set; }
        public Background icon { get; set; }
        public bool visible { get; set; } = true;
        public Length width { get; set; }
        public Length minWidth { get; set; } = 35f;
        public Length maxWidth { get; set; } = 8388608f;
        public bool sortable { get; set; } = true;
        public bool stretchable { get; set; }
        public bool optional { get; set; } = true;
        public bool resizable { get; set; } = true;
        public Columns collection { get; internal set; }
        public int index => collection?.IndexOf(this) ?? -1;
        public Func<VisualElement> makeHeader { get; set; }
        public Action<VisualElement> bindHeader { get; set; }
        public Action<VisualElement> unbindHeader { get; set; }
        public Action<VisualElement> destroyHeader { get; set; }
        public Func<VisualElement> makeCell { get; set; }
        public Action<VisualElement, int> bindCell { get; set; }
        public Action<VisualElement, int> unbindCell { get; set; }
        public Action<VisualElement> destroyCell { get; set; }
        public VisualTreeAsset cellTemplate { get; set; }
        public VisualTreeAsset headerTemplate { get; set; }
    }

    public class Columns : ICollection<Column>
    {
        public enum StretchMode
        {
            Grow = 0,
            GrowAndFill = 1
        }

        readonly List<Column> m_Columns = new List<Column>();

        public event Action<Column, int> columnAdded;
        public event Action<Column> columnRemoved;

        public Column this[int index] => m_Columns[index];
        public Column this[string name] => m_Columns.FirstOrDefault(c => c.name == name);

        public string primaryColumnName { get; set; }
        public bool reorderable { get; set; } = true;
        public bool resizable { get; set; } = true;
        public bool resizePreview { get; set; }
        public StretchMode stretchMode { get; set; } = StretchMode.GrowAndFill;

        public int Count => m_Columns.Count;
        public bool IsReadOnly => false;

        public void Add(Column item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            item.collection = this;
            m_Columns.Add(item);
            columnAdded?.Invoke(item, m_Columns.Count - 1);
        }

        public void Insert(int index, Column item)
        {
            item.collection = this;
            m_Columns.Insert(index, item);
            columnAdded?.Invoke(item, index);
        }

        public bool Remove(Column item)
        {
            if (!m_Columns.Remove(item))
                return false;
            item.collection = null;
            columnRemoved?.Invoke(item);
            return true;
        }

        public void RemoveAt(int index) => Remove(m_Columns[index]);
        public void Clear()
        {
            foreach (var c in m_Columns.ToArray())
                Remove(c);
        }

        public int IndexOf(Column column) => m_Columns.IndexOf(column);
        public bool Contains(Column item) => m_Columns.Contains(item);
        public void CopyTo(Column[] array, int arrayIndex) => m_Columns.CopyTo(array, arrayIndex);
        public IEnumerator<Column> GetEnumerator() => m_Columns.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Makes the header and cells of a multi-column view.</summary>
    public class MultiColumnController : IDisposable
    {
        public event Action<ContextualMenuPopulateEvent, Column> headerContextMenuPopulateEvent;
        public event Action columnSortingChanged;

        public MultiColumnController(Columns columns, SortColumnDescriptions sortDescriptions, List<SortColumnDescription> sortedColumns)
        {
            this.columns = columns;
            this.sortDescriptions = sortDescriptions;
            this.sortedColumns = sortedColumns;
            if (sortDescriptions != null)
                sortDescriptions.changed += () => columnSortingChanged?.Invoke();
        }

        internal Columns columns { get; }
        internal SortColumnDescriptions sortDescriptions { get; }
        internal List<SortColumnDescription> sortedColumns { get; }

        /// <summary>Builds the header row: one element per visible column (made with makeHeader, or a Label with the title).</summary>
        internal VisualElement MakeHeader()
        {
            // The header is built once, when the controller is attached. Columns added, removed or
            // hidden afterwards do not change it. Its elements take no clicks for sorting and no
            // drags for resizing or reordering. Unity's multi-column header follows column changes
            // and supports all three.
            var header = new VisualElement { name = "unity-multi-column-header" };
            header.AddToClassList("unity-multi-column-header");
            header.style.flexDirection = FlexDirection.Row;
            foreach (var column in columns)
            {
                if (!column.visible)
                    continue;
                var element = column.makeHeader != null ? column.makeHeader() : new Label(column.title);
                column.bindHeader?.Invoke(element);
                var c = column;
                element.AddManipulator(new ContextualMenuManipulator(evt => headerContextMenuPopulateEvent?.Invoke(evt, c)));
                header.Add(element);
            }
            return header;
        }

        internal VisualElement MakeRow()
        {
            var row = new VisualElement();
            row.AddToClassList("unity-multi-column-view__row-container");
            row.style.flexDirection = FlexDirection.Row;
            // Cells are laid out in a plain row: width, minWidth, maxWidth, stretchable and
            // resizable are not applied to them. In Unity the column widths size the cells.
            foreach (var column in columns)
            {
                if (!column.visible)
                    continue;
                var cell = column.makeCell != null ? column.makeCell() : new Label();
                cell.AddToClassList("unity-multi-column-view__cell");
                cell.userData = column;
                row.Add(cell);
            }
            return row;
        }

        static IEnumerable<(Column column, VisualElement cell)> Cells(VisualElement row)
        {
            foreach (var cell in row.Children())
                if (cell.userData is Column column)
                    yield return (column, cell);
        }

        internal void BindRow(VisualElement row, int index, object item)
        {
            foreach (var (column, cell) in Cells(row))
            {
                if (column.bindCell != null)
                    column.bindCell(cell, index);
                else if (cell is Label label)
                    label.text = item?.ToString() ?? string.Empty;
            }
        }

        internal void UnbindRow(VisualElement row, int index)
        {
            foreach (var (column, cell) in Cells(row))
                column.unbindCell?.Invoke(cell, index);
        }

        internal void DestroyRow(VisualElement row)
        {
            foreach (var (column, cell) in Cells(row))
                column.destroyCell?.Invoke(cell);
        }

        public void Dispose()
        {
            headerContextMenuPopulateEvent = null;
            columnSortingChanged = null;
        }
    }

    public class MultiColumnListViewController : BaseListViewController
    {
        public MultiColumnListViewController(Columns columns, SortColumnDescriptions sortDescriptions, List<SortColumnDescription> sortedColumns)
        {
            columnController = new MultiColumnController(columns, sortDescriptions, sortedColumns);
        }

        public MultiColumnController columnController { get; }

        protected override void PrepareView()
        {
            if (view is MultiColumnListView mclv)
                mclv.SetHeader(columnController.MakeHeader());
        }

        protected internal override VisualElement MakeItem() => columnController.MakeRow();
        protected internal override void BindItem(VisualElement element, int index) => columnController.BindRow(element, index, GetItemForIndex(index));
        protected internal override void UnbindItem(VisualElement element, int index) => columnController.UnbindRow(element, index);
        protected internal override void DestroyItem(VisualElement element) => columnController.DestroyRow(element);

        public override void Dispose()
        {
            columnController.Dispose();
            base.Dispose();
        }
    }

    public class MultiColumnListView : BaseListView
    {
        Columns m_Columns;
        VisualElement m_Header;
        readonly List<SortColumnDescription> m_SortedColumns = new List<SortColumnDescription>();

        public event Action columnSortingChanged;

        public MultiColumnListView() : this(new Columns()) { }

        public MultiColumnListView(Columns columns)
        {
            m_Columns = columns ?? new Columns();
            sortColumnDescriptions = new SortColumnDescriptions();
            sortColumnDescriptions.changed += UpdateSortedColumns;
            AddToClassList("unity-multi-column-view");
        }

        void UpdateSortedColumns()
        {
            m_SortedColumns.Clear();
            foreach (var d in sortColumnDescriptions)
            {
                d.column = d.columnName != null ? m_Columns[d.columnName] : d.columnIndex >= 0 && d.columnIndex < m_Columns.Count ? m_Columns[d.columnIndex] : null;
                if (d.column != null)
                    m_SortedColumns.Add(d);
            }
            columnSortingChanged?.Invoke();
        }

        public Columns columns => m_Columns;
        public SortColumnDescriptions sortColumnDescriptions { get; private set; }
        public IEnumerable<SortColumnDescription> sortedColumns => m_SortedColumns;
        /// <summary>
        /// This stub only stores the mode. No rows are ever sorted, and sortColumnDescriptions only
        /// fills sortedColumns. In Unity, Default mode sorts the items by the sorted columns, and
        /// header clicks change the sort.
        /// </summary>
        public ColumnSortingMode sortingMode { get; set; }

        public new MultiColumnListViewController viewController => base.viewController as MultiColumnListViewController;

        protected override CollectionViewController CreateViewController() =>
            new MultiColumnListViewController(m_Columns, sortColumnDescriptions, m_SortedColumns);

        public override void SetViewController(CollectionViewController controller)
        {
            if (controller != null && !(controller is MultiColumnListViewController))
                throw new ArgumentException("Can't set CollectionViewController. It must inherit from MultiColumnListViewController.");
            base.SetViewController(controller);
        }

        internal void SetHeader(VisualElement header)
        {
            m_Header?.RemoveFromHierarchy();
            m_Header = header;
            if (header != null)
                hierarchy.Insert(0, header);
        }
    }

    // ---------------------------------------------------------------- trees

    public readonly struct TreeViewItemData<T>
    {
        readonly List<TreeViewItemData<T>> m_Children;

        public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
        {
            this.id = id;
            this.data = data;
            m_Children = children ?? new List<TreeViewItemData<T>>();
        }

        public int id { get; }
        public T data { get; }
        public IEnumerable<TreeViewItemData<T>> children => m_Children ?? new List<TreeViewItemData<T>>();
        public bool hasChildren => m_Children != null && m_Children.Count > 0;

        internal List<TreeViewItemData<T>> childList => m_Children;
    }

    public abstract class BaseTreeViewController : CollectionViewController
    {
        /// <summary>One visible row: the item's id and depth.</summary>
        internal struct Row
        {
            public int id;
            public int depth;
        }

        internal readonly List<Row> m_Rows = new List<Row>();
        internal readonly HashSet<int> m_Expanded = new HashSet<int>();

        protected BaseTreeView baseTreeView => view as BaseTreeView;

        public override IList itemsSource
        {
            get => base.itemsSource;
            set => base.itemsSource = value;
        }

        public abstract bool HasChildren(int id);
        public abstract IEnumerable<int> GetChildrenIds(int id);
        public abstract int GetParentId(int id);
        public abstract IEnumerable<int> GetRootItemIds();
        public abstract IEnumerable<int> GetAllItemIds(IEnumerable<int> rootIds = null);
        public abstract bool Exists(int id);

        public bool HasChildrenByIndex(int index) => HasChildren(GetIdForIndex(index));
        public IEnumerable<int> GetChildrenIdsByIndex(int index) => GetChildrenIds(GetIdForIndex(index));
        public int GetChildIndexForId(int id)
        {
            int parent = GetParentId(id);
            var siblings = parent == -1 ? GetRootItemIds() : GetChildrenIds(parent);
            int i = 0;
            foreach (var s in siblings)
            {
                if (s == id)
                    return i;
                i++;
            }
            return -1;
        }

        public int GetIndentationDepth(int id)
        {
            int depth = 0;
            for (int p = GetParentId(id); p != -1; p = GetParentId(p))
                depth++;
            return depth;
        }

        public int GetIndentationDepthByIndex(int index) => GetIndentationDepth(GetIdForIndex(index));

        public override int GetItemsCount() => m_Rows.Count;
        public override int GetIdForIndex(int index) => index >= 0 && index < m_Rows.Count ? m_Rows[index].id : -1;

        public override int GetIndexForId(int id)
        {
            for (int i = 0; i < m_Rows.Count; i++)
                if (m_Rows[i].id == id)
                    return i;
            return -1;
        }

        public bool IsExpanded(int id) => m_Expanded.Contains(id);
        public bool IsExpandedByIndex(int index) => IsExpanded(GetIdForIndex(index));

        public void ExpandItem(int id, bool expandAllChildren, bool refresh = true)
        {
            if (!Exists(id))
                return;
            if (HasChildren(id))
                m_Expanded.Add(id);
            if (expandAllChildren)
                foreach (var c in GetChildrenIds(id))
                    ExpandItem(c, true, false);
            if (refresh)
                RebuildTree();
        }

        public void ExpandItemByIndex(int index, bool expandAllChildren, bool refresh = true) => ExpandItem(GetIdForIndex(index), expandAllChildren, refresh);

        public void CollapseItem(int id, bool collapseAllChildren, bool refresh = true)
        {
            m_Expanded.Remove(id);
            if (collapseAllChildren && Exists(id))
                foreach (var c in GetChildrenIds(id))
                    CollapseItem(c, true, false);
            if (refresh)
                RebuildTree();
        }

        public void CollapseItemByIndex(int index, bool collapseAllChildren) => CollapseItem(GetIdForIndex(index), collapseAllChildren);

        public void ExpandAll()
        {
            foreach (var id in GetAllItemIds())
                if (HasChildren(id))
                    m_Expanded.Add(id);
            RebuildTree();
        }

        public void CollapseAll()
        {
            m_Expanded.Clear();
            RebuildTree();
        }

        /// <summary>Recomputes the visible rows (roots and the children of expanded items) and refreshes the view.</summary>
        public void RebuildTree()
        {
            m_Rows.Clear();
            foreach (var id in GetRootItemIds())
                AddRows(id, 0);
            view?.RefreshItems();
        }

        void AddRows(int id, int depth)
        {
            m_Rows.Add(new Row { id = id, depth = depth });
            if (m_Expanded.Contains(id))
                foreach (var c in GetChildrenIds(id))
                    AddRows(c, depth + 1);
        }
    }

    public abstract class TreeViewController : BaseTreeViewController
    {
        protected TreeView treeView => view as TreeView;

        protected internal override VisualElement MakeItem()
        {
            var container = new VisualElement();
            container.AddToClassList(BaseTreeView.itemUssClassName);
            container.style.flexDirection = FlexDirection.Row;
            var toggle = new Toggle { name = BaseTreeView.itemToggleUssClassName };
            toggle.AddToClassList(BaseTreeView.itemToggleUssClassName);
            toggle.RegisterValueChangedCallback(evt =>
            {
                if (!(toggle.userData is int id))
                    return;
                if (evt.newValue)
                    ExpandItem(id, false);
                else
                    CollapseItem(id, false);
            });
            container.Add(toggle);
            var indents = new VisualElement { name = BaseTreeView.itemIndentsContainerUssClassName };
            indents.AddToClassList(BaseTreeView.itemIndentsContainerUssClassName);
            container.Add(indents);
            var content = new VisualElement { name = BaseTreeView.itemContentContainerUssClassName };
            content.AddToClassList(BaseTreeView.itemContentContainerUssClassName);
            content.style.flexGrow = 1;
            container.Add(content);
            var item = treeView?.makeItem != null ? treeView.makeItem() : new Label();
            content.Add(item);
            return container;
        }

        static VisualElement Content(VisualElement row) => row.Q(BaseTreeView.itemContentContainerUssClassName)?.ElementAt(0);

        protected internal override void BindItem(VisualElement element, int index)
        {
            int id = GetIdForIndex(index);
            var toggle = element.Q<Toggle>(BaseTreeView.itemToggleUssClassName);
            if (toggle != null)
            {
                toggle.userData = id;
                toggle.SetValueWithoutNotify(IsExpanded(id));
                toggle.style.visibility = HasChildren(id) ? Visibility.Visible : Visibility.Hidden;
            }
            var indents = element.Q(BaseTreeView.itemIndentsContainerUssClassName);
            if (indents != null)
            {
                indents.Clear();
                int depth = GetIndentationDepth(id);
                for (int i = 0; i < depth; i++)
                {
                    var indent = new VisualElement();
                    indent.AddToClassList(BaseTreeView.itemIndentUssClassName);
                    indents.Add(indent);
                }
            }
            var content = Content(element);
            if (treeView?.bindItem != null)
                treeView.bindItem(content, index);
            else if (content is Label label)
                label.text = GetItemForIndex(index)?.ToString() ?? string.Empty;
        }

        protected internal override void UnbindItem(VisualElement element, int index)
        {
            var content = Content(element);
            if (content != null)
                treeView?.unbindItem?.Invoke(content, index);
        }

        protected internal override void DestroyItem(VisualElement element)
        {
            var content = Content(element);
            if (content != null)
                treeView?.destroyItem?.Invoke(content);
        }
    }

    public class DefaultTreeViewController<T> : TreeViewController
    {
        readonly Dictionary<int, TreeViewItemData<T>> m_Items = new Dictionary<int, TreeViewItemData<T>>();
        readonly Dictionary<int, int> m_Parents = new Dictionary<int, int>();
        readonly List<TreeViewItemData<T>> m_Roots = new List<TreeViewItemData<T>>();

        public void SetRootItems(IList<TreeViewItemData<T>> items)
        {
            m_Items.Clear();
            m_Parents.Clear();
            m_Roots.Clear();
            if (items != null)
            {
                m_Roots.AddRange(items);
                foreach (var item in items)
                    Register(item, -1);
            }
            m_Expanded.RemoveWhere(id => !m_Items.ContainsKey(id));
            SetItemsSourceWithoutNotify(m_Roots);
            RebuildTree();
            RaiseItemsSourceChanged();
        }

        void Register(TreeViewItemData<T> item, int parent)
        {
            m_Items[item.id] = item;
            m_Parents[item.id] = parent;
            foreach (var c in item.children)
                Register(c, item.id);
        }

        public IEnumerable<TreeViewItemData<T>> GetRootItems() => m_Roots;

        public TreeViewItemData<T> GetTreeViewItemDataForId(int id) => m_Items.TryGetValue(id, out var item) ? item : default;
        public TreeViewItemData<T> GetTreeViewItemDataForIndex(int index) => GetTreeViewItemDataForId(GetIdForIndex(index));
        public T GetDataForId(int id) => m_Items.TryGetValue(id, out var item) ? item.data : default;
        public T GetDataForIndex(int index) => GetDataForId(GetIdForIndex(index));

        public override object GetItemForIndex(int index) => GetDataForIndex(index);
        public override object GetItemForId(int id) => GetDataForId(id);

        public override bool HasChildren(int id) => m_Items.TryGetValue(id, out var item) && item.hasChildren;
        public override IEnumerable<int> GetChildrenIds(int id) => m_Items.TryGetValue(id, out var item) ? item.children.Select(c => c.id).ToList() : new List<int>();
        public override int GetParentId(int id) => m_Parents.TryGetValue(id, out var p) ? p : -1;
        public override IEnumerable<int> GetRootItemIds() => m_Roots.Select(r => r.id).ToList();
        public override bool Exists(int id) => m_Items.ContainsKey(id);

        public override IEnumerable<int> GetAllItemIds(IEnumerable<int> rootIds = null)
        {
            var result = new List<int>();
            void Walk(int id)
            {
                result.Add(id);
                foreach (var c in GetChildrenIds(id))
                    Walk(c);
            }
            foreach (var id in rootIds ?? GetRootItemIds())
                Walk(id);
            return result;
        }

        public void AddItem(in TreeViewItemData<T> item, int parentId, int childIndex, bool rebuildTree = true)
        {
            if (parentId == -1)
            {
                if (childIndex < 0 || childIndex > m_Roots.Count)
                    m_Roots.Add(item);
                else
                    m_Roots.Insert(childIndex, item);
            }
            else if (m_Items.TryGetValue(parentId, out var parent))
            {
                var list = parent.childList;
                if (childIndex < 0 || childIndex > list.Count)
                    list.Add(item);
                else
                    list.Insert(childIndex, item);
            }
            Register(item, parentId);
            if (rebuildTree)
                RebuildTree();
        }

        public bool TryRemoveItem(int id, bool rebuildTree = true)
        {
            if (!m_Items.ContainsKey(id))
                return false;
            int parent = GetParentId(id);
            var list = parent == -1 ? m_Roots : m_Items[parent].childList;
            list.RemoveAll(i => i.id == id);
            foreach (var child in GetAllItemIds(new[] { id }))
            {
                m_Items.Remove(child);
                m_Parents.Remove(child);
                m_Expanded.Remove(child);
            }
            if (rebuildTree)
                RebuildTree();
            return true;
        }
    }

    public abstract class BaseTreeView : BaseVerticalCollectionView
    {
        public new static readonly string ussClassName = "unity-tree-view";
        public new static readonly string itemUssClassName = ussClassName + "__item";
        public static readonly string itemToggleUssClassName = ussClassName + "__item-toggle";
        public static readonly string itemIndentsContainerUssClassName = ussClassName + "__item-indents";
        public static readonly string itemIndentUssClassName = ussClassName + "__item-indent";
        public static readonly string itemContentContainerUssClassName = ussClassName + "__item-content";

        protected BaseTreeView() : this(-1) { }

        protected BaseTreeView(int itemHeight)
        {
            AddToClassList(ussClassName);
            if (itemHeight >= 0)
                fixedItemHeight = itemHeight;
        }

        public new BaseTreeViewController viewController => base.viewController as BaseTreeViewController;

        public bool autoExpand { get; set; }

        public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
        {
            if (viewController is DefaultTreeViewController<T> controller)
            {
                controller.SetRootItems(rootItems);
                return;
            }
            var defaultController = new DefaultTreeViewController<T>();
            SetViewController(defaultController);
            defaultController.SetRootItems(rootItems);
        }

        public IEnumerable<TreeViewItemData<T>> GetRootItems<T>() =>
            (viewController as DefaultTreeViewController<T>)?.GetRootItems() ?? Enumerable.Empty<TreeViewItemData<T>>();

        public T GetItemDataForIndex<T>(int index)
        {
            if (viewController is DefaultTreeViewController<T> controller)
                return controller.GetDataForIndex(index);
            var obj = viewController?.GetItemForIndex(index);
            return obj is T t ? t : default;
        }

        public T GetItemDataForId<T>(int id)
        {
            if (viewController is DefaultTreeViewController<T> controller)
                return controller.GetDataForId(id);
            var obj = viewController?.GetItemForId(id);
            return obj is T t ? t : default;
        }

        public int GetIdForIndex(int index) => viewController?.GetIdForIndex(index) ?? -1;
        public int GetParentIdForIndex(int index) => viewController?.GetParentId(GetIdForIndex(index)) ?? -1;
        public IEnumerable<int> GetChildrenIdsForIndex(int index) => viewController?.GetChildrenIdsByIndex(index) ?? Enumerable.Empty<int>();

        public bool IsExpanded(int id) => viewController?.IsExpanded(id) ?? false;
        public void ExpandItem(int id, bool expandAllChildren = false, bool refresh = true) => viewController?.ExpandItem(id, expandAllChildren, refresh);
        public void CollapseItem(int id, bool collapseAllChildren = false, bool refresh = true) => viewController?.CollapseItem(id, collapseAllChildren, refresh);
        public void ExpandRootItems()
        {
            if (viewController == null)
                return;
            foreach (var id in viewController.GetRootItemIds())
                viewController.ExpandItem(id, false, false);
            viewController.RebuildTree();
        }

        public void ExpandAll() => viewController?.ExpandAll();
        public void CollapseAll() => viewController?.CollapseAll();

        public void SetSelectionById(int id) => SetSelectionById(new[] { id });

        public void SetSelectionById(IEnumerable<int> ids) => SetSelectionByIdInternal(ids, true);

        public void SetSelectionByIdWithoutNotify(IEnumerable<int> ids) => SetSelectionByIdInternal(ids, false);

        void SetSelectionByIdInternal(IEnumerable<int> ids, bool notify)
        {
            var list = (ids ?? Enumerable.Empty<int>()).ToList();
            // Selected items are made visible: their ancestors are expanded.
            if (viewController != null)
            {
                bool expanded = false;
                foreach (var id in list)
                {
                    for (int p = viewController.GetParentId(id); p != -1; p = viewController.GetParentId(p))
                    {
                        if (!viewController.IsExpanded(p))
                        {
                            viewController.ExpandItem(p, false, false);
                            expanded = true;
                        }
                    }
                }
                if (expanded)
                    viewController.RebuildTree();
            }
            SetSelectionIdsInternal(list, notify);
        }

        public void AddToSelectionById(int id)
        {
            var ids = selectedIds.ToList();
            if (!ids.Contains(id))
                ids.Add(id);
            SetSelectionById(ids);
        }

        public void RemoveFromSelectionById(int id)
        {
            var ids = selectedIds.ToList();
            if (ids.Remove(id))
                SetSelectionById(ids);
        }
    }

    public class TreeView : BaseTreeView
    {
        Func<VisualElement> m_MakeItem;
        Action<VisualElement, int> m_BindItem;

        public TreeView() : this(null, null) { }

        public TreeView(Func<VisualElement> makeItem, Action<VisualElement, int> bindItem) : this(-1, makeItem, bindItem) { }

        public TreeView(int itemHeight, Func<VisualElement> makeItem, Action<VisualElement, int> bindItem) : base(itemHeight)
        {
            m_MakeItem = makeItem;
            m_BindItem = bindItem;
        }

        public new TreeViewController viewController => base.viewController as TreeViewController;

        protected override CollectionViewController CreateViewController() => new DefaultTreeViewController<object>();

        public Func<VisualElement> makeItem
        {
            get => m_MakeItem;
            set
            {
                if (m_MakeItem == value)
                    return;
                m_MakeItem = value;
                Rebuild();
            }
        }

        public Action<VisualElement, int> bindItem
        {
            get => m_BindItem;
            set
            {
                if (m_BindItem == value)
                    return;
                m_BindItem = value;
                RefreshItems();
            }
        }

        public Action<VisualElement, int> unbindItem { get; set; }
        public Action<VisualElement> destroyItem { get; set; }
    }
}
