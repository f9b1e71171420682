/*
 * RuntimeAssemblies takes a one-time snapshot, in its static constructor, of the loaded assemblies
 * that are neither dynamic nor marked with AssemblyIsEditorAssembly. From those assemblies,
 * TypeCache builds one flat read-only list of types, again only once. Attribute and implementation
 * queries scan that list and return a TypeList that stores indices into it, and each result is
 * cached per queried type. Because both snapshots are taken in static constructors, assemblies
 * loaded afterwards never appear. TypeList is a read-only view: every mutating member throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;
using Assembly = System.Reflection.Assembly;


namespace Internal
{
	internal static class RuntimeAssemblies
	{
		public static readonly ReadOnlyCollection<Assembly> Assemblies;

		static RuntimeAssemblies()
		{
			Assemblies = null;

			var result = new List<Assembly>();

			var assemblies = GetAssemblies();
			if (assemblies is not null)
				foreach (var assembly in assemblies)
				{
					// Runtime-emitted assemblies and those marked as editor assemblies are left
					// out of the snapshot.
					if (assembly.IsDynamic)
						continue;

					if (assembly.IsDefined(typeof(AssemblyIsEditorAssembly)))
						continue;

					result.Add(assembly);
				}

			// AsReadOnly wraps the list, and no other reference to the list is kept, so the
			// snapshot cannot change after this point.
			Assemblies = result.AsReadOnly();
		}

		private static Assembly[] GetAssemblies()
		{
			return
				AppDomain.CurrentDomain.GetAssemblies();
		}
	}
	
	internal static class TypeCache
	{
		public static readonly ReadOnlyCollection<Type> Types;
		
		/// <summary>
		/// Result caches keyed by the queried type. Entries are never evicted, and a cached index
		/// list stays correct because Types does not change after the static constructor.
		/// </summary>
		private static Dictionary<Type, TypeList> _TypeToAttributeTypeListCache = new();
		private static Dictionary<Type, TypeList> _TypeToImplementationTypeListCache = new();

		static TypeCache()
		{
			Types = null;

			var result = new List<Type>();

			// Reading RuntimeAssemblies here runs its static constructor first, so the assembly
			// snapshot is always taken before the type snapshot.
			var assemblies = RuntimeAssemblies.Assemblies;
			if (assemblies is not null)
				for (var i = 0; i < assemblies.Count; i++)
				{
					var assembly = assemblies[i];

					// GetTypes throws ReflectionTypeLoadException if any type in the assembly
					// fails to load; the types that did load are then taken from the exception.
					Type[] types;
					try { types = assembly.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types; }
					// e.Types holds null for each type that failed to load; those entries and
					// compiler-generated types such as closure and iterator classes are dropped.
					foreach (var type in types)
					{
						if (type is null || type.IsDefined(typeof(CompilerGeneratedAttribute)))
							continue;

						result.Add(type);
					}
				}

			Types = result.AsReadOnly();
		}

		/// <summary>
		/// Get list of types on which the attribute <paramref name="targetType"/> is defined, inherited attributes included.
		/// </summary>
		public static TypeList GetTypesWithAttribute(Type targetType)
		{
			// Arguments are checked before the cache lookup, so a null or non-attribute type
			// throws on every call and is never cached.
			if (targetType == null)
				throw new ArgumentNullException(StringTable.GetString39());

			if (!typeof(Attribute).IsAssignableFrom(targetType))
				throw new ArgumentException(StringTable.GetString40(), StringTable.GetString39());

			if (!_TypeToAttributeTypeListCache.TryGetValue(targetType, out var typeObjCollection))
			{
				var list = new List<int>();

				for (var i = 0; i < Types.Count; i++)
				{
					var type = Types[i];
					if (!type.IsDefined(targetType, true))
						continue;

					// Stores the position in Types, not the Type itself; for example, a match at
					// Types[42] adds 42, which TypeList maps back through TypeCache.Types.
					list.Add(i);
				}

				typeObjCollection = new TypeList(list.ToArray());
				_TypeToAttributeTypeListCache.Add(targetType, typeObjCollection);
			}

			return typeObjCollection;
		}

		/// <inheritdoc cref="GetTypesWithAttribute(Type)"/>
		public static TypeList GetTypesWithAttribute<T>() where T : Attribute
		{
			return GetTypesWithAttribute(typeof(T));
		}
		
		/// <summary>
		/// Get list of types other than <paramref name="targetType"/> that implement it, including interface and generic types.
		/// </summary>
		public static TypeList GetImplementations(Type targetType)
		{
			if (targetType == null)
				throw new ArgumentNullException(StringTable.GetString41());

			// Value types are rejected with ArgumentException before any lookup.
			if (targetType.IsValueType)
				throw new ArgumentException(StringTable.GetString42(), StringTable.GetString41());
			
			if (!_TypeToImplementationTypeListCache.TryGetValue(targetType, out var typeObjCollection))
			{
				var list = new List<int>();
				
				for (var i = 0; i < Types.Count; i++)
				{
					var type = Types[i];
					// The target itself is excluded; whether a candidate counts is decided by
					// TypeUtility.IsImplementedTo(target, candidate).
					if (type != targetType && TypeUtility.IsImplementedTo(targetType, type))
						list.Add(i);
				}

				typeObjCollection = new TypeList(list.ToArray());
				_TypeToImplementationTypeListCache.Add(targetType, typeObjCollection);
			}

			return typeObjCollection;
		}

		/// <inheritdoc cref="GetImplementations(Type)"/>
		public static TypeList GetImplementations<T>() where T : class
		{
			return GetImplementations(typeof(T));
		}

		/// <summary>
		/// Holds only an int array of positions in TypeCache.Types, so copying the struct shares
		/// the array and stays valid because that list is fixed.
		/// </summary>
		public struct TypeList : IList<Type>, System.Collections.IList
		{
			[NonSerialized]
			private readonly int[] _Indices;

			internal TypeList(int[] indexSet) => _Indices = indexSet;
			
			public readonly int Count => _Indices.Length;

			public readonly bool IsReadOnly => true;
			
			public readonly bool IsFixedSize => true;

			public readonly bool IsSynchronized => true;

			readonly object System.Collections.ICollection.SyncRoot => null;

			public Type this[int index]
			{
				readonly get
				{
					// The range check gives a message with the index and the count; for example,
					// index 5 on a 5-item list throws.
					if (index < 0 || index >= _Indices.Length)
						throw new IndexOutOfRangeException(string.Format(StringTable.GetString86(), index, _Indices.Length));
					return GetTypeAt(index);
				}
				set { ThrowNoChanges(); }
			}

			public readonly bool Contains(Type item) => IndexOf(item) != -1;
			public readonly bool Contains(object item) => IndexOf(item) != -1;
			public TypeListEnumerator GetTypeEnumerator() => new(ref this);

			public readonly void CopyTo(Type[] array, int arrayIndex)
			{
				if (array == null)
					throw new ArgumentNullException(StringTable.GetString87());

				if (arrayIndex < 0)
					throw new ArgumentOutOfRangeException(StringTable.GetString88());

				// Needs room for every item: with 3 items and arrayIndex 8, array.Length must be
				// at least 11.
				if (arrayIndex + _Indices.Length > array.Length)
					throw new ArgumentOutOfRangeException(StringTable.GetString88());

				CopyTypesTo(array, arrayIndex);
			}
			
			public readonly void CopyTo(Array array, int arrayIndex)
			{
				if (array == null)
					throw new ArgumentNullException(StringTable.GetString87());

				if (array.Rank != 1)
					throw new ArgumentException(StringTable.GetString87());

				if (arrayIndex < 0)
					throw new ArgumentOutOfRangeException(StringTable.GetString88());

				if (arrayIndex + _Indices.Length > array.Length)
					throw new ArgumentOutOfRangeException(StringTable.GetString88());

				// Only an actual Type[] is accepted; an object[] of the right length still throws
				// ArrayTypeMismatchException.
				if (array is not Type[] typeArray)
					throw new ArrayTypeMismatchException(StringTable.GetString87());

				CopyTypesTo(typeArray, arrayIndex);
			}

			public readonly int IndexOf(Type item)
			{
				if (item is null)
					throw new ArgumentNullException(StringTable.GetString89());

				for (var i = 0; i < _Indices.Length; i++)
				{
					// Linear scan that compares Type references with ==, so its cost grows with
					// Count.
					if (item == GetTypeAt(i))
						return i;
				}

				return -1;
			}

			public readonly int IndexOf(object item)
			{
				if (item is null)
					throw new ArgumentNullException(StringTable.GetString89());

				if (item is not Type itemAsType)
					throw new ArgumentException(StringTable.GetString90());

				return IndexOf(itemAsType);
			}

			private readonly Type GetTypeAt(int index) => TypeCache.Types[_Indices[index]];

			private readonly void CopyTypesTo(Type[] array, int arrayIndex)
			{
				// The second bound is already guaranteed by the range checks in both CopyTo
				// overloads.
				for (var i = 0; i < _Indices.Length && i < array.Length - arrayIndex; i++)
					array[i + arrayIndex] = GetTypeAt(i);
			}
			
			IEnumerator<Type> IEnumerable<Type>.GetEnumerator() => GetTypeEnumerator();
			
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetTypeEnumerator();

			void ICollection<Type>.Add(Type item) => ThrowNoChanges();
			void ICollection<Type>.Clear() => ThrowNoChanges();
			bool ICollection<Type>.Remove(Type item) { ThrowNoChanges(); return false; }
			void IList<Type>.Insert(int index, Type item) => ThrowNoChanges();
			void IList<Type>.RemoveAt(int index) => ThrowNoChanges();
			
			object System.Collections.IList.this[int index]
			{
				get => this[index];
				set => ThrowNoChanges();
			}
			
			int System.Collections.IList.Add(object value) { ThrowNoChanges(); return -1; }
			void System.Collections.IList.Clear() => ThrowNoChanges();
			void System.Collections.IList.Insert(int index, object value) => ThrowNoChanges();
			void System.Collections.IList.Remove(object value) => ThrowNoChanges();
			void System.Collections.IList.RemoveAt(int index) => ThrowNoChanges();
			private static void ThrowNoChanges() => throw new NotSupportedException(StringTable.GetString91());

			public struct TypeListEnumerator : IEnumerator<Type>
			{
				private readonly TypeList _List;

				private int _Current;

				internal TypeListEnumerator(ref TypeList list)
				{
					_List = list;
					_Current = -1;
				}

				public void Dispose() { }

				/// <summary>
				/// _Current starts at -1, so the first MoveNext moves to 0; after the end, Current
				/// throws through the indexer's range check.
				/// </summary>
				public bool MoveNext()
				{
					_Current++;
					return _Current < _List.Count;
				}

				public readonly Type Current => _List[_Current];

				void System.Collections.IEnumerator.Reset() => _Current = -1;

				readonly object System.Collections.IEnumerator.Current => Current;
			}
		}
	}
}
