using System;
using LogicToolkit;
using UnityEngine;


namespace Core
{
	/// <summary>
	/// Specifies target type for the CustomPropertyDrawer
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	[IgnoreGenerator]
	internal class ObjectTypeAttribute : PropertyAttribute
	{
		public readonly Type ObjType;

		public ObjectTypeAttribute(Type type)
		{
			ObjType = type;
		}
	}
}
