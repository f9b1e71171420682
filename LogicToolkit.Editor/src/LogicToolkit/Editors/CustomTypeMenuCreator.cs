/*
 * Attribute that names the inspected type a class serves as a menu creator for. It can be applied
 * repeatedly, is not inherited, and passes useForChildren on to its base.
 */
using System;

namespace LogicToolkit.Editors
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class CustomTypeMenuCreator : CustomAttribute
    {
        public CustomTypeMenuCreator(Type inspectedType)
            : base(inspectedType)
        {
        }

        public CustomTypeMenuCreator(Type inspectedType, bool useForChildren)
            : base(inspectedType, useForChildren)
        {
        }
    }
}
