/*
 * Repeatable, non-inherited class attribute that passes an inspected node type, and optionally a
 * useForChildren flag, on to CustomAttribute.
 */
using System;

namespace LogicToolkit.Editors
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class CustomNodeEditor : CustomAttribute
    {
        public CustomNodeEditor(Type inspectedType) : base(inspectedType)
        {
        }

        public CustomNodeEditor(Type inspectedType, bool useForChildren) : base(inspectedType, useForChildren)
        {
        }
    }
}
