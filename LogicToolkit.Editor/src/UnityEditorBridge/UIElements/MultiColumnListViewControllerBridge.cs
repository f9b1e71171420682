using System.Collections.Generic;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge.UIElements
{
    /// <summary>
    /// Multi-column list controller whose minimum item count and remove-from-end can be
    /// overridden.
    /// </summary>
    public class MultiColumnListViewControllerBridge : MultiColumnListViewController
    {
        public MultiColumnListViewControllerBridge(Columns columns, SortColumnDescriptions sortDescriptions, List<SortColumnDescription> sortedColumns)
            : base(columns, sortDescriptions, sortedColumns)
        {
        }

        /// <summary>
        /// The fewest items the list may hold.
        /// </summary>
        internal virtual int GetItemsMinCount()
        {
            return 0;
        }

        /// <summary>
        /// Removes the last itemCount items.
        /// </summary>
        internal virtual void RemoveItems(int itemCount)
        {
            var count = GetItemsCount();
            var indices = new List<int>();
            for (var i = count - itemCount; i < count; i++)
                indices.Add(i);
            RemoveItems(indices);
        }
    }
}
