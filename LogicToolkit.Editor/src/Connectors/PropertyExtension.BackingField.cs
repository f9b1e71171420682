/*
 * Holds a serializable description of a property: its attribute flags, reflected type, getter and
 * setter models, read and write flags, and one more stored flag that IsStatic returns. Each field
 * has a one-line getter, and the attributes and the read and write flags also have internal
 * setters. The type and the accessor models can only be assigned through their public fields.
 */
using System;
using System.Reflection;
using Reflection;

namespace Connectors
{
	[Serializable]
	internal class PropertyDescriptor : MemberInfoBase
	{
		public PropertyAttributes _Attributes;

		public ReflectedType _PropertyType;

		public PropertyAccessor _GetMethod;

		public PropertyAccessor _SetMethod;

		public bool _CanRead;

		public bool _CanWrite;

		public bool _HasDefaultValue;

		public PropertyAttributes GetAttributes() => _Attributes;

		internal void SetAttributes( PropertyAttributes attributes ) => _Attributes = attributes;

		public ReflectedType GetPropertyType() => _PropertyType;

		public PropertyAccessor GetGetMethod() => _GetMethod;

		public PropertyAccessor GetSetMethod() => _SetMethod;

		public bool CanRead() => _CanRead;

		internal void SetCanRead( bool value ) => _CanRead = value;

		public bool CanWrite() => _CanWrite;

		internal void SetCanWrite( bool value ) => _CanWrite = value;

		/// <summary>
		/// Reports the stored flag, set when the getter or setter is static.
		/// </summary>
		public override bool IsStatic() => _HasDefaultValue;

	}
}
