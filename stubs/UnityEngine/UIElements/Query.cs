// Stand-in for Unity's UQuery (UQueryExtensions.Q/Query, UQueryBuilder<T>, UQueryState<T>): depth-first search of an element tree by type,
// name and classes. The root element itself is matched too, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Q and Query build a UQueryBuilder that holds the root element and a list of predicates,
    /// where each Name, Class or Where call copies the list and adds one more. Build walks the tree
    /// depth-first in pre-order, starting with the root itself, and adds every element of type T
    /// that passes all predicates to a list. UQueryState then answers First, Last, AtIndex and
    /// ForEach from that fixed list, so it does not see later tree changes.
    /// </summary>
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement =>
            e.Query<T>(name, classes).Build().First();

        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) =>
            e.Query<VisualElement>(name, classes).Build().First();

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            e.Query<T>(name, className).Build().First();

        public static VisualElement Q(this VisualElement e, string name = null, string className = null) =>
            e.Query<VisualElement>(name, className).Build().First();

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) =>
            e.Query<VisualElement>(name, classes);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) =>
            e.Query<VisualElement>(name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            var b = new UQueryBuilder<T>(e);
            if (name != null)
                b = b.Name(name);
            if (classes != null)
                foreach (var c in classes)
                    if (c != null)
                        b = b.Class(c);
            return b;
        }

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            var b = new UQueryBuilder<T>(e);
            if (name != null)
                b = b.Name(name);
            if (className != null)
                b = b.Class(className);
            return b;
        }

        public static UQueryBuilder<VisualElement> Query(this VisualElement e) => new UQueryBuilder<VisualElement>(e);
    }

    public struct UQueryBuilder<T> : IEquatable<UQueryBuilder<T>> where T : VisualElement
    {
        readonly VisualElement m_Element;
        readonly List<Func<VisualElement, bool>> m_Filters;

        public UQueryBuilder(VisualElement visualElement) : this(visualElement, new List<Func<VisualElement, bool>>()) { }

        UQueryBuilder(VisualElement visualElement, List<Func<VisualElement, bool>> filters)
        {
            m_Element = visualElement;
            m_Filters = filters;
        }

        UQueryBuilder<T> With(Func<VisualElement, bool> f)
        {
            var list = new List<Func<VisualElement, bool>>(m_Filters ?? new List<Func<VisualElement, bool>>()) { f };
            return new UQueryBuilder<T>(m_Element, list);
        }

        public UQueryBuilder<T> Class(string classname) => With(e => e.ClassListContains(classname));
        public UQueryBuilder<T> Name(string id) => With(e => e.name == id);
        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate) => With(e => e is T t && selectorPredicate(t));
        /// <summary>
        /// In this stub, Active and NotActive test enabledInHierarchy, exactly like Enabled and
        /// NotEnabled. In Unity, Active matches the active (pressed) pseudo-state instead.
        /// </summary>
        public UQueryBuilder<T> Active() => With(e => e.enabledInHierarchy);
        public UQueryBuilder<T> NotActive() => With(e => !e.enabledInHierarchy);
        public UQueryBuilder<T> Enabled() => With(e => e.enabledInHierarchy);
        public UQueryBuilder<T> NotEnabled() => With(e => !e.enabledInHierarchy);
        public UQueryBuilder<T> Visible() => With(e => e.visible);
        public UQueryBuilder<T> NotVisible() => With(e => !e.visible);
        public UQueryBuilder<T> Focused() => With(e => e.focusController?.focusedElement == e);
        public UQueryBuilder<T> NotFocused() => With(e => e.focusController?.focusedElement != e);

        public UQueryBuilder<T2> OfType<T2>(string name = null, params string[] classes) where T2 : VisualElement
        {
            var b = new UQueryBuilder<T2>(m_Element, new List<Func<VisualElement, bool>>(m_Filters ?? new List<Func<VisualElement, bool>>()));
            if (name != null)
                b = b.Name(name);
            if (classes != null)
                foreach (var c in classes)
                    if (c != null)
                        b = b.Class(c);
            return b;
        }

        public UQueryBuilder<T2> Children<T2>(string name = null, params string[] classes) where T2 : VisualElement
        {
            var b = OfType<T2>(name, classes);
            var root = m_Element;
            return b.Where(e => e.hierarchy.parent == root);
        }

        public UQueryBuilder<T2> Descendents<T2>(string name = null, params string[] classes) where T2 : VisualElement
        {
            var root = m_Element;
            return OfType<T2>(name, classes).Where(e => e != root);
        }

        public UQueryState<T> Build()
        {
            var results = new List<T>();
            var filters = m_Filters ?? new List<Func<VisualElement, bool>>();
            if (m_Element != null)
                Collect(m_Element, filters, results);
            return new UQueryState<T>(results);
        }

        static void Collect(VisualElement e, List<Func<VisualElement, bool>> filters, List<T> results)
        {
            if (e is T t)
            {
                bool ok = true;
                foreach (var f in filters)
                {
                    if (!f(e))
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                    results.Add(t);
            }
            foreach (var c in e.HierarchyChildren.ToArray())
                Collect(c, filters, results);
        }

        public static implicit operator T(UQueryBuilder<T> s) => s.First();

        public T First() => Build().First();
        public T Last() => Build().Last();
        public List<T> ToList() => Build().ToList();
        public void ToList(List<T> results) => Build().ToList(results);
        public T AtIndex(int index) => Build().AtIndex(index);
        public void ForEach<T2>(List<T2> result, Func<T, T2> funcCall) => Build().ForEach(result, funcCall);
        public List<T2> ForEach<T2>(Func<T, T2> funcCall) => Build().ForEach(funcCall);
        public void ForEach(Action<T> funcCall) => Build().ForEach(funcCall);

        public bool Equals(UQueryBuilder<T> other) => m_Element == other.m_Element && Equals(m_Filters, other.m_Filters);
        public override bool Equals(object obj) => obj is UQueryBuilder<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Element, m_Filters);
        public static bool operator ==(UQueryBuilder<T> a, UQueryBuilder<T> b) => a.Equals(b);
        public static bool operator !=(UQueryBuilder<T> a, UQueryBuilder<T> b) => !a.Equals(b);
    }

    public struct UQueryState<T> : IEnumerable<T>, IEquatable<UQueryState<T>> where T : VisualElement
    {
        readonly List<T> m_Results;

        internal UQueryState(List<T> results) => m_Results = results;

        List<T> Results => m_Results ?? new List<T>();

        /// <summary>
        /// This stub starts a bare builder on the new element, so it keeps the type T but drops
        /// every name, class and Where filter. Unity's RebuildOn runs the same selection rules
        /// again on the other element.
        /// </summary>
        public UQueryState<T> RebuildOn(VisualElement element) => new UQueryBuilder<T>(element).Build();

        public T First() => Results.Count > 0 ? Results[0] : null;
        public T Last() => Results.Count > 0 ? Results[Results.Count - 1] : null;
        public void ToList(List<T> results) => results.AddRange(Results);
        public List<T> ToList() => new List<T>(Results);
        public T AtIndex(int index) => index >= 0 && index < Results.Count ? Results[index] : null;

        public void ForEach(Action<T> funcCall)
        {
            foreach (var t in Results.ToArray())
                funcCall(t);
        }

        public void ForEach<T2>(List<T2> result, Func<T, T2> funcCall)
        {
            foreach (var t in Results.ToArray())
                result.Add(funcCall(t));
        }

        public List<T2> ForEach<T2>(Func<T, T2> funcCall)
        {
            var result = new List<T2>();
            ForEach(result, funcCall);
            return result;
        }

        public Enumerator GetEnumerator() => new Enumerator(this);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            readonly List<T> m_List;
            int m_Index;

            internal Enumerator(UQueryState<T> state)
            {
                m_List = state.Results;
                m_Index = -1;
            }

            public T Current => m_List[m_Index];
            object IEnumerator.Current => Current;
            public bool MoveNext() => ++m_Index < m_List.Count;
            public void Reset() => m_Index = -1;
            public void Dispose() { }
        }

        public bool Equals(UQueryState<T> other) => m_Results == other.m_Results;
        public override bool Equals(object obj) => obj is UQueryState<T> other && Equals(other);
        public override int GetHashCode() => m_Results?.GetHashCode() ?? 0;
        public static bool operator ==(UQueryState<T> a, UQueryState<T> b) => a.Equals(b);
        public static bool operator !=(UQueryState<T> a, UQueryState<T> b) => !a.Equals(b);
    }
}
