/*
 * Follows the same pattern as SerializedListController<T> for a multi-column list view: each edit
 * changes the SerializedList<T> source, calls ApplyChanges and raises the matching event, with no
 * extra callback after adds. It also removes a count of items from the end by turning the count
 * into an index list for the list overload. Clearing sets the backing property's array size to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogicToolkit.UnityEditorBridge.UIElements;
using Metadata;
using Reflection;
using UnityEngine.Pool;
using UnityEngine.UIElements;

namespace Controls
{
    class SerializedMultiColumnListController<T> : MultiColumnListViewControllerBridge where T : PooledPropertyEditor<T>, new()
    {
        public SerializedList<T> GetSource() => itemsSource as SerializedList<T>;

        public SerializedMultiColumnListController(Columns columns, SortColumnDescriptions sortColumnDescriptions, List<SortColumnDescription> sortedColumns) : base(columns, sortColumnDescriptions, sortedColumns)
        {
        }

        public override int GetItemsCount()
        {
            return GetSource()?.Count ?? 0;
        }
        
        /// <summary>
        /// Returns the source's Property.minArraySize, or 0 when the items source is not a
        /// SerializedList&lt;T&gt;.
        /// </summary>
        internal override int GetItemsMinCount()
        {
            return GetSource()?.Property.minArraySize ?? 0;
        }

        public override void AddItems(int itemCount)
        {
            // The old count is the first new index: 3 items plus 2 gives indices 3 and 4.
            var index = GetItemsCount();
            GetSource().AddItems(itemCount);
            GetSource().ApplyChanges();
            using (CollectionPool<List<int>, int>.Get(out var indices))
            {
                for (var i = 0; i < itemCount; ++i)
                {
                    indices.Add(index + i);
                }

                RaiseItemsAdded(indices);
            }

            RaiseOnSizeChanged();
        }

        internal override void RemoveItems(int count)
        {
            // Collects the last count indices: with 5 items and a count of 2 this gathers 3 and 4,
            // which the list overload then removes highest first.
            var index = GetItemsCount();
            using (CollectionPool<List<int>, int>.Get(out var indices))
            {
                for (var i = index - count; i < index; ++i)
                {
                    indices.Add(i);
                }
                    
                RemoveItems(indices);
            }
        }

        public override void RemoveItems(List<int> indices)
        {
            // Removing in descending order keeps each remaining index valid; the sort reorders the
            // caller's list.
            indices.Sort();
            for (var i = indices.Count - 1; i >= 0; i--)
            {
                var index = indices[i];
                GetSource().RemoveAt(index);
            }

            RaiseItemsRemoved(indices);
            GetSource().ApplyChanges();
            RaiseOnSizeChanged();
        }

        public override void RemoveItem(int index)
        {
            GetSource().RemoveAt(index);
            GetSource().ApplyChanges();
            // The pooled list is returned at the end of the block, so it is only valid while
            // RaiseItemsRemoved runs.
            using (CollectionPool<List<int>, int>.Get(out var indices))
            {
                indices.Add(index);
                RaiseItemsRemoved(indices);
            }

            RaiseOnSizeChanged();
        }

        public override void ClearItems()
        {
            var count = GetItemsMinCount();
            var indexes = Enumerable.Range(0, Math.Max(0, count));
            // Sets the serialized array size to 0 directly on the property; the reported indices
            // run from 0 to minArraySize minus one, not over the old items.
            GetSource().Property.arraySize = 0;
            GetSource().ApplyChanges();
            RaiseItemsRemoved(indexes);
            RaiseOnSizeChanged();
        }

        public override void Move(int srcIndex, int destIndex)
        {
            // A move to the same index is a no-op and raises nothing.
            if (srcIndex == destIndex)
                return;

            GetSource().MoveItem(srcIndex, destIndex);
            GetSource().ApplyChanges();
            RaiseItemIndexChanged(srcIndex, destIndex);
        }
    }
}
