/*
 * Sorts a tree of items in place by Name at every depth, sorting each child list before the list
 * that holds it.
 */
using System;
using System.Collections.Generic;
using Controls;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal static class TreeItemSorter
    {
        public static void SortTreeItems(List<TreeViewItemData<TreeItemModel>> items)
        {
            foreach (var item in items)
            {
                SortTreeItems(item.data.children);
            }
            items.Sort((left, right) => left.data.Name.CompareTo(right.data.Name));
        }
    }
}
