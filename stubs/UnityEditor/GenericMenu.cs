// Stand-in for Unity's UnityEditor.GenericMenu: a list of menu items whose functions can be chosen
// by path (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
    public sealed class GenericMenu
    {
        public delegate void MenuFunction();

        public delegate void MenuFunction2(object userData);

        /// <summary>One item of the menu.</summary>
        public sealed class Item
        {
            public string path;
            public bool on;
            public bool enabled;
            public bool separator;
            internal MenuFunction m_Function;
            internal MenuFunction2 m_Function2;
            internal object m_UserData;

            /// <summary>Runs the item's function, as choosing it does.</summary>
            public void Execute()
            {
                if (!enabled || separator) return;
                if (m_Function != null) m_Function();
                else m_Function2?.Invoke(m_UserData);
            }
        }

        readonly List<Item> m_Items = new List<Item>();

        /// <summary>The items in the order they were added.</summary>
        public IReadOnlyList<Item> items => m_Items;

        public void AddItem(GUIContent content, bool on, MenuFunction func) =>
            m_Items.Add(new Item { path = content?.text ?? string.Empty, on = on, enabled = true, m_Function = func });

        public void AddItem(GUIContent content, bool on, MenuFunction2 func, object userData) =>
            m_Items.Add(new Item { path = content?.text ?? string.Empty, on = on, enabled = true, m_Function2 = func, m_UserData = userData });

        public void AddDisabledItem(GUIContent content) =>
            m_Items.Add(new Item { path = content?.text ?? string.Empty, enabled = false });

        public void AddSeparator(string path) =>
            m_Items.Add(new Item { path = path ?? string.Empty, separator = true });

        public int GetItemCount() => m_Items.Count;

        /// <summary>The menu shown last (by DropDown or ShowAsContext); its items can then be chosen.</summary>
        public static GenericMenu lastShown { get; private set; }

        public void DropDown(Rect position) => lastShown = this;

        public void ShowAsContext() => lastShown = this;

        /// <summary>Chooses the item with this path; false if there is none or it is disabled.</summary>
        public bool Choose(string path)
        {
            foreach (var item in m_Items)
            {
                if (item.path == path && item.enabled && !item.separator)
                {
                    item.Execute();
                    return true;
                }
            }
            return false;
        }
    }
}
