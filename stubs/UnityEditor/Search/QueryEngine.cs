// Stand-in for Unity's UnityEditor.Search query engine: a query is a list of words and filters
// ("name:value", "name=value", "name!=value", "-word" to exclude, "or" between alternatives); a word
// matches an item when one of its search data strings contains it, a filter when its function says so.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEditor.Search
{
    public class QueryEngine<TData>
    {
        sealed class Filter
        {
            public string Id;
            public Func<TData, string, string, bool> Match;
            public string[] Operators;
        }

        readonly List<Filter> m_Filters = new List<Filter>();
        Func<TData, IEnumerable<string>> m_SearchData;
        Func<string, string> m_SearchWordTransformer = s => s;
        StringComparison m_Comparison = StringComparison.OrdinalIgnoreCase;

        public QueryEngine()
        {
        }

        public void AddFilter<TFilter>(string token, Func<TData, string, TFilter, bool> filterResolver, string[] supportedOperatorType = null)
        {
            m_Filters.Add(new Filter
            {
                Id = token,
                Operators = supportedOperatorType,
                Match = (data, op, value) =>
                {
                    object converted;
                    try { converted = typeof(TFilter) == typeof(string) ? value : Convert.ChangeType(value, typeof(TFilter), System.Globalization.CultureInfo.InvariantCulture); }
                    catch (Exception) { return false; }
                    return filterResolver(data, op, (TFilter)converted);
                }
            });
        }

        public void SetSearchDataCallback(Func<TData, IEnumerable<string>> getSearchDataCallback) =>
            SetSearchDataCallback(getSearchDataCallback, s => s, StringComparison.OrdinalIgnoreCase);

        public void SetSearchDataCallback(Func<TData, IEnumerable<string>> getSearchDataCallback, Func<string, string> searchWordTransformerCallback, StringComparison stringComparison)
        {
            m_SearchData = getSearchDataCallback;
            m_SearchWordTransformer = searchWordTransformerCallback ?? (s => s);
            m_Comparison = stringComparison;
        }

        static readonly string[] k_Operators = { "!=", ">=", "<=", ":", "=", ">", "<" };

        public ParsedQuery<TData> ParseQuery(string text) => ParseQuery(text, false);

        /// <summary>
        /// The useFastYieldingQueryHandler flag is ignored in this stub; Unity uses it to choose
        /// the handler that runs the query.
        /// </summary>
        public ParsedQuery<TData> ParseQuery(string text, bool useFastYieldingQueryHandler)
        {
            var alternatives = new List<List<Func<TData, bool>>> { new List<Func<TData, bool>>() };
            var errors = new List<string>();
            // Parentheses do no grouping here: a token such as "(a" is matched as a plain word,
            // unlike Unity's engine, which nests groups written in parentheses.
            foreach (Match m in Regex.Matches(text ?? string.Empty, "\"[^\"]*\"|\\S+"))
            {
                var token = m.Value;
                if (token.Equals("or", StringComparison.OrdinalIgnoreCase))
                {
                    alternatives.Add(new List<Func<TData, bool>>());
                    continue;
                }
                if (token.Equals("and", StringComparison.OrdinalIgnoreCase)) continue;
                var negate = token.Length > 1 && token[0] == '-';
                if (negate) token = token.Substring(1);
                Func<TData, bool> predicate = null;
                foreach (var filter in m_Filters)
                {
                    if (!token.StartsWith(filter.Id, StringComparison.OrdinalIgnoreCase)) continue;
                    var rest = token.Substring(filter.Id.Length);
                    var op = k_Operators.FirstOrDefault(o => rest.StartsWith(o, StringComparison.Ordinal));
                    if (op == null) continue;
                    if (filter.Operators != null && filter.Operators.Length > 0 && !filter.Operators.Contains(op))
                    {
                        errors.Add("The operator \"" + op + "\" is not supported by the filter \"" + filter.Id + "\".");
                        break;
                    }
                    var value = rest.Substring(op.Length).Trim('"');
                    var f = filter;
                    predicate = data => f.Match(data, op, value);
                    break;
                }
                if (predicate == null)
                {
                    var word = m_SearchWordTransformer(token.Trim('"'));
                    predicate = data => m_SearchData != null && (m_SearchData(data) ?? Enumerable.Empty<string>()).Any(d => d != null && d.IndexOf(word, m_Comparison) >= 0);
                }
                var p = predicate;
                alternatives[alternatives.Count - 1].Add(negate ? (data => !p(data)) : p);
            }
            return new ParsedQuery<TData>(text, errors, data => alternatives.Any(all => all.All(test => test(data))));
        }
    }

    public class ParsedQuery<TData, TPayload> where TPayload : class, IEnumerable<TData>
    {
        internal readonly Func<TData, bool> m_Match;

        internal ParsedQuery(string text, List<string> errors, Func<TData, bool> match)
        {
            this.text = text;
            this.errors = errors;
            m_Match = match;
        }

        public string text { get; }

        public List<string> errors { get; }

        public bool valid => errors.Count == 0;
    }

    public class ParsedQuery<T> : ParsedQuery<T, IEnumerable<T>>
    {
        internal ParsedQuery(string text, List<string> errors, Func<T, bool> match) : base(text, errors, match) { }

        public IEnumerable<T> Apply(IEnumerable<T> data) => valid ? data.Where(m_Match) : Enumerable.Empty<T>();
    }

    public static class SearchUtils
    {
        /// <summary>"splitCamelCase2Words" → "split", "Camel", "Case2", "Words"; all-capital runs stay together.</summary>
        public static string[] SplitCamelCase(string source)
        {
            if (string.IsNullOrEmpty(source)) return Array.Empty<string>();
            return Regex.Split(source, @"(?<!^)(?=[A-Z][a-z])|(?<=[a-z0-9])(?=[A-Z])").Where(s => s.Length > 0).ToArray();
        }
    }
}
