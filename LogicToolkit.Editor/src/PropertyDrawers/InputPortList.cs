/*
 * Editor list of input-port arguments, bound to a child list of the given property. It creates an
 * InputPortController for each row, passing that row's index, item and argument data.
 */
using LogicToolkit;

using UnityEditor;

namespace PropertyDrawers
{
    internal class InputPortList : SerializedListElement<InputPortItem, InputDataPortWithType>
    {
        public InputPortList(SerializedProperty property)
            : base(property.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.OutputArgument>.Label()))
        {
        }

        protected override ArgumentElement<InputPortItem, InputDataPortWithType> CreateController(int index, InputPortItem item, Internal.ArgumentBase data)
        {
            return new InputPortController(index, item, data);
        }
    }
}
