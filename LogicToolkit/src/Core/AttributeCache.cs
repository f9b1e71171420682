/*
 * Caches each member's custom attributes in one process-wide dictionary guarded by a single lock,
 * so the reflection call runs once per member. The overloads all read through the array-returning
 * EnumerateAttributes and then filter it. They filter either by a runtime Type using
 * IsAssignableFrom or by a generic parameter using an as-cast. Each returns the first match or
 * lazily yields every match.
 */
namespace Core;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

internal static class AttributeCache
{
    /// <summary>
    /// A null member gives an empty array and is not cached. The returned array is the cached
    /// instance shared by every caller, so it must not be modified.
    /// </summary>
    public static Attribute[] EnumerateAttributes(MemberInfo member)
    {
        if (member == null)
        {
            return Array.Empty<Attribute>();
        }

        // Lookup and insert sit under the same lock. Without it, two threads could both miss and
        // the second Add would throw on the duplicate key.
        lock (AttributeCache.syncRoot)
        {
            Attribute[] @as;
            if (!AttributeCache.cache.TryGetValue(member, out @as))
            {
                @as = member.GetCustomAttributes().ToArray<Attribute>();
                AttributeCache.cache.Add(member, @as);
            }

            return @as;
        }
    }

    public static Attribute? FindAttribute(MemberInfo member, Type attributeType)
    {
        Attribute[] array = AttributeCache.EnumerateAttributes(member);
        int num = array.Length;
        for (int i = 0; i < num; i++)
        {
            Attribute attribute = array[i];
            Type type = attribute.GetType();
            // Derived attribute types also match, so asking for a base attribute type returns the
            // first subclass instance in the cached order.
            if (attributeType.IsAssignableFrom(type))
            {
                return attribute;
            }
        }

        return null;
    }

    public static T0? GetAttribute<T0>(MemberInfo member) where T0 : Attribute
    {
        Attribute[] array = AttributeCache.EnumerateAttributes(member);
        int num = array.Length;
        for (int i = 0; i < num; i++)
        {
            Attribute attribute = array[i];
            T0? t = attribute as T0;
            if (t != null)
            {
                return t;
            }
        }

        return default(T0);
    }

    /// <summary>
    /// As an iterator, nothing runs, including the cache lookup, until the result is enumerated.
    /// </summary>
    public static IEnumerable<Attribute> EnumerateAttributes(MemberInfo member, Type attributeType)
    {
        var array = AttributeCache.EnumerateAttributes(member);
        int num = array.Length;
        for (int i = 0; i < num; i++)
        {
            var attribute = array[i];
            if (attributeType.IsAssignableFrom(attribute.GetType()))
            {
                yield return attribute;
            }
        }

        yield break;
    }

    public static IEnumerable<T0> EnumerateAttributes<T0>(MemberInfo member) where T0 : Attribute
    {
        var array = AttributeCache.EnumerateAttributes(member);
        int num = array.Length;
        for (int i = 0; i < num; i++)
        {
            var attribute = array[i];
            T0? t = attribute as T0;
            if (t != null)
            {
                yield return t;
            }
        }

        yield break;
    }

    private static readonly object syncRoot = new object();

    private static readonly Dictionary<MemberInfo, Attribute[]> cache = new Dictionary<MemberInfo, Attribute[]>();
}
