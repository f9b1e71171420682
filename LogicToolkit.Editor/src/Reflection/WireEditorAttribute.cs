/*
 * Attribute naming the wire type an editor class handles, optionally covering its child classes;
 * several may be applied, and subclasses do not inherit it.
 */
using System;
using LogicToolkit.Editors;

namespace Reflection
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    class WireEditorAttribute : CustomAttribute
    {
        public WireEditorAttribute(Type aType) : base(aType)
        {
        }

        public WireEditorAttribute(Type aType, bool aEditorForChildClasses) : base(aType, aEditorForChildClasses)
        {
        }
    }
}
