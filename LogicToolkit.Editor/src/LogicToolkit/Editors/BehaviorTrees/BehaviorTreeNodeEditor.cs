/*
 * Sets up the editor view of a behavior-tree node: its parent input port in the header, and a
 * decorator list, the action and a services list in the body. The port field created in
 * OnSetupElement is exposed through GetPort to controls such as the abort flags field.
 * OnInitialize reads that port to re-sort the ports of connected parent wires and save the new
 * order. GetSearchableTypes adds the concrete type of the assigned action.
 */
using System;
using System.Collections.Generic;
using LogicToolkit;
using LogicToolkit.BehaviorTrees;
using LogicToolkit.Editors;
using Connectors;
using Localization;
using Metadata;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors.BehaviorTrees
{
    [CustomNodeEditor(typeof(BehaviorTreeNode))]
    internal class BehaviorTreeNodeEditor : NodeEditor
    {
        private NodeComponentList headerLabel;
        private NodeComponentList footerLabel;
        private PortField inputEdgePort;

        internal PortField GetPort() => inputEdgePort;

        private protected override void OnInitializeView()
        {
            base.OnInitializeView();
            // Assigned after the base call, so this value replaces any value the base sets.
            sortOrder = 10;
        }

        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            // Built from the serialized parent-port property named by BehaviorTreeNode.
            // OnInitialize and GetPort rely on this assignment having run.
            inputEdgePort = new PortField(NodeProperty.FindPropertyRelative(BehaviorTreeNode.GetParentPortFieldName()));
            GetNodeView().SetHeader(inputEdgePort);
        }

        internal override void OnInitialize()
        {
            base.OnInitialize();

            // Re-sort the connected parent ports whenever the input edge is modified.
            foreach (long portHashCode in inputEdgePort.PortConnector.GetConnectedWireIds(PortType.Input))
            {
                // Wires without a registered editor are skipped.
                if (!GraphEditor.TryGetWireEditor(portHashCode, out PortTooltipController connectedWireEditor))
                {
                    continue;
                }

                // Only outputs that use OutputBehaviorTreePortRule are sorted, and only a sort
                // that returns true is written back.
                if (!(connectedWireEditor.OutputPortConnector is OutputBehaviorTreePortRule behaviorTreeWirePort && behaviorTreeWirePort.SortPortsByPosition(GraphEditor)))
                {
                    continue;
                }

                // Applies the re-sorted order to the serialized object so the change is kept.
                behaviorTreeWirePort.Property.serializedObject.ApplyModifiedProperties();
            }
        }

        public override VisualElement CreateElement()
        {
            var element = new VisualElement();

            // Add Periods
            headerLabel = new NodeComponentList(this, NodeProperty.FindPropertyRelative(BehaviorTreeNode.GetDecoratorsFieldName()));
            headerLabel.AddToClassList(StringTable.GetString648());
            element.Add(headerLabel);

            // Add Action
            var actionElement = new NodeComponentElement(this, null){showHeader = false};
            // The action element hides its own header and is bound to the node's single component
            // property.
            actionElement.BindSerializedProperty(NodeProperty.FindPropertyRelative(BehaviorTreeNode.GetComponentFieldName()));
            element.Add(actionElement);

            // Add FrameCount
            footerLabel = new NodeComponentList(this, NodeProperty.FindPropertyRelative(BehaviorTreeNode.GetServicesFieldName()));
            footerLabel.AddToClassList(StringTable.GetString649());
            element.Add(footerLabel);

            return element;
        }

        public override void GetSearchableTypes(HashSet<Type> searchTypes)
        {
            base.GetSearchableTypes(searchTypes);

            // Limit the search to the Action type
            var actionProperty = NodeProperty.FindPropertyRelative(BehaviorTreeNode.GetComponentFieldName());
            // Adds the runtime type of the assigned action rather than the declared type; nothing
            // is added when no action is set.
            object action = ManagedReferenceEditor<ComponentItem>.GetReference(actionProperty);
            if (action != null)
            {
                searchTypes.Add(action.GetType());
            }
        }
    }
}
