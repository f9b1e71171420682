/*
 * Builds a menu tree from slash-separated paths and opens it in a popup window. AddItem splits the
 * path, localizes each segment through L10n (in a group when one is given), finds or creates the
 * branch items for all but the last segment and appends a new item of the requested type for the
 * last one. Every addition marks the tree for sorting, and the RootItem getter sorts it
 * recursively on its next read. Showing the menu gives AdvancedMenuWindow a factory that wraps the
 * sorted root in a MenuSearcher.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using App.Blackboard.Data;
using Localization;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public class AdvancedMenu
    {
        // Fields ----------------------------

        AdvancedMenuItem m_Root;
        /// <summary>
        /// Set by every AddItem and cleared once RootItem has sorted the tree, so sorting runs once
        /// per batch of additions.
        /// </summary>
        bool m_RebuildMenu = true;

        // Constructors ----------------------

        internal AdvancedMenu()
        {
            m_Root = new AdvancedMenuItem();
        }

        // Methods ---------------------------

        static AdvancedMenuItem FindOrCreateParent(AdvancedMenuItem parent, string[] splittedMenuNames, string localizationGroupName, out string localizationPrefix)
        {
            var current = parent;
            localizationPrefix = StringTable.GetString0();
            for (var i = 0; i < splittedMenuNames.Length - 1; i++)
            {
                var s = splittedMenuNames[i].Replace(StringTable.GetString1(), StringTable.GetString2(), StringComparison.OrdinalIgnoreCase);
                s = !(localizationGroupName is null) ? L10n.Tr(s, localizationGroupName) : L10n.Tr(s);
                localizationPrefix += s + StringTable.GetString2();
                if (current.TryGetChild(s, out var child))
                    current = child;
                else // Child not found, create it
                {
                    var newParent = new AdvancedMenuItem { Path = s, Parent = current };
                    current.Children.Add(newParent);
                    current = newParent;
                }
            }
            return current;
        }

        /// <summary>
        /// Adds a new <see cref="AdvancedMenuItem"/> to the menu.
        /// </summary>
        /// <param name="menuName">Menu path for the new item.</param>
        /// <param name="localizationTargetType">To what localization group the new item belongs.</param>
        /// <typeparam name="T">Type of the new item to add.</typeparam>
        /// <returns>The newly added menu item.</returns>
        public T AddItem<T>(string menuName, Type localizationTargetType)
            where T : AdvancedMenuItem, new()
        {
            // The group name comes from the assembly declaring localizationTargetType; null means
            // segments are localized without a group.
            return AddItem<T>(menuName, localizationTargetType != null ? L10nBridge.GetGroupName(localizationTargetType.Assembly) : null);
        }

        /// <summary>
        /// Adds a new <see cref="AdvancedMenuItem"/> to the menu.
        /// </summary>
        /// <param name="menuName">Menu path for the new item.</param>
        /// <param name="localizationGroupName">To what localization group the new item belongs.</param>
        /// <typeparam name="T">Type of the new item to add.</typeparam>
        /// <returns>The newly added menu item.</returns>
        public T AddItem<T>(string menuName, string localizationGroupName = null)
            where T : AdvancedMenuItem, new()
        {
            // A leading slash is ignored, so "/A/B" and "A/B" end up in the same place. The last
            // segment always becomes a new item, even if a sibling with that name exists.
            var splittedMenuNames = menuName.TrimStart('/').Split('/');
            var parent = FindOrCreateParent(m_Root, splittedMenuNames, localizationGroupName, out var localizationPrefix);
            var displayName = splittedMenuNames[splittedMenuNames.Length - 1].Replace(StringTable.GetString1(), StringTable.GetString2(), StringComparison.OrdinalIgnoreCase);
            displayName = !(localizationGroupName is null) ? L10n.Tr(displayName, localizationGroupName) : L10n.Tr(displayName);
            var menuItem = new T()
            {
                DisplayName = localizationPrefix + displayName,
                Path = displayName,
                Parent = parent,
            };
            parent.Children.Add(menuItem);
            m_RebuildMenu = true;
            return menuItem;
        }

        internal void ShowWindow(Rect buttonRect, Action<AdvancedMenuItem> onSelect, Action onClosed = null, VisualElement elementToDim = null, PopupLocation[] preferredPopupLocations = null, params string[] styleSheets)
        {
            AdvancedMenuWindow.Show(buttonRect, OnInstantiateAdvancedMenu, onSelect, onClosed, elementToDim, preferredPopupLocations, styleSheets);
        }

        public void Show(Rect buttonRect, Action<AdvancedMenuItem> onSelect)
        {
            ShowWindow(buttonRect, onSelect, null, null, null);
        }

        Task<MenuSearcher> OnInstantiateAdvancedMenu(System.Threading.CancellationToken arg)
        {
            // Completes synchronously. Reading RootItem here makes sure the tree is sorted before
            // the window searches it.
            return Task.FromResult(new MenuSearcher(RootItem));
        }

        // (Properties) ----------------------
        internal AdvancedMenuItem RootItem
        {
            get
            {
                if (m_RebuildMenu)
                {
                    m_Root.SortRecursive();
                    m_RebuildMenu = false;
                }
                return m_Root;
            }
        }

        internal string RootName => m_Root.Path;

        internal void SetRootName(string value) => m_Root.Path = value;
    }
}
