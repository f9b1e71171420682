/*
 * Carries out ListView edits on a SerializedList<T> held as the items source: each operation
 * changes the list, calls ApplyChanges and raises the matching ListView event so the view and its
 * listeners update. A count of 0 is reported when the source is not a SerializedList<T>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata;
using Reflection;
using UnityEngine.UIElements;
using UnityEngine.Pool;

namespace Controls
{
    class SerializedListController<T> : ListViewController where T : PooledPropertyEditor<T>, new()
    {
        public SerializedList<T> GetSource() => itemsSource as SerializedList<T>;

        Action itemsAddedCallback;
        public void AddItemsAddedCallback(Action action) => itemsAddedCallback += action;
        public void RemoveItemsAddedCallback(Action action) => itemsAddedCallback -= action;

        public override int GetItemsCount()
        {
            return GetSource()?.Count ?? 0;
        }

        public override void AddItems(int itemCount)
        {
            // The count before adding is the first new index; with 3 items, adding 2 reports
            // indices 3 and 4.
            var index = GetItemsCount();
            GetSource().AddItems(itemCount);
            GetSource().ApplyChanges();
            // The pooled list is returned when the using block ends, so it is only valid while
            // RaiseItemsAdded runs.
            using (CollectionPool<List<int>, int>.Get(out var indices))
            {
                for (var i = 0; i < itemCount; ++i)
                {
                    indices.Add(index + i);
                }

                RaiseItemsAdded(indices);
            }

            RaiseOnSizeChanged();
            // Runs after the size change is raised, so registered callbacks see the new items in
            // place.
            itemsAddedCallback?.Invoke();
        }

        public override void RemoveItems(List<int> indices)
        {
            // Sorting, then removing from the highest index, keeps earlier removals from shifting
            // later ones: [3, 1] becomes [1, 3] and index 3 goes first; the caller's list is
            // reordered.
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
            using (CollectionPool<List<int>, int>.Get(out var indices))
            {
                indices.Add(index);
                RaiseItemsRemoved(indices);
            }

            RaiseOnSizeChanged();
        }

        int GetItemsMinCount()
        {
            return GetSource()?.Property.minArraySize ?? 0;
        }

        public override void ClearItems()
        {
            // The reported indices run from 0 to Property.minArraySize minus one, e.g. 2 gives 0
            // and 1; Math.Max turns a negative value into an empty range.
            var indexes = Enumerable.Range(0, Math.Max(0, GetItemsMinCount()));
            GetSource().Clear();
            GetSource().ApplyChanges();
            RaiseItemsRemoved(indexes);
            RaiseOnSizeChanged();
        }

        public override void Move(int srcIndex, int destIndex)
        {
            // Equal indices change nothing and raise no event.
            if (srcIndex == destIndex)
                return;

            GetSource().MoveItem(srcIndex, destIndex);
            GetSource().ApplyChanges();
            RaiseItemIndexChanged(srcIndex, destIndex);
        }
    }
}
