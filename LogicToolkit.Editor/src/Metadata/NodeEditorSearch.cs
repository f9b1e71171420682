/*
 * Filters node editors against a text query with a Unity QueryEngine that the static constructor
 * builds once and every call shares. FilterNodeEditors wraps each editor in a SearchItem together
 * with the types it reports as searchable, and then applies the parsed query. Plain search words
 * are matched against GetData's terms: the editor's lowercased display name and an initialism
 * built from its name parts. The named filter instead calls NameFilter, which matches against the
 * menu display names of the item's searchable types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using PropertyDrawers;
using UnityEditor.Search;
using UnityEngine.Pool;

namespace Metadata
{
    internal static class NodeEditorSearch
    {
        private static readonly QueryEngine<SearchItem> _searchEngine;
        private static readonly char[] _splitChar = { '/', ' ', '_', '-', '.' };

        static NodeEditorSearch()
        {
            _searchEngine = new QueryEngine<SearchItem>();
            _searchEngine.AddFilter<string>(StringTable.GetString234(), NameFilter,
                new[] { StringTable.GetString235(), StringTable.GetString236() });
            // Both the terms and the query words are lowercased, and the comparison also ignores
            // case.
            _searchEngine.SetSearchDataCallback(GetData, v => v.ToLowerInvariant(), StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<string> GetData(SearchItem element)
        {
            // Terms of one character are dropped, so a single letter in a query never matches such
            // a term.
            string[] strGroups = SplitTerms(element.Editor.DisplayName, _splitChar)
                .Select(v => v.ToLowerInvariant()).Where(v => v.Length > 1).ToArray();

            return strGroups;
        }

        private static IEnumerable<string> SplitTerms(string source, char[] separators)
        {
            yield return source;

            // The name is split on the separators and then on camel-case boundaries, and the first
            // letter of each non-empty part is appended to the seed string. For example, "Set
            // Float Value" contributes S, F and V in that order.
            yield return PreprocessName(source).Split(separators)
                .SelectMany(SearchUtils.SplitCamelCase).Where(v => v.Length > 0)
                .Aggregate(StringTable.GetString0(), (a, b) => a + b[0]);
        }

        private static bool NameFilter(SearchItem searchItem, string filterOperator, string exact)
        {
            UnityEngine.Pool.PooledObject<HashSet<Type>> pooledTypes = CollectionPool<HashSet<Type>, Type>.Get(out HashSet<Type> types);
            var names = new HashSet<string>();
            // Node types take their name from TypeMenuEntry and other types from TypeMenuInfo.
            // Null types and empty names are skipped.
            foreach (Type t in searchItem.SearchableTypes)
            {
                if (t == null)
                {
                    continue;
                }

                if (typeof(Node).IsAssignableFrom(t))
                {
                    TypeMenuEntry menuEntry = TypeMenuEntry.GetMenuInfo(t);
                    if (!string.IsNullOrEmpty(menuEntry.DisplayName))
                    {
                        names.Add(menuEntry.DisplayName.Replace(StringTable.GetString3(), StringTable.GetString0()).ToLowerInvariant());
                    }
                }
                else
                {
                    TypeMenuInfo typeMenuInfo = TypeMenuInfo.Get(t);
                    if (!string.IsNullOrEmpty(typeMenuInfo.DisplayName))
                    {
                        names.Add(typeMenuInfo.DisplayName.Replace(StringTable.GetString3(), StringTable.GetString0()).ToLowerInvariant());
                    }
                }
            }

            exact = exact.ToLowerInvariant();
            // This is a substring match, so it succeeds if any collected name contains the value.
            // If no names were collected, it returns false.
            return names.Any(v => v.Contains(exact, StringComparison.OrdinalIgnoreCase));
        }

        private static string PreprocessName(string s)
        {
            return s.Replace(StringTable.GetString237(), StringTable.GetString0()).Replace(StringTable.GetString200(), StringTable.GetString0());
        }

        public static IEnumerable<NodeEditor> FilterNodeEditors(string filter, IEnumerable<NodeEditor> hierarchy)
        {
            ParsedQuery<SearchItem> query = _searchEngine.ParseQuery(filter, true);
            // An invalid query yields no editors rather than the whole hierarchy.
            if (query.valid)
            {
                // Editors that are null or have no NodeType are skipped. The Select is lazy, so
                // each editor's searchable types are gathered only when the query enumerates it.
                IEnumerable<SearchItem> elements = hierarchy.Where(h => h != null && h.NodeType != null)
                    .Select(v =>
                    {
                        var element = new SearchItem();
                        element.Editor = v;
                        element.SearchableTypes = new HashSet<Type>();
                        v.GetSearchableTypes(element.SearchableTypes);
                        return element;
                    });
                return query.Apply(elements).Where(he => he != null).Select(he => he.Editor);
            }

            return Array.Empty<NodeEditor>();
        }

        /// <summary>
        /// Pairs an editor with the searchable types that NameFilter inspects.
        /// </summary>
        private class SearchItem
        {
            public NodeEditor Editor;
            public HashSet<Type> SearchableTypes;
        }
    }
}
