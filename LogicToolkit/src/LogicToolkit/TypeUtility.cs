/*
 * Finds the closed form of a generic type definition within a type, its interfaces or its
 * base-class chain. It builds on that to get array or list element types and to test assignability
 * against open generics. FindGenericType is the core, and the other helpers wrap it to return a
 * bool, the type arguments or the first argument.
 */
namespace LogicToolkit;

using EncodedStrings;
using System;
using System.Collections.Generic;
using System.Linq;

[IgnoreGenerator]
public static class TypeUtility
{
    internal static Type? FindGenericType(Type type, Type genericTypeDefinition, bool includeBaseTypes = true)
    {
        if (genericTypeDefinition == null)
        {
            throw new ArgumentNullException(StringTable.GetString71());
        }

        if (!genericTypeDefinition.IsGenericTypeDefinition)
        {
            throw new ArgumentException(StringTable.GetString72(), StringTable.GetString71());
        }

        // GetInterfaces on an interface does not include that interface itself, so an IList<int>
        // passed directly would otherwise never match IList<>.
        if (genericTypeDefinition.IsInterface && type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == genericTypeDefinition)
        {
            return type;
        }

        Type? current = type;
        while (current != null)
        {
            // For an interface definition, the interfaces of the starting type are searched. For a
            // class definition, each type in the chain is compared in turn, following BaseType
            // until it reaches null.
            if (genericTypeDefinition.IsInterface)
            {
                Type[] array = type.GetInterfaces().ToArray();
                int num = array.Length;
                for (int i = 0; i < num; i++)
                {
                    Type interfaceType = array[i];
                    if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == genericTypeDefinition)
                    {
                        return interfaceType;
                    }
                }
            }
            else if (current.IsGenericType && current.GetGenericTypeDefinition() == genericTypeDefinition)
            {
                return current;
            }

            // With includeBaseTypes false, only the first pass runs.
            if (!includeBaseTypes)
            {
                break;
            }

            current = current.BaseType;
        }

        return null;
    }

    internal static bool HasGenericType(Type type, Type genericTypeDefinition, bool includeBaseTypes = true) => TypeUtility.FindGenericType(type, genericTypeDefinition, includeBaseTypes) != null;

    internal static Type[]? FindGenericTypeArguments(Type type, Type genericTypeDefinition, bool includeBaseTypes = true) => TypeUtility.FindGenericType(type, genericTypeDefinition, includeBaseTypes)?.GenericTypeArguments;

    internal static Type? FindFirstGenericTypeArgument(Type type, Type genericTypeDefinition, bool includeBaseTypes = true)
    {
        Type[]? array = TypeUtility.FindGenericTypeArguments(type, genericTypeDefinition, includeBaseTypes);
        // Null means no match was found. The length check guards the index below.
        if (array == null || array.Length == 0)
        {
            return null;
        }

        return array[0];
    }

    /// <summary>
    /// int[] yields int through GetElementType. List&lt;string&gt; finds IList&lt;string&gt; among
    /// its interfaces and yields string. A type that implements only ICollection&lt;T&gt; or
    /// IEnumerable&lt;T&gt; yields null.
    /// </summary>
    public static Type? GetArrayOrListElementType(Type type)
    {
        if (type.IsArray)
        {
            return type.GetElementType();
        }

        return TypeUtility.FindFirstGenericTypeArgument(type, typeof(IList<>), false);
    }

    public static bool IsImplementedTo(Type baseType, Type type)
    {
        if (baseType == null || type == null)
        {
            return false;
        }

        // Plain assignability settles closed types. IList<> against List<int> fails here, because
        // an open definition is never assignable, and is decided by the generic search below.
        if (baseType.IsAssignableFrom(type))
        {
            return true;
        }

        // Only open generic definitions go on to the search.
        if (!baseType.IsGenericTypeDefinition)
        {
            return false;
        }

        return TypeUtility.HasGenericType(type, baseType, true);
    }
}
