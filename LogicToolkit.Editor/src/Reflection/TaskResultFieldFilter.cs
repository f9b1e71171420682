/*
 * Field binding for task nodes. It hides the TaskNode field whose name matches a StringTable
 * entry, and it is enabled only when the node's component type, or else the target type, carries
 * HideResultFieldAttribute directly or by inheritance.
 */
using System.Reflection;

using Localization;
using LogicToolkit;
using PropertyDrawers;

namespace Reflection
{
    [NodeEditor(typeof(TaskNode))]
    internal class TaskResultFieldFilter : FieldBindingBase
    {
        protected override void OnChanged()
        {
            var type = Owner.FindComponentType(TargetType) ?? TargetType;
            IsEnabled = type.IsDefined(typeof(HideResultFieldAttribute), true);
        }

        public override bool IsFieldSupported(FieldInfo field)
        {
            if (field.DeclaringType == typeof(TaskNode) && field.Name == StringTable.GetString567())
            {
                return false;
            }

            return true;
        }
    }
}
