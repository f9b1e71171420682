/*
 * Has the same constructors as NodeEditorAttribute, but AttributeUsage limits it to classes, stops
 * subclasses inheriting it and allows several instances, so one class can list multiple types.
 */
using System;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEditor.ShortcutManagement;
using UnityEngine.UIElements;

namespace Reflection
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    class RepeatableNodeEditorAttribute : CustomAttribute
    {
        public RepeatableNodeEditorAttribute(Type type) : base(type)
        {
        }

        public RepeatableNodeEditorAttribute(Type type, bool canEditMultiObjects) : base(type, canEditMultiObjects)
        {
        }
    }
}
