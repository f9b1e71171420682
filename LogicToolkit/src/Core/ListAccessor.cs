/*
 * Gives a non-generic IListAccessor over collections whose element type is known only at runtime,
 * with one instance per element type. Each operation asks the IValueGetter for the list as
 * ICollection, IList or IEnumerable of T0, and for the element as T0. If either cannot be
 * supplied, it does nothing and reports false, -1 or 0; otherwise it forwards to the collection's
 * own method. Results come back through the bool return or an IValueSetter.
 */
namespace Core;

using LogicToolkit;
using System.Collections.Generic;
using System.Linq;

internal class ListAccessor<T0> : IListAccessor
{
    public bool AddElement(IValueGetter listGetter, IValueGetter elementGetter)
    {
        ICollection<T0> list;
        T0 element;
        // Both getters must succeed. The list is read first, and the element getter is skipped if
        // that fails. Fixed-size collections such as arrays still satisfy ICollection but throw
        // from Add.
        if (listGetter.TryGetValue<ICollection<T0>>(out list!) && elementGetter.TryGetValue<T0>(out element!))
        {
            list.Add(element);
            return true;
        }
        return false;
    }

    public bool InsertElement(IValueGetter listGetter, int index, IValueGetter elementGetter)
    {
        IList<T0> list;
        T0 element;
        if (listGetter.TryGetValue<IList<T0>>(out list!) && elementGetter.TryGetValue<T0>(out element!))
        {
            // The index is passed through unchecked, so range errors come from the list itself.
            list.Insert(index, element);
            return true;
        }
        return false;
    }

    public bool RemoveElement(IValueGetter listGetter, IValueGetter elementGetter)
    {
        ICollection<T0> list;
        T0 element;
        if (listGetter.TryGetValue<ICollection<T0>>(out list!) && elementGetter.TryGetValue<T0>(out element!))
        {
            // Returns the list's own result, so false can also mean the element was not present.
            return list.Remove(element);
        }
        return false;
    }

    public bool SetElement(IValueGetter listGetter, int index, IValueGetter elementGetter)
    {
        IList<T0> list;
        T0 element;
        if (listGetter.TryGetValue<IList<T0>>(out list!) && elementGetter.TryGetValue<T0>(out element!))
        {
            list[index] = element;
            return true;
        }
        return false;
    }

    public bool GetElement(IValueGetter listGetter, int index, IValueSetter elementSetter)
    {
        IList<T0> list;
        if (listGetter.TryGetValue<IList<T0>>(out list!))
        {
            T0 element = list[index];
            // The element is read before the setter is tried, so a bad index throws even if the
            // setter would refuse the value.
            return elementSetter.TrySetValue<T0>(in element);
        }
        return false;
    }

    public bool Contains(IValueGetter listGetter, IValueGetter elementGetter)
    {
        ICollection<T0> list;
        T0 element;
        if (listGetter.TryGetValue<ICollection<T0>>(out list!) && elementGetter.TryGetValue<T0>(out element!))
        {
            return list.Contains(element);
        }
        return false;
    }

    public int IndexOf(IValueGetter listGetter, IValueGetter elementGetter)
    {
        IList<T0> list;
        T0 element;
        if (listGetter.TryGetValue<IList<T0>>(out list!) && elementGetter.TryGetValue<T0>(out element!))
        {
            return list.IndexOf(element);
        }
        // This -1 matches the not-found result of IList.IndexOf, so callers cannot tell a missing
        // list from a missing element.
        return -1;
    }

    public int Count(IValueGetter listGetter)
    {
        // A list that cannot be supplied reads as empty.
        if (listGetter.TryGetValue<ICollection<T0>>(out var list))
        {
            return list.Count;
        }

        return 0;
    }

    public void RemoveAt(IValueGetter listGetter, int index)
    {
        if (listGetter.TryGetValue<IList<T0>>(out var list))
        {
            list.RemoveAt(index);
        }
    }

    public void Clear(IValueGetter listGetter)
    {
        if (listGetter.TryGetValue<ICollection<T0>>(out var list))
        {
            list.Clear();
        }
    }

    public bool ToArray(IValueGetter input, IValueSetter output)
    {
        IEnumerable<T0> source;
        if (input.TryGetValue<IEnumerable<T0>>(out source!))
        {
            // An input that already is a T0[] is handed on as the same instance, not copied, so
            // later writes through either reference are shared.
            T0[]? result = source as T0[];
            if (result == null)
            {
                result = source.ToArray<T0>();
            }
            return output.TrySetValue<T0[]>(result!);
        }
        return false;
    }

    public bool ToList(IValueGetter input, IValueSetter output)
    {
        IEnumerable<T0> source;
        if (input.TryGetValue<IEnumerable<T0>>(out source!))
        {
            // Same reuse rule as ToArray: an existing List<T0> is passed through unchanged.
            List<T0>? result = source as List<T0>;
            if (result == null)
            {
                result = source.ToList<T0>();
            }
            return output.TrySetValue<List<T0>>(result!);
        }
        return false;
    }
}
