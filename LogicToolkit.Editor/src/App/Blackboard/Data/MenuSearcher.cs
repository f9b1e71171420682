/*
 * Searches a menu tree. On the first non-empty search it flattens the tree into a list of its leaf
 * items. Each non-empty filter then builds a fresh root without a parent, whose Children are the
 * matching leaves as filtered and sorted by SearchUtility. An empty or null filter yields null,
 * which MenuPopupView treats as a request to show the unfiltered root again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Controls;
using Localization;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine;

namespace App.Blackboard.Data
{
    class MenuSearcher
    {
        AdvancedMenuItem m_EditorRoot;
        AdvancedMenuItem m_Filtered;
        List<AdvancedMenuItem> m_RootSnapshot;
        static readonly string k_AllEditorLocalization = L10n.Tr(StringTable.GetString4());

        public AdvancedMenuItem RootItem => m_EditorRoot;

        public AdvancedMenuItem SelectedItem => m_Filtered;

        protected AdvancedMenuItem ProtectedRootItem => m_EditorRoot;

        public MenuSearcher(AdvancedMenuItem root)
        {
            m_EditorRoot = root;
        }

        public void Search(string filter)
        {
            m_Filtered = FindMatch(filter);
        }

        protected virtual AdvancedMenuItem FindMatch(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return null;

            if (m_RootSnapshot == null)
                CreateRootSnapshot();

            var filteredRoot = new AdvancedMenuItem { Path = k_AllEditorLocalization };
            SearchUtility.FilterAndSort(
                m_RootSnapshot,
                filter,
                filteredRoot.Children,
                x => new MatchInfo(x.Path, x.DisplayName.Replace(StringTable.GetString3(), StringTable.GetString0()), x.Keywords, x.TypeName),
                null,
                null,
                default(CancellationToken),
                true,
                StringTable.GetString2());
            return filteredRoot;
        }

        void CreateRootSnapshot()
        {
            m_RootSnapshot = new List<AdvancedMenuItem>();
            UpdateMenuSnapshot(ProtectedRootItem);
        }

        /// <summary>
        /// Only leaves are collected, so branch items never appear in search results.
        /// </summary>
        void UpdateMenuSnapshot(AdvancedMenuItem menuItem)
        {
            if (!menuItem.HasChildren)
            {
                m_RootSnapshot.Add(menuItem);
                return;
            }

            foreach (var child in menuItem.Children)
                UpdateMenuSnapshot(child);
        }
    }
}
