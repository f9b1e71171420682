using LogicToolkit;

using UnityEditor;

namespace PropertyDrawers
{
    /// <summary>
    /// Lists the input entries found under the map's items path, one InputPortController each.
    /// </summary>
    internal class InputPortList : SerializedListElement<InputPortItem, InputDataPortWithType>
    {
        public InputPortList(SerializedProperty property)
            : base(property.FindPropertyRelative(Blackboard2.ReferenceMap<UniqueId, ComponentTypes.InputEntry>.GetItemsPath()))
        {
        }

        protected override ArgumentElement<InputPortItem, InputDataPortWithType> CreateController(int index, InputPortItem item, Blackboard2.VariableData data)
        {
            return new InputPortController(index, item, data);
        }
    }
}
