/*
 * Provides a flags field for AbortFlags whose choices depend on the node's parent. When attached
 * to a panel, the field finds its node's parent input port through BehaviorTreeNodeEditor.GetPort.
 * It listens to that port's attach events and connection changes, and drops those listeners on
 * detach or when the port changes. Each time, UpdateChoices offers every AbortFlags value unless a
 * connected parent is not a Selector; in that case only Self is offered. AbortFlagsDrawer builds
 * this field for AbortFlags properties.
 */
using System.Collections.Generic;
using System.Linq;
using App.Blackboard.Data;
using LogicToolkit.BehaviorTrees;
using LogicToolkit.Editors;
using LogicToolkit.Editors.BehaviorTrees;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Controls
{
    /// <summary>
    /// Flags field that restricts its selection depending on the parent node.
    /// </summary>
    internal class AbortFlagsField : EnumFlagsField
    {
        /// <summary>
        /// Parent input port of the enclosing node; null while detached or when the node has no
        /// BehaviorTreeNodeEditor.
        /// </summary>
        private PortField parentPortField;

        public override List<int> choicesMasks
        {
            get => base.choicesMasks;
            // Outside assignments are dropped, so only UpdateChoices, writing through base, sets
            // the masks.
            set { }
        }

        public override List<string> choices
        {
            get => base.choices;
            set
            {
                // Only an empty list gets through; other outside lists are dropped and the
                // parent-based choices stay in place.
                if (value.Count == 0)
                {
                    base.choices = value;
                }
            }
        }

        public AbortFlagsField(string label) : base(label)
        {
            // Attach and detach both route to TrackParentPort overloads, so port listeners exist
            // only while the field is in a panel.
            RegisterCallback<AttachToPanelEvent>(TrackParentPort);
            RegisterCallback<DetachFromPanelEvent>(TrackParentPort);
        }

        private void TrackParentPort(AttachToPanelEvent evt)
        {
            var behaviorTreeNodeEditor = GetFirstOfType<NodeElement>()?.GetEditor() as BehaviorTreeNodeEditor;
            var newParentPortField = behaviorTreeNodeEditor?.GetPort();
            if (parentPortField != newParentPortField)
            {
                // Removes the old port's listeners and clears the reference before the new port is
                // stored and hooked.
                TrackParentPort();
                parentPortField = newParentPortField;

                if (parentPortField != null)
                {
                    // Track current attach state of input edge port and its connections.
                    parentPortField.RegisterCallback<AttachToPanelEvent>(UpdateChoices);
                    parentPortField.ConnectionChanged += TrackParentPort;
                }
            }

            // Runs even when the port is unchanged, so reattaching refreshes the choices.
            UpdateChoices();
        }

        private void UpdateChoices(AttachToPanelEvent evt)
        {
            UpdateChoices();
        }

        private void TrackParentPort()
        {
            if (parentPortField != null)
            {
                parentPortField.UnregisterCallback<AttachToPanelEvent>(UpdateChoices);
                parentPortField.ConnectionChanged -= TrackParentPort;
                parentPortField = null;
            }
        }

        /// <summary>
        /// Limits the choices depending on whether the parent is a selector.
        /// </summary>
        private void UpdateChoices()
        {
            // Stays true when there is no port, no connector or no resolvable connected parent,
            // and then every flag is offered.
            var parentIsSelector = true;
            if (parentPortField != null && parentPortField.PortConnector != null)
            {
                // Find the node connected as input
                foreach (long portHashCode in parentPortField.PortConnector.GetConnectedWireIds(PortType.Input))
                {
                    if (!parentPortField.GetGraphView().GetGraphEditor().TryGetWireEditor(portHashCode, out PortTooltipController wireEditor))
                    {
                        continue;
                    }

                    var componentElement = wireEditor.OutputPortField.GetFirstOfType<NodeComponentElement>();
                    if (componentElement == null)
                    {
                        continue;
                    }

                    var parentType = componentElement.EditorProxy.ReferenceType;
                    // Selector parents keep the full set; the first connected parent of another
                    // type restricts the choices and ends the loop.
                    if (typeof(Selector).IsAssignableFrom(parentType))
                    {
                        continue;
                    }

                    parentIsSelector = false;
                    break;
                }
            }

            if (parentIsSelector)
            {
                base.choicesMasks = EnumValueCache<AbortFlags>.EnumValueCodes.ToList();
                base.choices = EnumValueCache<AbortFlags>.EnumNames.ToList();
            }
            else
            {
                base.choicesMasks = new List<int> { (int)AbortFlags.Self };
                base.choices = new List<string> { ObjectNames.NicifyVariableName(AbortFlags.Self.ToString()) };
            }
        }

        private void TrackParentPort(DetachFromPanelEvent evt)
        {
            TrackParentPort();
        }

        /// <summary>
        /// Handler for ConnectionChanged; the flag it receives is unused, and every change
        /// recomputes the choices.
        /// </summary>
        private void TrackParentPort(bool obj)
        {
            UpdateChoices();
        }
    }

    [CustomPropertyDrawer(typeof(AbortFlags))]
    internal class AbortFlagsDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            var enumField = new AbortFlagsField(preferredLabel);
            // preferredLabel is the label Unity supplies for the property being drawn.
            enumField.BindProperty(property);
            return enumField;
        }
    }
}
