/*
 * Passes the target type, and optionally canEditMultiObjects, straight to CustomAttribute without
 * adding behaviour of its own.
 */
using System;
using LogicToolkit.Editors;

namespace Reflection
{
    class NodeEditorAttribute : CustomAttribute
    {
        public NodeEditorAttribute(Type type) : base(type)
        {
        }

        public NodeEditorAttribute(Type type, bool canEditMultiObjects) : base(type, canEditMultiObjects)
        {
        }
    }
}
