/*
 * Editor list of output-value arguments, bound to a child list of the given property. It creates
 * an OutputFieldController for each row, passing that row's index, item and argument data.
 */
using LogicToolkit;

using UnityEditor;

namespace PropertyDrawers
{
    internal class OutputFieldList : SerializedListElement<OutputValueItem, OutputDataPortWithType>
    {
        public OutputFieldList(SerializedProperty property)
            : base(property.FindPropertyRelative(Internal.IdentifiedList<UniqueId, Core.InputArgument>.Label()))
        {
        }

        protected override ArgumentElement<OutputValueItem, OutputDataPortWithType> CreateController(int index, OutputValueItem item, Internal.ArgumentBase data)
        {
            return new OutputFieldController(index, item, data);
        }
    }
}
