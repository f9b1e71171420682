/*
 * Stores a type as assembly, namespace and type-name strings that Unity can serialize, and
 * resolves the Type from them when needed. Building from a Type fills the strings through
 * TypeNameResolver.SplitTypeName and marks the value as resolved; the string constructor defers
 * resolution until the Type is read. Deserialization resolves at once, and if the resolver reports
 * a changed name, the strings are rewritten from the resolved type. Equality compares Type objects
 * only when both sides are resolved and otherwise compares the strings.
 */
using System;
using Core;
using EncodedStrings;
using UnityEngine;


namespace LogicToolkit
{
	/// <summary>
	/// Container for serializable types.
	/// </summary>
	[Serializable]
	[IgnoreGenerator]
	public struct SerializableType : IEquatable<SerializableType>, ISerializationCallbackReceiver
	{
		[SerializeField]
		private string _TypeName;
		
		[SerializeField]
		private string _Namespace;
		
		[SerializeField]
		private string _AssemblyName;
		
		[NonSerialized]
		private bool _HasCached;
		
		[NonSerialized]
		private Type _Type;

		internal static string TypeCaption() => StringTable.GetString48();
		internal static string NamespaceCaption() => StringTable.GetString49();
		internal static string AssemblyCaption() => StringTable.GetString50();
		
		public Type Type
		{
			get
			{
				// Lazily resolves on first read when the value was built from strings.
				if (!_HasCached)
					CacheType();
				
				return _Type;
			}
		}

		internal readonly string TypeNameValue() => _TypeName;
		internal readonly string NamespaceValue() => _Namespace;
		internal readonly string AssemblyNameValue() => _AssemblyName;
		internal static string GetTypeNameFieldName() => nameof(_TypeName);
		internal static string GetNamespaceFieldName() => nameof(_Namespace);
		internal static string GetAssemblyNameFieldName() => nameof(_AssemblyName);

		public SerializableType(Type type)
		{
			_Type = type;
			TypeNameResolver.SplitTypeName(_Type, out _AssemblyName, out _Namespace, out _TypeName);
			_HasCached = true;
		}
		
		internal SerializableType(string assemblyName, string namespaceString, string typeName)
		{
			_Type = null;
			_HasCached = false;
			_AssemblyName = assemblyName;
			_Namespace = namespaceString;
			_TypeName = typeName;
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			CacheType();
		}

		private void CacheType()
		{
			_Type = TypeNameResolver.GetType(_AssemblyName, _Namespace,
				_TypeName, out var changed);

			// When the resolver reports a change, the stored strings are replaced by the resolved
			// type's names, so the next serialization writes the new names.
			if (changed)
				TypeNameResolver.SplitTypeName(_Type, out _AssemblyName, out _Namespace, out _TypeName);

			_HasCached = true;
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}

		public readonly override bool Equals(object obj)
		{
			return (obj is SerializableType type) && Equals(type);
		}

		public readonly bool Equals(SerializableType other)
		{
			// Compares Type only when both sides are resolved; for example, one resolved value and
			// one built from strings fall back to comparing the three strings.
			if (_Type is not null && other._Type is not null)
				return _Type == other._Type;

			return _AssemblyName == other._AssemblyName && _Namespace == other._Namespace &&
			       _TypeName == other._TypeName;
		}

		public readonly override int GetHashCode()
		{
			// The hash uses only the strings, so it does not depend on whether _Type has been
			// resolved.
			return HashCode.Combine(_AssemblyName, _Namespace, _TypeName);
		}

		public readonly override string ToString()
		{
			return TypeNameResolver.BuildQualifiedName(_AssemblyName, _Namespace, _TypeName);
		}
		
		public static bool operator ==(SerializableType x, SerializableType y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(SerializableType x, SerializableType y)
		{
			return !x.Equals(y);
		}
	}
}
