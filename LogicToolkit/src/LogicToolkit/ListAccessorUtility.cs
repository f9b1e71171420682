/*
 * Hands out one ListAccessor per element type, building it by reflection on the first request and
 * reusing it for later ones.
 */
namespace LogicToolkit;

using Core;
using System;
using System.Collections.Generic;

[IgnoreGenerator]
public static class ListAccessorUtility
{
    public static IListAccessor? GetListAccessor(Type? elementType)
    {
        // A null type gives null and adds nothing to the cache.
        if (elementType == null) return null;

        IListAccessor? listAccessor;
        if (!ListAccessorUtility.accessors.TryGetValue(elementType, out listAccessor))
        {
            // For example, typeof(int) closes ListAccessor<> as ListAccessor<int>, whose
            // parameterless constructor Activator then calls.
            Type type = typeof(ListAccessor<>).MakeGenericType(new Type[] { elementType });
            listAccessor = Activator.CreateInstance(type) as IListAccessor;
            ListAccessorUtility.accessors.Add(elementType, listAccessor);
        }

        return listAccessor;
    }

    private static Dictionary<Type, IListAccessor?> accessors = new Dictionary<Type, IListAccessor?>();
}
