using System;

namespace LogicToolkit.Editors
{
	/// <summary>
	/// Determines which LogicObject type the decorated NodeComponent editor inspects.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
	public class CustomNodeComponentEditor : CustomAttribute
	{
		/// <summary>
		/// Applies to the given type only. Set useForChildren through the other constructor to
		/// cover derived types as well.
		/// </summary>
		public CustomNodeComponentEditor(Type inspectedType) : base(inspectedType)
		{
		}

		public CustomNodeComponentEditor(Type inspectedType, bool useForChildren) : base(inspectedType, useForChildren)
		{
		}
	}
}
