/*
 * Value key built from assembly, namespace and type-name strings. Equality compares all three with
 * string ==, and the hash combines the same three, so equal keys hash alike. default(TypeIdentity)
 * has all three null and equals any other default.
 */
using System;
using System.Diagnostics;
using LogicToolkit;


namespace Core
{
	[Serializable]
	[IgnoreGenerator]
	internal struct TypeIdentity : IEquatable<TypeIdentity>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Assembly;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Namespace;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Name;

		public readonly string GetAssemblyName() => _Assembly;
		private void SetAssemblyName(string value) => _Assembly = value;

		public readonly string GetNamespaceName() => _Namespace;
		private void SetNamespaceName(string value) => _Namespace = value;

		public readonly string GetTypeName() => _Name;
		private void SetTypeName(string value) => _Name = value;

		/// <summary>
		/// The this() call zero-initializes the fields first, because the constructor calls
		/// instance setters before every field has been assigned.
		/// </summary>
		public TypeIdentity(string assembly, string @namespace, string name) : this()
		{
			SetAssemblyName(assembly);
			SetNamespaceName(@namespace);
			SetTypeName(name);
		}

		public bool Equals(TypeIdentity other)
		{
			return other.GetAssemblyName() == GetAssemblyName() && other.GetNamespaceName() == GetNamespaceName() && other.GetTypeName() == GetTypeName();
		}

		public override bool Equals(object obj)
		{
			return obj is TypeIdentity kvp && Equals(kvp);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(GetAssemblyName(), GetNamespaceName(), GetTypeName());
		}
	}
}
