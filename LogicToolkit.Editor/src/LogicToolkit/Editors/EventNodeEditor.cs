/*
 * Editor for EventNode. The body holds the event interface index field in its own container,
 * followed by a headerless component element bound to the override id. The searchable types also
 * gain the runtime type of that override id reference when one is set.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using PropertyDrawers;
using Metadata;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(EventNode))]
    internal class EventNodeEditor : EventNodeBaseEditor
    {
        public override VisualElement CreateElement()
        {
            VisualElement root = new VisualElement();

            VisualElement eventReceiverContainer = new VisualElement();
            root.Add(eventReceiverContainer);

            SerializedProperty interfaceIndexProperty = NodeProperty.FindPropertyRelative(EventNode.EventInterfaceIndexPropertyName);
            PropertyField interfaceIndexField = PropertyFieldUtility.CreatePropertyField(interfaceIndexProperty, true, null);
            eventReceiverContainer.Add(interfaceIndexField);

            NodeComponentElement componentContainer = new NodeComponentElement(this, null)
            {
                showHeader = false
            };
            componentContainer.BindSerializedProperty(NodeProperty.FindPropertyRelative(EventNode.OverrideIdPropertyName));
            root.Add(componentContainer);

            return root;
        }

        public override void GetSearchableTypes(HashSet<System.Type> searchTypes)
        {
            base.GetSearchableTypes(searchTypes);

            // Adds the concrete type of the assigned override id object. With no reference set,
            // only the base types are added, and the hash set ignores a type that is already
            // present.
            SerializedProperty idProperty = NodeProperty.FindPropertyRelative(EventNode.OverrideIdPropertyName);
            object overrideId = ManagedReferenceEditor<ComponentItem>.GetReference(idProperty);
            if (overrideId != null)
            {
                searchTypes.Add(overrideId.GetType());
            }
        }
    }
}
