using LogicToolkit;

using UnityEditor;

namespace PropertyDrawers
{
    /// <summary>
    /// Lists the output entries found under the map's items path, one OutputFieldController each.
    /// </summary>
    internal class OutputFieldList : SerializedListElement<OutputValueItem, OutputDataPortWithType>
    {
        public OutputFieldList(SerializedProperty property)
            : base(property.FindPropertyRelative(Blackboard2.ReferenceMap<UniqueId, ComponentTypes.OutputEntry>.GetItemsPath()))
        {
        }

        protected override ArgumentElement<OutputValueItem, OutputDataPortWithType> CreateController(int index, OutputValueItem item, Blackboard2.VariableData data)
        {
            return new OutputFieldController(index, item, data);
        }
    }
}
