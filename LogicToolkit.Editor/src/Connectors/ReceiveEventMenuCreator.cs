/*
 * Builds the menu of events a ReceiveEventComponent can listen to, and fills in the new component
 * from the chosen item. Items come only from a LogicGraph being edited: its controller's own
 * events and those of each event interface it references. Each item keeps the owner and event id
 * in a ReceiveEventMenuContext. Its OnCreated writes the event reference, then calls
 * BindReceiveEvent to append one argument entry per event parameter.
 */
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using Reflection;
using System;
using UnityEditor;
using UnityEngine;

namespace Connectors
{
    [CustomTypeMenuCreator(typeof(ReceiveEventComponent))]
    class ReceiveEventMenuCreator : ComponentMenuCreator
    {
        /// <summary>
        /// Event field assignors are refused; others are accepted, though AddMenus lists nothing
        /// for object assignors.
        /// </summary>
        public override bool IsAcceptableAssignor(FieldAssignor fieldAssignor)
        {
            if (fieldAssignor is EventFieldAssignor)
            {
                return false;
            }

            return true;
        }

        internal static readonly string ReceiveMenuName = StringTable.GetString693();

        /// <summary>
        /// Adds one item per event under the receive menu, grouped when the type has a group name;
        /// an empty map adds nothing. The edited object's own events get a string-table label as
        /// their folder. Other owners get their name, with components shown by their GameObject's
        /// name.
        /// </summary>
        private void AddMenuItems(
            Internal.FunctionDefinitionMap events,
            UnityEngine.Object owner)
        {
            if (events.Count == 0)
            {
                return;
            }

            var path = ReceiveMenuName;
            var typeMenuInfo = TypeMenuInfo.Get(Type);
            if (!string.IsNullOrEmpty(typeMenuInfo.GroupName))
            {
                path = MenuPathUtility.Combine(
                    typeMenuInfo.GroupName, path);
            }

            UnityEngine.Object targetObject = GraphEditor.GetGraphProperty().serializedObject.targetObject;
            if (targetObject == owner)
            {
                path = MenuPathUtility.Combine(path, StringTable.GetString690());
            }
            else
            {
                UnityEngine.Object obj = owner;
                if (obj is UnityEngine.Component component)
                {
                    obj = component.gameObject;
                }
                path = MenuPathUtility.Combine(path, obj.name);
            }

            for (int i = 0; i < events.Count; i++)
            {
                var evt = events.GetAt(i);
                string menuUrl = MenuPathUtility.Combine(path, evt.GetName());

                var menuContext = new ReceiveEventMenuContext
                {
                    Target = owner,
                    EventId = evt.Id,
                };

                AddMenuItem(menuUrl, menuContext);
            }
        }

        protected override bool AddMenus()
        {
            // Dragged objects and non-connectable menus get no items; true is returned in both
            // cases.
            if (FieldAssignor is ObjectFieldAssignor)
            {
                return true;
            }
            if (!Connectable)
            {
                return true;
            }

            var graph = GraphEditor.GetNodeGraph();
            // Only a LogicGraph lists events; other graph kinds leave the menu empty.
            if (graph is LogicGraph)
            {
                var controller = graph.LogicController;
                AddMenuItems(controller.GetEventDefinitions(), GraphEditor.GetGraphProperty().serializedObject.targetObject);

                var list = controller.GetEventInterfaces();
                for (int j = 0; j < list.Count; j++)
                {
                    var eventInterface = list[j];
                    if (eventInterface == null)
                        continue;
                    AddMenuItems(eventInterface.EventDefinitions(), eventInterface);
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same lookup as the invoke binding: an owner that is not an INodeFactory, or an
        /// id missing from its map, leaves the arguments unchanged. Otherwise each parameter
        /// appends an entry to the output argument list, using the old array size as the index. For
        /// example, with 0 entries the first parameter lands at index 0 and the size becomes 1.
        /// </summary>
        internal static void BindReceiveEvent(
            UnityEngine.Object owner,
            UniqueId eventGUID,
            SerializedProperty property)
        {
            Internal.FunctionDefinitionMap map = null;
            var eventInterface = owner as Internal.INodeFactory;
            if (eventInterface != null)
            {
                map = eventInterface.CreateNode();
            }

            if (map != null &&
                map.TryGetById(eventGUID, out Internal.FunctionDefinition evt))
            {
                SerializedProperty propertyListProp =
                    property.FindPropertyRelative(
                        ReceiveEventComponent.GetArgumentsFieldName());
                SerializedProperty keyValuesProp = propertyListProp.FindPropertyRelative(
                    Internal.IdentifiedList<UniqueId, Core.OutputArgument>.Label());
                foreach (Internal.ArgumentBase portDataDefinition in evt.GetParameters())
                {
                    int i = keyValuesProp.arraySize++;
                    SerializedProperty element = keyValuesProp.GetArrayElementAtIndex(i);
                    using (var item = PooledPropertyEditor<InputPortItem>.Get(element))
                    {
                        item.SetId(portDataDefinition.Id);
                        item.SetTargetType(portDataDefinition.ValueType);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the chosen owner and event id until the component exists. OnCreated writes them
        /// into the event field and then binds the arguments, which are resolved from the same
        /// pair.
        /// </summary>
        private class ReceiveEventMenuContext : ITypeMenuContext
        {
            public UnityEngine.Object Target;
            public UniqueId EventId;

            public void OnCreated(SerializedProperty property)
            {
                SerializedProperty eventInfoProp = property.FindPropertyRelative(
                    ReceiveEventComponent.GetEventFieldName());
                SerializedProperty objectProp = eventInfoProp.FindPropertyRelative(
                    StringTable.GetString115());
                objectProp.objectReferenceValue = Target;

                SerializedUniqueId guidProp = new(
                    eventInfoProp.FindPropertyRelative(StringTable.GetString116()));
                guidProp.SetValue(EventId);

                BindReceiveEvent(
                    Target,
                    EventId,
                    property);
            }
        }
    }
}
