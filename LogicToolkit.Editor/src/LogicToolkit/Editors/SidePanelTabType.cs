/*
 * Side panel tabs; InspectorName sets the label Unity shows for each value in enum fields.
 */
using UnityEngine;

namespace LogicToolkit.Editors
{
    internal enum SidePanelTabType
    {
        [InspectorName("Graphs")]
        Graphs,

        [InspectorName("Nodes")]
        Nodes,

        [InspectorName("Events")]
        Events,

        [InspectorName("Blackboard")]
        Blackboard,
    }
}
