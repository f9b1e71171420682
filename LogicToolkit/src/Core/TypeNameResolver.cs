/*
 * Splits types into assembly, namespace and type-name parts, builds names back from those parts,
 * and resolves parts to a Type. GetType calls ResolveType under one lock. ResolveType caches every
 * result, failures included, and first tries Type.GetType on the rebuilt qualified name. If that
 * fails, TryResolveSpecialType looks the identity up in a table of types renamed with
 * MovedFromAttribute, which EnsureMovedTypes builds once. Otherwise it builds generic, array,
 * pointer and by-ref types by resolving their parts recursively. Types found through this path are
 * flagged with resolvedByFallback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EncodedStrings;
using Internal;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Core
{
	internal static class TypeNameResolver
	{
		/// <summary>
		/// Matches the signature of the method bound in EnsureMovedTypes, which reports a type's
		/// former assembly, namespace and class name.
		/// </summary>
		private delegate bool SplitNameDelegate(Type p0, out string p1, out string p2, out string p3);

		/// <summary>
		/// Maps a former identity to the current type and also stores composite types built by
		/// TryResolveSpecialType. It is created lazily and only reached through GetType, under
		/// cacheLock.
		/// </summary>
		private static Dictionary<TypeIdentity, Type> movedTypes;

		public static void SplitTypeName(Type type, out string assemblyName, out string namespaceName, out string typeName)
		{
			if (type is null)
			{
				assemblyName = StringTable.GetString11();
				namespaceName = StringTable.GetString11();
				typeName = StringTable.GetString11();
				return;
			}

			assemblyName = type.Assembly.GetName().Name;
			namespaceName = type.Namespace ?? StringTable.GetString11();
			// Strips the namespace plus one separator character from FullName. For namespace A.B
			// and full name A.B.C+D this leaves C+D, keeping the nested type marker.
			var prefixLength = namespaceName.Length;
			if (prefixLength > 0) prefixLength++;
			var fullName = type.FullName;
			typeName = fullName.Substring(prefixLength);
		}

		public static string BuildQualifiedName(string assemblyName, string namespaceName, string typeName)
		{
			if (!string.IsNullOrEmpty(namespaceName)) return namespaceName + StringTable.GetString51() + typeName + StringTable.GetString52() + assemblyName;
			return typeName + StringTable.GetString52() + assemblyName;
		}

		public static void SplitAssemblyQualifiedName(string qualifiedName, out string assemblyName, out string namespaceName, out string typeName)
		{
			var suffixStart = -1;
			// Each marker is located by its last occurrence, and the earliest of these ends the
			// assembly name, so any suffix after it is dropped.
			var firstMarker = qualifiedName.LastIndexOf(StringTable.GetString53(), StringComparison.Ordinal);
			if (firstMarker != -1) suffixStart = firstMarker;
			var secondMarker = qualifiedName.LastIndexOf(StringTable.GetString54(), StringComparison.Ordinal);
			if (secondMarker != -1 && (suffixStart < 0 || suffixStart > secondMarker)) suffixStart = secondMarker;
			var thirdMarker = qualifiedName.LastIndexOf(StringTable.GetString55(), StringComparison.Ordinal);
			if (thirdMarker != -1 && (suffixStart < 0 || suffixStart > thirdMarker)) suffixStart = thirdMarker;
			var separator = -1;
			if (suffixStart >= 0)
			{
				// The separator is searched for only before the suffix and spans two characters,
				// hence the +2 when the assembly name is cut out.
				separator = qualifiedName.LastIndexOf(StringTable.GetString52(), suffixStart - 1, StringComparison.Ordinal);
				assemblyName = qualifiedName.Substring(separator + 2, suffixStart - (separator + 2));
			}
			else
			{
				separator = qualifiedName.LastIndexOf(StringTable.GetString52(), StringComparison.Ordinal);
				assemblyName = qualifiedName.Substring(separator + 2);
			}

			var fullName = qualifiedName.Substring(0, separator);
			var dot = fullName.IndexOf(StringTable.GetString56(), StringComparison.Ordinal);
			// When the GetString56 marker appears, the namespace split uses the last dot before
			// it, so dots inside generic arguments are ignored.
			if (dot >= 0) dot = fullName.LastIndexOf('.', dot - 1);
			else dot = fullName.LastIndexOf('.');
			if (dot >= 0)
			{
				namespaceName = fullName.Substring(0, dot);
				typeName = fullName.Substring(dot + 1);
			}
			else
			{
				namespaceName = StringTable.GetString11();
				typeName = fullName;
			}
		}

		private static void EnsureMovedTypes()
		{
			// Built only once; later calls reuse the table.
			if (movedTypes is not null) return;
			movedTypes = new Dictionary<TypeIdentity, Type>();
			var assembly = typeof(MovedFromAttribute).Assembly;
			var helperType = assembly.GetType(StringTable.GetString57(), false);
			var method = helperType.GetMethod(StringTable.GetString58(), BindingFlags.Static | BindingFlags.NonPublic);
			var getMovedFrom = (SplitNameDelegate)method.CreateDelegate(typeof(SplitNameDelegate));
			var types = TypeCache.GetTypesWithAttribute<MovedFromAttribute>().GetTypeEnumerator();
			try
			{
				while (types.MoveNext())
				{
					var type = types.Current;
					if (!getMovedFrom(type, out var oldAssembly, out var oldNamespace, out var oldName)) continue;
					SplitTypeName(type, out var assemblyName, out var namespaceName, out var typeName);
					// Parts the attribute leaves null default to the type's current parts. A '/'
					// in a former name becomes '+' to match FullName nesting.
					if (oldAssembly is null) oldAssembly = assemblyName;
					if (oldNamespace is null) oldNamespace = namespaceName;
					if (oldName is null) oldName = typeName;
					else oldName = oldName.Replace('/', '+');
					var key = new TypeIdentity(oldAssembly, oldNamespace, oldName);
					movedTypes[key] = type;
				}
			}
			finally
			{
				types.Dispose();
			}
		}

		private static bool TryResolveSpecialType(TypeIdentity identity, out Type type)
		{
			EnsureMovedTypes();
			// A renamed type wins. Otherwise the ending of the name picks a generic, array,
			// pointer or by-ref construction.
			if (movedTypes.TryGetValue(identity, out type)) return true;
			var typeName = identity.GetTypeName();
			if (typeName.EndsWith(StringTable.GetString59(), StringComparison.Ordinal))
			{
				var argumentsStart = typeName.IndexOf(StringTable.GetString60(), StringComparison.Ordinal);
				var definitionName = typeName.Substring(0, argumentsStart);
				var definition = ResolveType(identity.GetAssemblyName(), identity.GetNamespaceName(), definitionName, out _);
				if (definition is null) return false;
				argumentsStart++;
				var arguments = typeName.Substring(argumentsStart, typeName.Length - argumentsStart - 1);
				var start = 0;
				// depth starts at -1, so the first '[' of each argument reaches 0 and marks its
				// start, while deeper brackets stay inside it. For "[X],[G[[Z]]]" the arguments
				// read are X and G[[Z]].
				var depth = -1;
				var argumentTypes = new System.Collections.Generic.List<Type>();
				for (var i = 0; i < arguments.Length; i++)
				{
					if (arguments[i] == '[')
					{
						depth++;
						if (depth == 0) start = i + 1;
					}
					else if (arguments[i] == ']')
					{
						if (depth == 0)
						{
							var argumentName = arguments.Substring(start, i - start);
							SplitAssemblyQualifiedName(argumentName, out var argumentAssembly, out var argumentNamespace, out var argumentTypeName);
							var argumentType = ResolveType(argumentAssembly, argumentNamespace, argumentTypeName, out _);
							// Any unresolved argument fails the whole generic type.
							if (argumentType is null) return false;
							argumentTypes.Add(argumentType);
						}

						depth--;
					}
				}

				// Built composite types go into movedTypes, and ResolveType caches them as well.
				type = definition.MakeGenericType(argumentTypes.ToArray());
				movedTypes.Add(identity, type);
				return true;
			}
			if (typeName.EndsWith(StringTable.GetString61(), StringComparison.Ordinal))
			{
				var bracket = typeName.LastIndexOf(StringTable.GetString56(), StringComparison.Ordinal);
				var elementName = typeName.Substring(0, bracket);
				var elementType = ResolveType(identity.GetAssemblyName(), identity.GetNamespaceName(), elementName, out _);
				if (elementType is null) return false;
				// The rank is the number of characters after the marker. Two or more gives a
				// multi-dimensional array; otherwise a single-dimension array is made.
				var rank = typeName.Length - (bracket + 1);
				if (rank >= 2) type = elementType.MakeArrayType(rank);
				else type = elementType.MakeArrayType();
				movedTypes.Add(identity, type);
				return true;
			}
			if (typeName.EndsWith('*'))
			{
				var pointedName = typeName.Substring(0, typeName.Length - 1);
				var pointedType = ResolveType(identity.GetAssemblyName(), identity.GetNamespaceName(), pointedName, out _);
				if (pointedType is null) return false;
				type = pointedType.MakePointerType();
				movedTypes.Add(identity, type);
				return true;
			}
			if (typeName.EndsWith(StringTable.GetString62(), StringComparison.Ordinal))
			{
				var referencedName = typeName.Substring(0, typeName.Length - 1);
				var referencedType = ResolveType(identity.GetAssemblyName(), identity.GetNamespaceName(), referencedName, out _);
				if (referencedType is null) return false;
				type = referencedType.MakeByRefType();
				movedTypes.Add(identity, type);
				return true;
			}
			return false;
		}

		public static Type GetType(string assemblyName, string namespaceName, string typeName, out bool resolvedByFallback)
		{
			// Monitor locks are reentrant, so the recursive ResolveType calls from
			// TryResolveSpecialType run inside the same lock.
			lock (cacheLock) return ResolveType(assemblyName, namespaceName, typeName, out resolvedByFallback);
		}

		private static Type ResolveType(string assemblyName, string namespaceName, string typeName, out bool resolvedByFallback)
		{
			// An empty type or assembly name returns null without touching the cache.
			if (!string.IsNullOrEmpty(typeName) && !string.IsNullOrEmpty(assemblyName))
			{
				var key = new TypeIdentity(assemblyName, namespaceName, typeName);
				if (!cache.TryGetValue(key, out var result))
				{
					var type = Type.GetType(BuildQualifiedName(assemblyName, namespaceName, typeName), false);
					resolvedByFallback = false;
					// Only names that Type.GetType cannot load go to the fallback. A null type is
					// still cached, so a failed lookup is not retried.
					if (type is null) resolvedByFallback = TryResolveSpecialType(key, out type);
					result = new TypeLookupResult(type, resolvedByFallback);
					cache.Add(key, result);
				}

				resolvedByFallback = result.ResolvedByFallback;
				return result.ResolvedType;
			}

			resolvedByFallback = false;
			return null;
		}
		/// <summary>
		/// The cached outcome of one lookup: the type, which may be null, and whether it came from
		/// the fallback path.
		/// </summary>
		public class TypeLookupResult
		{
			public readonly Type ResolvedType;
			public readonly bool ResolvedByFallback;
			public TypeLookupResult(Type resolvedType, bool resolvedByFallback)
			{
				ResolvedType = resolvedType;
				ResolvedByFallback = resolvedByFallback;
			}
		}

		private static readonly object cacheLock = new();
		private static Dictionary<TypeIdentity, TypeLookupResult> cache = new();
	}
}
