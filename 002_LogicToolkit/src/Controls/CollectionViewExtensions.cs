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
        /// Returns the first selected item whose id resolves to a __T, or null when none does.
        /// </summary>
        public static __T FindItemOrFirst<__T>(this BaseVerticalCollectionView view, IEnumerable<object> selectedItems) where __T : class
        {
            IEnumerable<int> selectedIds = null;

            if (s_SelectedIdsProperty != null)
            {
                selectedIds = s_SelectedIdsProperty.GetValue(view, null) as IEnumerable<int>;
            }
            else
            {
                // Without the id property, fall back to the first entry of the given selection,
                // cast to __T or null.
                return System.Linq.Enumerable.FirstOrDefault(selectedItems) as __T;
            }

            // take first available selected item...
            foreach (int id in selectedIds)
            {
                // Ids that resolve to no item, or to an item of another type, are skipped.
                __T item = view.viewController.GetItemForId(id) as __T;
                if (item != null) return item;
            }

            return default(__T);
        }
    }
}
