/*
 * Builds the editor for a signal evaluation node: the output port goes in the footer, and the body
 * holds a reorderable list of evaluator ports and a component list over the node's input property.
 * CreateElement reads propEvaluators, which OnSetupElement assigns, so setup has to come first.
 * The context menu and type search both use componentList, which only CreateElement creates. Type
 * search reports the innermost concrete type of each component.
 */
using Localization;
using LogicToolkit.StateMachines;
using LogicToolkit.UnityEditorBridge.Extensions;
using Metadata;
using PropertyDrawers;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;
using PortListView = Metadata.PortListView;

namespace LogicToolkit.Editors.StateMachines
{
    [CustomNodeEditor(typeof(SignalEvaluationNode))]
    internal class SignalEvaluationNodeEditor : NodeEditor
    {

        /// <summary>
        /// Assigned only in CreateElement; OnContextualMenu and GetSearchableTypes dereference it.
        /// </summary>
        NodeComponentList componentList;
        /// <summary>
        /// Set during setup and read when the evaluator list is built and bound.
        /// </summary>
        SerializedProperty propEvaluators;
        PortListView evaluatorList;

        protected override void OnSetupElement()
        {
            base.OnSetupElement();
            propEvaluators = NodeProperty.FindPropertyRelative(SignalEvaluationNode.Property_Evaluators);
            var output = new PortField(NodeProperty.FindPropertyRelative(SignalEvaluationNode.Property_Output));
            GetNodeView().SetFooter(output);
        }

        public override void OnContextualMenu(ContextualMenuPopulateEvent e)
        {
            base.OnContextualMenu(e);
            DropdownMenu menu = e.menu;
            VisualElement target = e.target as VisualElement;
            // The clicked element's world bounds are handed to the component list along with the
            // menu it adds its entries to.
            componentList.BuildContextMenu(target.worldBound, menu);
        }

        public override VisualElement CreateElement()
        {
            var root = new VisualElement();

            var fields = new VisualElement();
            root.Add(fields);

            // Only the collapsed state adds the inspector and content USS classes to the fields
            // container.
            if (GetCollapsedState())
            {
                fields.AddToClassList(InspectorElement.ussClassName);
                fields.AddToClassList(contentClassName);
            }

            evaluatorList = new PortListView();
            // The list's picker shows the evaluators property's localized display name and its
            // tooltip.
            evaluatorList.PickerText = propEvaluators.GetLocalizedDisplayName();
            evaluatorList.PickerTooltip = propEvaluators.tooltip;
            evaluatorList.reorderable = true;
            evaluatorList.reorderMode = ListViewReorderMode.Animated;
            evaluatorList.Bind(propEvaluators);
            evaluatorList.AddToClassList(StringTable.GetString647());
            evaluatorList.AddToClassList(PortListView.ElementLabel);
            fields.Add(evaluatorList);

            componentList = new NodeComponentList(this, NodeProperty.FindPropertyRelative(SignalEvaluationNode.Property_Input));
            root.Add(componentList);

            return root;
        }

        public override void GetSearchableTypes(HashSet<Type> searchTypes)
        {
            base.GetSearchableTypes(searchTypes);

            SerializedProperty lines = componentList.ComponentsProperty;
            for (int i = 0; i < lines.arraySize; i++)
            {
                SerializedProperty prop = lines.GetArrayElementAtIndex(i);
                var nodeComponent = ManagedReferenceEditor<ComponentItem>.GetReference(prop) as NodeComponent;
                // Extended components wrap another component, and the loop unwraps until a plain
                // component or null remains. Example: Extended(Extended(C)) adds C's type.
                while (nodeComponent is ExtendedComponent ec)
                {
                    nodeComponent = ec.GetComponent();
                }
                // Empty entries, entries that are not NodeComponents, and wrappers that unwrap to
                // null add nothing.
                if (nodeComponent != null)
                {
                    searchTypes.Add(nodeComponent.GetType());
                }
            }
        }
    }
}
