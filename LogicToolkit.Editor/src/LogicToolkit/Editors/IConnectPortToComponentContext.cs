/*
 * Tries to connect a node's port to a serialized component property and reports the outcome as a
 * bool.
 */
using UnityEditor;

namespace LogicToolkit.Editors
{
    public interface IConnectPortToComponentContext
    {
        bool Connect(NodeEditor nodeEditor, SerializedProperty componentProperty, PortFieldAssignor portFieldAssignor);
    }
}
