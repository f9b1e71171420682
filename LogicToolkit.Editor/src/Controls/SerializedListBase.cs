/*
 * Shows the elements of a serialized array property in a UI Toolkit ListView, backed by a
 * SerializedList<T> and edited through a SerializedListController<T>. An edit made in the list
 * updates the items and records the new count, then sets m_AsyncRefresh. The next UpdateCount
 * call, which the PanelAttachManipulator holds as its callback, then returns once without
 * rebuilding. Other changes reach UpdateCount, which refreshes the items, rebuilds the view and
 * applies any pending focus. After an add, the last new index is selected and scrolled to. Once
 * that row is bound, it is handed to OnItemFocused and the parameterless listeners run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LogicToolkit.UnityEditorBridge.UIElements;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEngine.UIElements;
using UnityEngine.Pool;

namespace Controls
{
    abstract class SerializedListBase<T> : VisualElement where T : PooledPropertyEditor<T>, new()
    {
        readonly SerializedProperty m_SourceProperty;
        readonly SerializedList<T> m_Items;
        /// <summary>
        /// Array size recorded at the last refresh or edit; BindItemCallback binds nothing while
        /// the live array size differs from it.
        /// </summary>
        int m_PreviousItemCount;
        /// <summary>
        /// One-shot flag: when set, the next UpdateCount call only clears it and returns.
        /// </summary>
        bool m_AsyncRefresh;
        /// <summary>
        /// Index of the row to pass to OnItemFocused when it is next bound, or -1 for none.
        /// </summary>
        int m_RenamedItemIndex;
        /// <summary>
        /// Index to select and scroll to on the next FocusListView call, or -1 for none.
        /// </summary>
        int m_IndexToFocus;
        public readonly ListView listView;

        public SerializedList<T> GetItems() => m_Items;
        Action<T> itemAdded;
        Action itemsSkipped;

        protected abstract void OnItemAdded(T property);
        protected abstract void OnItemChanged(int index);
        protected abstract VisualElement MakeItem();
        protected abstract void BindItem(VisualElement item, int index);
        protected abstract void UnbindItem(VisualElement item, int index);
        protected abstract void OnItemFocused(VisualElement item, int index);

        /// <summary>
        /// The Action&lt;T&gt; listeners receive the last selected item on each selection change;
        /// the parameterless ones run when the row flagged by OnItemsAdded is bound.
        /// </summary>
        public void AddChangedListener(Action<T> action) => itemAdded += action;
        public void RemoveChangedListener(Action<T> action) => itemAdded -= action;
        public void AddChangedListener(Action action) => itemsSkipped += action;
        public void RemoveChangedListener(Action action) => itemsSkipped -= action;

        public SerializedListBase(SerializedProperty sourceProperty)
        {
            m_AsyncRefresh = false;
            m_RenamedItemIndex = -1;
            m_IndexToFocus = -1;

            m_SourceProperty = sourceProperty;
            m_Items = new SerializedList<T>(m_SourceProperty);
            m_Items.ElementAdded += OnItemAdded;
            m_Items.AddIndexRemovedHandler(OnItemChanged);

            m_PreviousItemCount = m_Items.Property.arraySize;

            // UpdateCount is handed to the manipulator as its callback for this property.
            var tracker = new PanelAttachManipulator(m_SourceProperty, UpdateCount);
            this.AddManipulator(tracker);

            listView = new ListView
            {
                makeItem = MakeItem,
                bindItem = BindItemCallback,
                unbindItem = UnbindItem
            };

            listView.style.flexGrow = 1.0f;

            // The controller performs adds, removes and moves on the SerializedList; its add
            // callback lets FocusListView apply the focus target set by OnItemsAdded.
            var controller = new SerializedListController<T>();
            controller.AddItemsAddedCallback(OnControllerItemsAdded);
            listView.SetViewController(controller);
            listView.itemsSource = m_Items;
            listView.itemsAdded += OnItemsAdded;
            listView.itemsRemoved += OnItemsRemoved;
            listView.itemIndexChanged += OnItemIndexChanged;
            listView.selectionChanged += OnSelectionChanged;


            Add(listView);
        }

        void OnControllerItemsAdded()
        {
            FocusListView();
        }

        void OnSelectionChanged(IEnumerable<object> selection)
        {
            var context = selection.LastOrDefault();
            var index = listView.itemsSource.IndexOf(context);
            if (index >= 0)
            {
                var element = DragDropHelper.GetReorderableItem(listView, index);
                if (element != null)
                {
                    element.Focus();
                }
            }

            // Listeners get null when the selection is empty or the selected object is not a T.
            RaiseItemAdded(context as T);
        }

        protected void RaiseItemAdded(T context)
        {
            itemAdded?.Invoke(context);
        }

        public void ClearSelection()
        {
            listView.SetSelectionWithoutNotify(Array.Empty<int>());
        }

        void UpdateCount(SerializedProperty property)
        {
            // Edits made through the list already updated the items and the recorded count, so
            // this notification is absorbed once.
            if (m_AsyncRefresh)
            {
                m_AsyncRefresh = false;
                return;
            }

            m_Items.Refresh();
            m_PreviousItemCount = m_Items.Property.arraySize;

            RebuildList();
            FocusListView();
        }

        protected virtual void RebuildList()
        {
            listView.Rebuild();
        }

        void FocusListView()
        {
            // -1 means no pending focus; the target is cleared after use so it is applied only
            // once.
            if (m_IndexToFocus == -1)
            {
                return;
            }

            listView.SetSelection(m_IndexToFocus);
            listView.ScrollToItem(m_IndexToFocus);
            m_IndexToFocus = -1;
        }

        void BindItemCallback(VisualElement item, int index)
        {
            // While the array size differs from the recorded count the row is left unbound;
            // UpdateCount records the new size before rebuilding, so binding resumes then.
            if ((m_PreviousItemCount != -1) && (m_Items.Property.arraySize != m_PreviousItemCount))
            {
                return;
            }

            BindItem(item, index);

            // Only the row recorded by OnItemsAdded gets this hand-off; resetting to -1 keeps
            // later rebinds of that index from repeating it.
            if ((m_RenamedItemIndex != -1) && (m_RenamedItemIndex == index))
            {
                OnItemFocused(item, index);
                itemsSkipped?.Invoke();
                m_RenamedItemIndex = -1;
            }
        }

        void OnItemsAdded(IEnumerable<int> indexes)
        {
            m_PreviousItemCount = m_Items.Property.arraySize;
            m_AsyncRefresh = true;
            // The last added index becomes both the selection and focus target, e.g. adding two
            // items to a list of three gives indexes 3 and 4, so both are set to 4; Last() throws
            // on an empty sequence.
            m_IndexToFocus = m_RenamedItemIndex = indexes.Last();
        }

        void OnItemsRemoved(IEnumerable<int> indexes)
        {
            // Removals refresh the items here, since the UpdateCount call that follows will be
            // skipped.
            m_Items.Refresh();
            m_PreviousItemCount = m_Items.Property.arraySize;
            m_AsyncRefresh = true;
        }

        void OnItemIndexChanged(int oldIndex, int newIndex)
        {
            m_AsyncRefresh = true;
        }

        /// <summary>
        /// Makes the next UpdateCount call return without refreshing or rebuilding.
        /// </summary>
        internal void MarkSuppressRefresh()
        {
            m_AsyncRefresh = true;
        }
    }
}
