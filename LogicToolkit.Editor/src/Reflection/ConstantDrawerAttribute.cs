/*
 * Marks a drawer class with the constant attribute type it draws, for lookup by DrawerList.
 * Repeating it lets one drawer serve several attribute types, and Inherited = false keeps
 * subclasses from taking over the mapping.
 */
using System;
using LogicToolkit.Editors;

namespace Reflection
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    internal class ConstantDrawerAttribute : CustomAttribute
    {
        public ConstantDrawerAttribute(Type type) : base(type)
        {
        }

        public ConstantDrawerAttribute(Type type, bool useForChildren) : base(type, useForChildren)
        {
        }
    }
}
