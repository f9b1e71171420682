/*
 * Builds, once per program run, a list of convert node types that each declare a static bool
 * method taking two Types, and wraps each method as a predicate. GetMatchingTypes runs every
 * predicate for a source and target type pair, keeps the node types that answered true, and caches
 * that list per pair. HasMatchingType reports whether that list is non-empty. Setting enabled to
 * false makes both return empty results without reading or changing the cache.
 */
using System;
using System.Reflection;
using UnityEngine;
using LogicToolkit;
using Localization;
using ComponentTypes;

namespace PropertyDrawers
{
    internal static class ConvertibleTypeRegistry
    {
		  /// <summary>
		  /// The key compares both types for equality, and order matters: the pair (A, B) is a
		  /// different key from (B, A).
		  /// </summary>
		  private readonly struct TypePairKey : IEquatable<TypePairKey>
		  {
			  public readonly Type sourceType;
			  public readonly Type targetType;

			  public TypePairKey(Type sourceType, Type targetType)
			  {
				  this.sourceType = sourceType;
				  this.targetType = targetType;
			  }

			  public bool Equals(TypePairKey other)
			  {
				  return sourceType == other.sourceType && targetType == other.targetType;
			  }

			  public override bool Equals(object obj)
			  {
				  return obj is TypePairKey other && Equals(other);
			  }

			  public override int GetHashCode()
			  {
				  return HashCode.Combine(sourceType, targetType);
			  }
		  }

        private delegate bool TypePairPredicate(Type assignorType, Type assigneeType);
	  /// <summary>
	  /// Pairs a convert node type with the static predicate that node declares.
	  /// </summary>
	  private class TypeRule
	  {
		  public readonly Type ruleType;
		  public readonly TypePairPredicate predicate;

		  public TypeRule(Type ruleType, TypePairPredicate predicate)
		  {
			  this.ruleType = ruleType;
			  this.predicate = predicate;
		  }
	  }
        /// <summary>
        /// Node types whose static method will be invoked by the editor to verify if the node can handle conversion.
        /// </summary>
	  static System.Collections.Generic.List<TypeRule> s_AssignableMethods = new System.Collections.Generic.List<TypeRule>();
        /// <summary>
        /// Results are stored for every queried pair, including empty ones, and are never cleared,
        /// so predicates run only once for each pair.
        /// </summary>
        static System.Collections.Generic.Dictionary<TypePairKey, System.Collections.Generic.IReadOnlyList<Type>> Cache = new System.Collections.Generic.Dictionary<TypePairKey, System.Collections.Generic.IReadOnlyList<Type>>();
 		  /// <summary>
 		  /// This flag is checked on every call. Turning it back on returns the results cached
 		  /// earlier.
 		  /// </summary>
 		  public static bool enabled = true;
        static ConvertibleTypeRegistry()
        {
            // The looked-up method must take exactly two Type parameters.
            Type[] args = new Type[2] { typeof(Type), typeof(Type) };
            foreach (var type in Internal.TypeCache.GetImplementations(typeof(ConvertNode)))
            {
                // Abstract types and open generic types are skipped, since no node can be created
                // from them.
                if (type.IsAbstract || type.IsGenericTypeDefinition)
                    continue;

                // Ignore types flagged by their attribute.
                var rerouteAttribute = Core.AttributeCache.GetAttribute<Internal.NodeKindAttribute>(type);
                // A node kind attribute with any nonzero flags excludes the type.
                if (rerouteAttribute != null && rerouteAttribute.Attributes != 0)
                    continue;

                // Must have a static method accepting two types.
                var method = type.GetMethod(StringTable.GetString106(), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
                if (method == null)
                {
                    Debug.LogWarning(type.FullName + " must declare an instance method as (System.Type, System.Type) to indicate if it can convert the two types.");
                    continue;
                }

                // Must return boolean.
                if (method.ReturnType != typeof(bool))
                    continue;

                // Binding the static method directly lets each rule be called later without
                // reflection.
                TypePairPredicate handler = (TypePairPredicate)Delegate.CreateDelegate(typeof(TypePairPredicate), method);

                TypeRule assignableMethod = new TypeRule(type, handler);

                s_AssignableMethods.Add(assignableMethod);
            }
        }

        /// <summary>
        /// Types are returned in the order their rules were registered. When disabled, an empty
        /// array is returned.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<Type> GetMatchingTypes(Type assignorType, Type assigneeType)
        {
				if (enabled == false)
					return System.Array.Empty<Type>();

            TypePairKey fullName = new TypePairKey(assignorType, assigneeType);
            if (Cache.TryGetValue(fullName, out var types) == false)
            {
                var list = new System.Collections.Generic.List<Type>();

                foreach (var assignableMethod in s_AssignableMethods)
                {
                    // If a predicate throws, nothing is cached for this pair and the exception
                    // reaches the caller.
                    if (assignableMethod.predicate(assignorType, assigneeType))
                        list.Add(assignableMethod.ruleType);
                }
                Cache.Add(fullName, list);
                types = list;
            }

            return types;
        }

        public static bool HasMatchingType(Type assignorType, Type assigneeType)
        {
				if (enabled == false)
					return false;

            var array = GetMatchingTypes(assignorType, assigneeType);
            return array != null && array.Count > 0;
        }
    }
}
