/*
 * Assigns an event target, given as an owner object plus a unique id, to an invoke-event action or
 * a receive-event component. MatchField decides whether a field can take the event: invoke actions
 * always can, while receive components can only when the graph being edited is the event's graph.
 * TryAssignProperty binds the new property and writes the owner and id into its event
 * sub-property. For the invoke action, it also sets how the target graph is referenced.
 */
using System;
using System.Reflection;
using Connectors;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using UnityEditor;

namespace Reflection
{
    internal partial class EventFieldAssignor : FieldAssignor
    {
        public GraphEditor graphEditor;
        public Core.IControllerHost graphAsset;
        /// <summary>
        /// The event being assigned: Owner is the object that holds the event and Id selects it
        /// within that owner.
        /// </summary>
        public Internal.OwnerIdKey target;

        /// <summary>
        /// Always reports unassigned.
        /// </summary>
        internal override bool IsAssigned()
        {
            return false;
        }

        private protected override FieldAssignor.FoundType MatchField(Type type, FieldInfo field)
        {
            if (type == typeof(InvokeEventAction))
            {
                return FieldAssignor.FoundType.Found;
            }
            // A receive component can only listen to events in its own graph, so it matches only
            // when the graph open in the editor is the same instance as graphAsset.
            if (type == typeof(ReceiveEventComponent))
            {
                Core.IControllerHost currentGraph = graphEditor.GetGraphProperty().serializedObject.targetObject as Core.IControllerHost;
                if (ReferenceEquals(currentGraph, graphAsset))
                {
                    return FieldAssignor.FoundType.Found;
                }
            }
            return FieldAssignor.FoundType.NotAssignable;
        }

        /// <summary>
        /// Excludes exactly the two event-bearing types and accepts every other type.
        /// </summary>
        private protected override bool IsAssignableType(Type type)
        {
            return type != typeof(InvokeEventAction) && type != typeof(ReceiveEventComponent);
        }

        private protected override bool TryAssignProperty(Type type, SerializedProperty property, bool isNew)
        {
            SerializedProperty eventProperty;
            if (type == typeof(InvokeEventAction))
            {
                eventProperty = property.FindPropertyRelative(InvokeEventAction.GetEventFieldName());
                InvokeEventMenuContext.BindInvokeEvent(target.Owner, target.Id, property);
                Core.IControllerHost currentGraph = graphEditor.GetGraphProperty().serializedObject.targetObject as Core.IControllerHost;
                SerializedProperty targetProperty = property.FindPropertyRelative(InvokeEventAction.GetTargetFieldName());
                SerializedProperty container = InputFieldContainerProperty.GetContainerProperty(targetProperty);
                SerializedProperty constantType = ComponentConstantContainerProperty.GetConstantTypeProperty(container);
                // When the event lives in the edited graph, the target's constant type is set to
                // index 0. Otherwise it is set to index 1 and graphAsset is stored as the constant
                // value. That value is null when graphAsset is not a LogicPlayerBase.
                if (ReferenceEquals(currentGraph, graphAsset))
                {
                    constantType.enumValueIndex = 0;
                }
                else
                {
                    constantType.enumValueIndex = 1;
                    SerializedProperty valueProperty = ConstantContainerProperty.GetValueProperty(container);
                    valueProperty.objectReferenceValue = graphAsset as LogicPlayerBase;
                }
            }
            else if (type == typeof(ReceiveEventComponent))
            {
                eventProperty = property.FindPropertyRelative(ReceiveEventComponent.GetEventFieldName());
                ReceiveEventMenuCreator.BindReceiveEvent(target.Owner, target.Id, property);
            }
            else
            {
                // Any other type is rejected before the event sub-property is touched.
                return false;
            }
            // Both branches end here, writing the owner reference and then the id into the event
            // sub-property that the branch located.
            SerializedProperty ownerProperty = eventProperty.FindPropertyRelative(StringTable.GetString115());
            ownerProperty.objectReferenceValue = target.Owner;
            SerializedUniqueId idProperty = new SerializedUniqueId(eventProperty.FindPropertyRelative(StringTable.GetString116()));
            idProperty.SetValue(target.Id);
            return true;
        }
    }
}
