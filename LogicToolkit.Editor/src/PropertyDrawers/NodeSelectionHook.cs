/*
 * On editor load, subscribes to node lists from NodeListRegistry and, while the debug-graph user
 * setting is on, opens the last node of each list in LogicEditorWindow.
 */
using System.Collections.Generic;
using System.Linq;
using App.Blackboard.Data;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;

namespace PropertyDrawers
{
    [InitializeOnLoad]
    static class NodeSelectionHook
    {
        static NodeSelectionHook()
        {
            NodeListRegistry.SubscribeToNodes(
                delegate(List<Node> selection)
                {
                    var node = selection.Last();
                    if (UserSettings.instance.GetDebugGraphOpen())
                        LogicEditorWindow.OpenNode(node);
                });
        }
    }
}
