/*
 * Builds the editor for a state node. The output port sits in the footer, and the body is a
 * component list over the node's statements. The context menu adds the component list's entries at
 * the clicked element's bounds. Type search reports the innermost type of each statement
 * component. componentList is set only in CreateElement, so the menu and the search depend on it
 * having run.
 */
using LogicToolkit.StateMachines;
using Metadata;
using PropertyDrawers;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors.StateMachines
{
    [CustomNodeEditor(typeof(StateNode))]
    internal class StateNodeEditor : ExecuteNodeEditor
    {
        NodeComponentList componentList;
        protected override void OnSetupElement()
        {
            base.OnSetupElement();
            var output = new PortField(NodeProperty.FindPropertyRelative(StateNode.Property_Output));
            GetNodeView().SetFooter(output);
        }

        public override void OnContextualMenu(ContextualMenuPopulateEvent e)
        {
            base.OnContextualMenu(e);
            DropdownMenu menu = e.menu;
            VisualElement target = e.target as VisualElement;
            componentList.BuildContextMenu(target.worldBound, menu);
        }

        public override VisualElement CreateElement()
        {
            SerializedProperty prop = NodeProperty.FindPropertyRelative(StateNode.Property_Statements);
            // Kept in a field because OnContextualMenu and GetSearchableTypes reuse this same
            // list.
            componentList = new NodeComponentList(this, prop);
            return componentList;
        }

        public override void GetSearchableTypes(HashSet<Type> searchTypes)
        {
            base.GetSearchableTypes(searchTypes);

            SerializedProperty lines = componentList.ComponentsProperty;
            for (int i = 0; i < lines.arraySize; i++)
            {
                SerializedProperty prop = lines.GetArrayElementAtIndex(i);
                var nodeComponent = ManagedReferenceEditor<ComponentItem>.GetReference(prop) as NodeComponent;
                // Unwraps extended components until a plain component or null is left; for
                // Extended(C), C's type is added.
                while (nodeComponent is ExtendedComponent ec)
                {
                    nodeComponent = ec.GetComponent();
                }
                // Null results, from empty entries or entries that are not NodeComponents, add no
                // type.
                if (nodeComponent != null)
                {
                    searchTypes.Add(nodeComponent.GetType());
                }
            }
        }
    }
}
