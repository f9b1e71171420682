/*
 * Interface attribute that carries one Type, readable through the Type field.
 */
using System;
using LogicToolkit;


namespace Internal
{
	[AttributeUsage(AttributeTargets.Interface, Inherited = true)]
	[IgnoreGenerator]
	internal class InterfaceTypeAttribute : Attribute
	{
		public readonly Type Type;

		public InterfaceTypeAttribute(Type type)
		{
			Type = type;
		}
	}
}
