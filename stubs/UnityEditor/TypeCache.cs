// Stand-in for Unity's UnityEditor.TypeCache: types and methods found by reflection over the loaded
// editor assemblies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.StandIn;

namespace UnityEditor
{
    /// <summary>
    /// Every query in this stub walks EditorAssemblies.Types by reflection and builds a new array
    /// on each call. Unity instead answers these queries from a type cache that it builds when the
    /// editor domain loads.
    /// </summary>
    public static class TypeCache
    {
        public struct TypeCollection : IList<Type>, IReadOnlyList<Type>
        {
            readonly Type[] m_Types;

            internal TypeCollection(Type[] types) { m_Types = types ?? Array.Empty<Type>(); }

            Type[] Items => m_Types ?? Array.Empty<Type>();

            public int Count => Items.Length;
            public bool IsReadOnly => true;
            public Type this[int index] { get => Items[index]; set => throw new NotSupportedException(); }
            public bool Contains(Type item) => Array.IndexOf(Items, item) >= 0;
            public int IndexOf(Type item) => Array.IndexOf(Items, item);
            public void CopyTo(Type[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);
            public void Add(Type item) => throw new NotSupportedException();
            public void Clear() => throw new NotSupportedException();
            public void Insert(int index, Type item) => throw new NotSupportedException();
            public bool Remove(Type item) => throw new NotSupportedException();
            public void RemoveAt(int index) => throw new NotSupportedException();

            public Enumerator GetEnumerator() => new Enumerator(Items);
            IEnumerator<Type> IEnumerable<Type>.GetEnumerator() => ((IEnumerable<Type>)Items).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

            public struct Enumerator : IEnumerator<Type>
            {
                readonly Type[] m_Types;
                int m_Index;

                internal Enumerator(Type[] types)
                {
                    m_Types = types;
                    m_Index = -1;
                }

                public Type Current => m_Types[m_Index];
                object IEnumerator.Current => Current;
                public bool MoveNext() => ++m_Index < m_Types.Length;
                public void Reset() => m_Index = -1;
                public void Dispose() { }
            }
        }

        public struct MethodCollection : IReadOnlyList<MethodInfo>
        {
            readonly MethodInfo[] m_Methods;

            internal MethodCollection(MethodInfo[] methods) { m_Methods = methods ?? Array.Empty<MethodInfo>(); }

            MethodInfo[] Items => m_Methods ?? Array.Empty<MethodInfo>();
            public int Count => Items.Length;
            public MethodInfo this[int index] => Items[index];
            public IEnumerator<MethodInfo> GetEnumerator() => ((IEnumerable<MethodInfo>)Items).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
        }

        public struct FieldInfoCollection : IReadOnlyList<FieldInfo>
        {
            readonly FieldInfo[] m_Fields;

            internal FieldInfoCollection(FieldInfo[] fields) { m_Fields = fields ?? Array.Empty<FieldInfo>(); }

            FieldInfo[] Items => m_Fields ?? Array.Empty<FieldInfo>();
            public int Count => Items.Length;
            public FieldInfo this[int index] => Items[index];
            public IEnumerator<FieldInfo> GetEnumerator() => ((IEnumerable<FieldInfo>)Items).GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
        }

        public static TypeCollection GetTypesDerivedFrom<T>() => GetTypesDerivedFrom(typeof(T));

        /// <summary>Every loaded type that derives from or implements the given one (not the type itself).</summary>
        public static TypeCollection GetTypesDerivedFrom(Type parentType)
        {
            if (parentType == null) return new TypeCollection(Array.Empty<Type>());
            return new TypeCollection(EditorAssemblies.Types.Where(t => t != parentType && Derives(t, parentType)).ToArray());
        }

        static bool Derives(Type type, Type parent)
        {
            if (parent.IsAssignableFrom(type)) return true;
            if (!parent.IsGenericTypeDefinition) return false;
            if (parent.IsInterface)
                return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == parent);
            for (var t = type.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == parent) return true;
            return false;
        }

        public static TypeCollection GetTypesWithAttribute<T>() where T : Attribute => GetTypesWithAttribute(typeof(T));

        public static TypeCollection GetTypesWithAttribute(Type attrType) =>
            new TypeCollection(EditorAssemblies.Types.Where(t => t.IsDefined(attrType, false)).ToArray());

        public static MethodCollection GetMethodsWithAttribute<T>() where T : Attribute => GetMethodsWithAttribute(typeof(T));

        public static MethodCollection GetMethodsWithAttribute(Type attrType)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            return new MethodCollection(EditorAssemblies.Types.SelectMany(t => t.GetMethods(flags)).Where(m => m.IsDefined(attrType, false)).ToArray());
        }

        public static FieldInfoCollection GetFieldsWithAttribute<T>() where T : Attribute => GetFieldsWithAttribute(typeof(T));

        public static FieldInfoCollection GetFieldsWithAttribute(Type attrType)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            return new FieldInfoCollection(EditorAssemblies.Types.SelectMany(t => t.GetFields(flags)).Where(f => f.IsDefined(attrType, false)).ToArray());
        }
    }
}
