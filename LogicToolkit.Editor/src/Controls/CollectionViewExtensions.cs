using System.Collections.Generic;
using System.Reflection;

using Localization;

using UnityEngine.UIElements;

namespace Controls
{
    internal static class CollectionViewExtensions
    {
        private static PropertyInfo s_SelectedIdsProperty;
        static CollectionViewExtensions()
        {
            // The property name comes from a string table and is looked up as a non-public
            // instance member, so this may stay null; callers must handle that.
            s_SelectedIdsProperty = typeof(BaseVerticalCollectionView).GetProperty(StringTable.GetString340(), BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// Returns the first selected item whose id resolves to a T, or null when none does.
        /// </summary>
        public static T FindItemOrFirst<T>(this BaseVerticalCollectionView view, IEnumerable<object> selectedItems) where T : class
        {
            IEnumerable<int> selectedIds = null;

            if (s_SelectedIdsProperty != null)
            {
                selectedIds = s_SelectedIdsProperty.GetValue(view, null) as IEnumerable<int>;
            }
            else
            {
                // Without the id property, fall back to the first entry of the given selection,
                // cast to T or null.
                return System.Linq.Enumerable.FirstOrDefault(selectedItems) as T;
            }

            // take first available selected item...
            foreach (int id in selectedIds)
            {
                // Ids that resolve to no item, or to an item of another type, are skipped.
                T item = view.viewController.GetItemForId(id) as T;
                if (item != null) return item;
            }

            return default(T);
        }
    }
}
