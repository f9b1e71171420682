/*
 * Scores searchable items against a space-separated query and returns them in ranked tiers. It
 * also holds helpers that walk a visual element's ancestors, strip generic arity from type names,
 * filter command events and wrap matched text in highlight tags. FilterAndSort builds a MatchInfo
 * for each item, and the array Match overload checks every term through the per-term Match, which
 * picks alias, name, tag or path fields by an optional prefix. The string Match grades a single
 * field. Items land in perfect, starts-with, within-name and within-path buckets, and each bucket
 * is sorted and appended to the output in that order.
 */
using Object = UnityEngine.Object;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Localization;
using Metadata;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UIElements;

namespace Controls
{
    /// <summary>
    /// Searchable strings for one item; any field may be null, and null or empty fields never
    /// match.
    /// </summary>
    internal readonly struct MatchInfo
    {
        public readonly string Name;
        public readonly string FullName;
        public readonly string[] Aliases;
        public readonly string Tags;

        public MatchInfo(string name, string fullName = null, string[] aliases = null, string tags = null)
        {
            Name = name;
            FullName = fullName;
            Aliases = aliases;
            Tags = tags;
        }
    }

    internal static class SearchUtility
    {
        /// <summary>
        /// Order matters: a lower value is a better match, and the term-combining Match keeps the
        /// lowest result.
        /// </summary>
        private enum MatchResult
        {
            None,
            Perfect,
            Start,
            WithinName,
            WithinPath,
        }

        /// <summary>
        /// Walks from element up to, but not including, root. A null element, or reaching root
        /// without finding an ancestor with display None, yields true.
        /// </summary>
        public static bool IsVisibleInHierarchy(VisualElement element, VisualElement root = null)
        {
            for (; element != null && element != root; element = element.hierarchy.parent)
            {
                if (element.resolvedStyle.display == DisplayStyle.None)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the element itself or its nearest ancestor that is displayed as Flex with
        /// nonzero resolved width and height, or null if there is none.
        /// </summary>
        public static VisualElement FindVisibleAncestor(VisualElement element)
        {
            for (; element != null; element = element.hierarchy.parent)
            {
                if (element.resolvedStyle.display == DisplayStyle.Flex && element.resolvedStyle.width != 0f && element.resolvedStyle.height != 0f)
                    return element;
            }

            return null;
        }

        public static VisualElement FindAncestorWithClass(VisualElement element, string className)
        {
            for (; element != null; element = element.hierarchy.parent)
            {
                if (element.ClassListContains(className))
                    return element;
            }

            return null;
        }

        /// <summary>
        /// Cuts the backtick arity suffix from generic type names, so List`1 becomes List;
        /// non-generic names are returned unchanged.
        /// </summary>
        public static string GetNonGenericName(Type type)
        {
            bool isGeneric = type.IsGenericType;
            string name = type.Name;
            if (isGeneric)
            {
                int index = name.IndexOf('`');
                if (index >= 0)
                    name = name.Remove(index);
            }

            return name;
        }

        /// <summary>
        /// Two specific command names are refused only when the event target's type has one
        /// particular full name; every other command is handled.
        /// </summary>
        public static bool ShouldHandleCommand(ICommandEvent evt)
        {
            if (evt.commandName == StringTable.GetString125() || evt.commandName == StringTable.GetString388())
                return (evt as EventBase).target.GetType().FullName != StringTable.GetString389();

            return true;
        }

        /// <summary>
        /// Finds the first case-insensitive occurrence of each term in text and wraps it in a
        /// colored highlight tag. A term that is not found whole is retried with the part after its
        /// last delimiter when matchLastSegment is set, and otherwise with the part before it. A
        /// term equal to the delimiter is skipped unless matchLastSegment is set.
        /// </summary>
        public static string HighlightMatches(string text, string[] terms, bool matchLastSegment, string pathDelimiter)
        {
            if (string.IsNullOrEmpty(text))
                return StringTable.GetString0();

            var ranges = new List<(int start, int length)>();
            foreach (var term in terms)
            {
                if (string.IsNullOrEmpty(term))
                    continue;
                if (!matchLastSegment && term == pathDelimiter)
                    continue;

                int index = text.IndexOf(term, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    ranges.Add((index, term.Length));
                    continue;
                }

                int lastDelimiter = term.LastIndexOf(pathDelimiter, StringComparison.Ordinal);
                if (lastDelimiter < 0)
                    continue;

                string segment = matchLastSegment ? term.Substring(lastDelimiter + 1) : term.Substring(0, lastDelimiter);
                index = text.IndexOf(segment, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                    ranges.Add((index, segment.Length));
            }

            // Earlier ranges first, longer ones first at the same position
            ranges.Sort((a, b) =>
            {
                int compare = a.start.CompareTo(b.start);
                return compare != 0 ? compare : -a.length.CompareTo(b.length);
            });

            // Cyan at 10% alpha; its RGBA hex goes between the two tag pieces taken from the
            // string table.
            var color = new Color(0f, 1f, 1f, 0.1f);
            string openTag = string.Concat(StringTable.GetString390(), ColorUtility.ToHtmlStringRGBA(color), StringTable.GetString114());
            int position = 0;
            ReadOnlySpan<char> span = text.AsSpan();
            using (StringBuilderPool.Get(out StringBuilder builder))
            {
                foreach (var (start, length) in ranges)
                {
                    // A range that starts inside text already highlighted is dropped, even if it
                    // reaches further. For example, text AddFloat with terms addf and float gives
                    // ranges (0,4) and (3,5); after the first range, position is 4, so the second
                    // is skipped.
                    if (position > start)
                        continue;

                    builder.Append(span.Slice(position, start - position));
                    builder.Append(openTag);
                    builder.Append(span.Slice(start, length));
                    builder.Append(StringTable.GetString391());
                    position = start + length;
                }

                if (position < text.Length)
                    builder.Append(span.Slice(position));

                return builder.ToString();
            }
        }

        #region AssetSearch returned items implement

        /// <summary>
        /// Grades one field against one term, case-insensitively: an equal field is Perfect, a
        /// prefix is Start and a substring is WithinName. An empty term makes any non-empty field a
        /// Start match.
        /// </summary>
        private static MatchResult Match(string value, string s)
        {
            if (string.IsNullOrEmpty(value))
                return MatchResult.None;

            // Perfect match
            if (value.Equals(s, StringComparison.OrdinalIgnoreCase))
                return MatchResult.Perfect;

            // Start match
            if (value.StartsWith(s, StringComparison.OrdinalIgnoreCase))
                return MatchResult.Start;

            // Somewhere in its name match
            if (value.Contains(s, StringComparison.OrdinalIgnoreCase))
                return MatchResult.WithinName;

            return MatchResult.None;
        }

        private static MatchResult Match(in MatchInfo matchInfo, string s, string pathDelimiter)
        {
            // Negative search
            if (s.Length > 1 && s[0] == '-')
            {
                if (Match(matchInfo, s.Substring(1), pathDelimiter) != MatchResult.None)
                    // Found a match, ignore the item
                    return MatchResult.None;

                return MatchResult.WithinPath;
            }

            // Split by the type prefix
            int colon = s.IndexOf(':');
            string typeString = null;
            if (colon != -1)
            {
                typeString = s.Substring(0, colon);
                s = s.Substring(colon + 1);
            }

            // Match aliases
            if (typeString == StringTable.GetString392() || typeString == StringTable.GetString393() || string.IsNullOrEmpty(typeString))
            {
                if (matchInfo.Aliases != null)
                {
                    for (int i = 0; i < matchInfo.Aliases.Length; ++i)
                    {
                        string alias = matchInfo.Aliases[i];
                        MatchResult result = Match(alias, s);
                        if (result != MatchResult.None)
                            return result;
                    }
                }

                // Filtered to aliases only?
                if (typeString == StringTable.GetString392() || typeString == StringTable.GetString393())
                    return MatchResult.None;
            }

            // Match name
            if (typeString == StringTable.GetString394() || typeString == StringTable.GetString395() || string.IsNullOrEmpty(typeString))
            {
                MatchResult result = Match(matchInfo.Name, s);
                if (result != MatchResult.None)
                    return result;

                // Match "path<delimiter>name" against the full name and the name
                if (!string.IsNullOrEmpty(matchInfo.FullName) && s != pathDelimiter)
                {
                    int lastDelimiter = s.LastIndexOf(pathDelimiter, StringComparison.Ordinal);
                    if (lastDelimiter >= 0)
                    {
                        string a = s.Substring(0, lastDelimiter);
                        string b = s.Substring(lastDelimiter + 1);

                        if (matchInfo.FullName.EndsWith(a, StringComparison.OrdinalIgnoreCase))
                        {
                            result = Match(matchInfo.Name, b);

                            if (result != MatchResult.None)
                                return result;
                        }
                    }
                }

                // Filtered to names only?
                if (typeString == StringTable.GetString394() || typeString == StringTable.GetString395())
                    return MatchResult.None;
            }

            // Match tags
            if (typeString == StringTable.GetString234() || typeString == StringTable.GetString396() || string.IsNullOrEmpty(typeString))
            {
                MatchResult result = Match(matchInfo.Tags, s);

                if (result != MatchResult.None)
                    return result;

                // Filtered to tags only?
                if (typeString == StringTable.GetString234() || typeString == StringTable.GetString396())
                    return MatchResult.None;
            }

            // Match full path
            if (typeString == StringTable.GetString397() || typeString == StringTable.GetString398() || string.IsNullOrEmpty(typeString))
            {
                // Somewhere in its path match
                if (!string.IsNullOrEmpty(matchInfo.FullName) && matchInfo.FullName.Contains(s, StringComparison.OrdinalIgnoreCase) && s != pathDelimiter)
                    return MatchResult.WithinPath;

                // Filtered to paths only?
                if (typeString == StringTable.GetString397() || typeString == StringTable.GetString398())
                    return MatchResult.None;
            }
            return MatchResult.None;
        }

        /// <summary>
        /// Appends matches to outputList without clearing it. The query is trimmed and split on
        /// single spaces, so repeated spaces give empty terms, which are skipped; a blank query
        /// makes every item a WithinPath match.
        /// </summary>
        public static void FilterAndSort<T>(List<T> inputList, string name, List<T> outputList, Func<T, MatchInfo> matchInfo, Comparison<T> sort = null, Func<T, string[], T> processor = null, CancellationToken token = default, bool usePool = true, string pathDelimiter = "/")
        {
            // Split input into space-separated terms
            string[] names = name.Trim().Split(' ');

            List<T> perfect, startsWithName, withinName, within;
            // Pooled lists are returned in the finally block, also when cancellation or a comparer
            // throws, so none are lost from the pool.
            if (usePool)
            {
                perfect = CollectionPool<List<T>, T>.Get();
                startsWithName = CollectionPool<List<T>, T>.Get();
                withinName = CollectionPool<List<T>, T>.Get();
                within = CollectionPool<List<T>, T>.Get();
            }
            else
            {
                perfect = new List<T>();
                startsWithName = new List<T>();
                withinName = new List<T>();
                within = new List<T>();
            }

            try
            {
                foreach (var item in inputList)
                {
                    // Cancellation throws before anything is added to outputList, because results
                    // are appended only after the loop.
                    token.ThrowIfCancellationRequested();
                    var match = matchInfo(item);
                    var matchResult = Match(match, names, pathDelimiter);
                    if (matchResult == MatchResult.None)
                        continue;

                    var finalItem = item;
                    // The processor sees only matching items, together with the split terms, and
                    // its result is what gets stored.
                    if (processor != null)
                        finalItem = processor(finalItem, names);

                    switch (matchResult)
                    {
                        case MatchResult.Perfect:
                            perfect.Add(finalItem);
                            break;
                        case MatchResult.Start:
                            startsWithName.Add(finalItem);
                            break;
                        case MatchResult.WithinName:
                            withinName.Add(finalItem);
                            break;
                        case MatchResult.WithinPath:
                            within.Add(finalItem);
                            break;
                    }
                }

                if (sort != null)
                {
                    perfect.Sort(sort);
                    startsWithName.Sort(sort);
                    withinName.Sort(sort);
                    within.Sort(sort);
                }
                else
                {
                    // Without a comparison, the default comparer of T is used, so T then needs to
                    // be comparable.
                    perfect.Sort();
                    startsWithName.Sort();
                    withinName.Sort();
                    within.Sort();
                }

                // Tier order puts perfect matches first and within-path matches last in the
                // output; sorting only reorders items inside a tier.
                outputList.AddRange(perfect);
                outputList.AddRange(startsWithName);
                outputList.AddRange(withinName);
                outputList.AddRange(within);
            }
            finally
            {
                if (usePool)
                {
                    CollectionPool<List<T>, T>.Release(within);
                    CollectionPool<List<T>, T>.Release(withinName);
                    CollectionPool<List<T>, T>.Release(startsWithName);
                    CollectionPool<List<T>, T>.Release(perfect);
                }
            }
        }

        /// <summary>
        /// Every non-empty term must match, or the item is None; otherwise the item takes the best
        /// tier reached by any term. For example, terms add and math matching as Perfect and
        /// WithinPath give Perfect.
        /// </summary>
        private static MatchResult Match(in MatchInfo matchInfo, string[] names, string pathDelimiter = "/")
        {
            // WithinPath is the weakest match, so it is the starting point that any matching term
            // can only improve.
            var bestMatch = MatchResult.WithinPath;
            for (var i = 0; i < names.Length; i++)
            {
                var name = names[i];
                if (string.IsNullOrEmpty(name))
                    continue;
                var result = Match(matchInfo, name, pathDelimiter);
                if (result == MatchResult.None)
                {
                    bestMatch = result;
                    break;
                }

                if (bestMatch > result)
                    bestMatch = result;
            }

            return bestMatch;
        }

        #endregion
    }
}
