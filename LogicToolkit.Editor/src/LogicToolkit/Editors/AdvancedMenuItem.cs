/*
 * A node in a menu tree holding display data, its parent and its children, plus hooks that
 * subclasses override to fill or clear a UI element. Sorting puts items with children ahead of
 * leaf items and orders each group by Path, recursing into every submenu. Child lookup finds an
 * existing submenu by Path and ignores leaves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public class AdvancedMenuItem : IComparable<AdvancedMenuItem>
    {
        public AdvancedMenuItem()
        { }

        internal AdvancedMenuItem Parent;
        internal Texture2D Icon;
        internal string DisplayName;
        internal string Path;
        internal int Order = -1;
        internal Color Tint = Color.white;
        internal string Subtitle = null;
        internal bool IsEnabled = true;
        internal List<AdvancedMenuItem> Children = new();
        internal Vector2 ScrollPosition;

        internal bool HasChildren => Children.Count > 0;

        public string HelpUrl;
        public string Tooltip;
        public string[] Keywords;

        public string TypeName;
        public string[] TypeStyleNames;

        int IComparable<AdvancedMenuItem>.CompareTo(AdvancedMenuItem other)
        {
            // A leaf compared with a submenu returns 1, so it sorts after it; two items of the
            // same kind fall through to Path, which must be non-null.
            if (Children.Count == 0 && other.Children.Count != 0)
                return 1;
            else if (Children.Count != 0 && other.Children.Count == 0)
                return -1;

            return Path.CompareTo(other.Path);
        }

        internal bool TryGetChild(string title, out AdvancedMenuItem child)
        {
            foreach (AdvancedMenuItem item in Children)
            {
                // Only submenus match, so a leaf with the same Path as the title is never
                // returned.
                if (item.HasChildren && item.Path == title)
                {
                    child = item;
                    return true;
                }
            }

            child = null;
            return false;
        }

        internal void SortRecursive()
        {
            Children.Sort();
            foreach (AdvancedMenuItem child in Children)
            {
                if (child.HasChildren)
                {
                    child.SortRecursive();
                }
            }
        }

        public virtual void OnBindItem(VisualElement element)
        { }

        public virtual void OnUnbindItem(VisualElement element)
        { }
    }
}
