/*
 * Builds the editor menu of events that an InvokeEventAction can call, and fills in a new action
 * from the chosen item. InvokeEventActionMenuCreator.AddMenus picks the event sources from the
 * current field assignor. A dragged object gives its own events, and an event interface field
 * gives that interface's events. Otherwise, when connectable, it lists the graph's own controller,
 * every event interface and logic asset in the project, and every other logic player in the same
 * prefab or scene. Each source goes through the FunctionDefinitionMap overload of AddMenuItems,
 * which builds a menu path and stores the event's owner, player and id in an
 * InvokeEventMenuContext. When the item is created, that context writes the target, the event
 * reference and one argument entry per event parameter into the serialized action.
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
    [CustomTypeMenuCreator(typeof(InvokeEventAction), true)]
    class InvokeEventActionMenuCreator : ComponentMenuCreator
    {
        /// <summary>
        /// Event field assignors get no items from this creator; every other assignor kind is
        /// accepted.
        /// </summary>
        public override bool IsAcceptableAssignor(FieldAssignor fieldAssignor)
        {
            if (fieldAssignor is EventFieldAssignor)
            {
                return false;
            }

            return true;
        }

        internal static readonly string DefaultMenuName = StringTable.GetString692();

        /// <summary>
        /// Adds one menu item per event in the map, all under a shared path; an empty map adds
        /// nothing, not even the folder. isMyself and logicPlayer go straight into each context,
        /// while isMyAssetChild and owner only shape the path.
        /// </summary>
        void AddMenuItems(
            Internal.FunctionDefinitionMap events,
            bool isMyself,
            bool isMyAssetChild,
            LogicPlayerBase logicPlayer,
            UnityEngine.Object owner,
            string subPath,
            bool isRoot = false)
        {
            if (events.Count == 0)
            {
                return;
            }

            // Root items sit directly under this string-table path and skip the group name,
            // sub-path and owner label built below.
            string path = StringTable.GetString0();
            if (!isRoot)
            {
                path = DefaultMenuName;
                var typeMenuInfo = TypeMenuInfo.Get(Type);
                if (!string.IsNullOrEmpty(typeMenuInfo.GroupName))
                {
                    path = MenuPathUtility.Combine(typeMenuInfo.GroupName, path);
                }

                if (!string.IsNullOrEmpty(subPath))
                {
                    path = MenuPathUtility.Combine(path, subPath);
                }

                // The controller's own events get a localized label as their last folder; event
                // interfaces listed by a controller are labelled by the owning object's name
                // instead.
                if (isMyAssetChild)
                {
                    path = MenuPathUtility.Combine(path, $"{StringTable.GetString112()}{L10n.Tr(StringTable.GetString690())}{StringTable.GetString114()}");
                }
                else
                {

                    UnityEngine.Object obj = owner;
                    // Owners passed for a LogicPlayer are its Asset, so the label uses the player
                    // when one is given. A component is then replaced by its GameObject, so an
                    // asset owned by a player on a "Door" object is listed under "Door".
                    if (owner is LogicAsset)
                    {
                        if (logicPlayer != null)
                        {
                            obj = logicPlayer;
                        }
                    }
                    if (obj is UnityEngine.Component component)
                    {
                        obj = component.gameObject;
                    }

                    path = MenuPathUtility.Combine(path, obj.name);
                }
            }

            for (int i = 0; i < events.Count; i++)
            {
                var evt = events.GetAt(i);
                string menuUrl = MenuPathUtility.Combine(path, evt.GetName());

                // The context keeps the owner and event id rather than the menu path, because
                // OnCreated writes exactly these into the new action's serialized fields.
                var menuContext = new InvokeEventMenuContext
                {
                    Assignor = FieldAssignor,
                    IsSelf = isMyself,
                    Player = logicPlayer,
                    Target = owner,
                    EventId = evt.Id,
                };

                AddMenuItem(menuUrl, menuContext);
            }
        }

        /// <summary>
        /// Lists a controller's own events, then the events of each event interface it references,
        /// skipping null interface slots. isMyself is true only when owner is the object whose
        /// graph is being edited, and the same flag is passed for the interface entries.
        /// </summary>
        private void AddMenuItems(
            LogicController controller,
            LogicPlayerBase logicPlayer,
            UnityEngine.Object owner,
            string subPath)
        {
            if (controller is null)
                return;

            UnityEngine.Object targetObject = GraphEditor.GetGraphProperty().serializedObject.targetObject;
            bool isMyself = targetObject == owner;
            AddMenuItems(
                controller.GetEventDefinitions(),
                isMyself,
                true,
                logicPlayer,
                owner,
                subPath);

            var list = controller.GetEventInterfaces();
            for (int j = 0; j < list.Count; j++)
            {
                var eventInterface = list[j];
                if (eventInterface == null)
                    continue;

                AddMenuItems(
                    eventInterface.EventDefinitions(),
                    isMyself,
                    false,
                    logicPlayer,
                    eventInterface,
                    subPath);
            }
        }

        /// <summary>
        /// Always returns true; the chosen branch only decides which event sources are listed.
        /// </summary>
        protected override bool AddMenus()
        {
            UnityEngine.Object targetObject = GraphEditor.GetGraphProperty().serializedObject.targetObject;
            switch (FieldAssignor)
            {
                // A dragged GameObject is resolved to its LogicPlayerBase, so dropping a scene
                // object lists the events of the player on it.
                case ObjectFieldAssignor objectFieldAssignor:
                    {
                        var obj = objectFieldAssignor.Obj;
                        if (obj is GameObject go)
                        {
                            obj = go.GetComponent<LogicPlayerBase>();
                        }

                        if (obj is Core.IControllerHost controller)
                        {
                            LogicPlayerBase behavior = obj as LogicPlayerBase;
                            // For a LogicPlayer the owner becomes its Asset while the player
                            // itself is kept as behavior, so the context can still reference the
                            // scene player.
                            if (behavior is LogicPlayer logicPlayer)
                            {
                                obj = logicPlayer.Asset;
                            }

                            AddMenuItems(
                                controller.LogicController,
                                behavior,
                                obj,
                                null);
                        }
                        else if (obj is EventInterfaceAsset @interface)
                        {
                            AddMenuItems(
                                @interface.EventDefinitions(),
                                false,
                                false,
                                null,
                                obj,
                                null);
                        }

                        return true;
                    }

                // An event interface field lists its events at the menu root by passing isRoot as
                // true.
                case EventInterfaceFieldAssignor eventInterfaceAssignor:
                    {
                        AddMenuItems(
                            eventInterfaceAssignor.eventInterface.EventDefinitions(),
                            false,
                            false,
                            null,
                            eventInterfaceAssignor.eventInterface,
                            null,
                            true);
                        return true;
                    }

                default:
                    {
                        // When not connectable, no items are added, yet true is still returned.
                        if (!Connectable)
                        {
                            return true;
                        }

                        var controller = GraphEditor.GetNodeGraph();
                        // The graph's own controller is listed first, with the edited object as
                        // both owner and player, so its entries get isMyself true and appear under
                        // a localized sub-folder.
                        AddMenuItems(
                            controller.LogicController,
                            targetObject as LogicPlayerBase,
                            targetObject,
                            $"{StringTable.GetString112()}{L10n.Tr(StringTable.GetString691())}{StringTable.GetString114()}");

                        // Every event interface asset and every logic asset found in the project
                        // is listed next, never as self and without a player.
                        foreach (var asset in AssetUtility.FindAssets<EventInterfaceAsset>(false))
                        {
                            AddMenuItems(
                                asset.EventDefinitions(),
                                false,
                                false,
                                null,
                                asset,
                                null);
                        }

                        foreach (var asset in AssetUtility.FindAssets<LogicAsset>(false))
                        {
                            AddMenuItems(
                                asset.LogicController.GetEventDefinitions(),
                                false,
                                false,
                                null,
                                asset,
                                null);
                        }

                        UnityEngine.Object currObj = GraphEditor.GetGraphProperty().serializedObject.targetObject;
                        // Other logic players are gathered only when the edited object is a
                        // LogicBehavior. Inside a prefab asset they come from the prefab's root
                        // hierarchy; otherwise they come from every root object of its scene.
                        if (currObj is LogicBehavior behavior)
                        {
                            GameObject currGo = behavior.gameObject;
                            if (PrefabUtility.IsPartOfPrefabAsset(currGo))
                            {
                                GameObject prefabGo = currGo.transform.root.gameObject;
                                AddMenuItems(prefabGo, behavior);
                            }
                            else
                            {
                                foreach (var rootGo in currGo.scene.GetRootGameObjects())
                                {
                                    AddMenuItems(rootGo, behavior);
                                }
                            }
                        }
                        return true;
                    }
            }
        }

        /// <summary>
        /// Lists the events of each LogicPlayerBase under go, inactive ones included, and skips the
        /// behavior being edited so its events are not listed twice. The GameObject name becomes
        /// the sub-path, and a LogicPlayer is represented by its Asset as owner.
        /// </summary>
        private void AddMenuItems(GameObject go, LogicPlayerBase currBehavior)
        {
            var logicBehaviors = go.GetComponentsInChildren<LogicPlayerBase>(true);
            foreach (var logicBehavior in logicBehaviors)
            {
                if (logicBehavior == currBehavior)
                {
                    continue;
                }

                UnityEngine.Object owner = logicBehavior;
                if (logicBehavior is LogicPlayer logicPlayer)
                {
                    owner = logicPlayer.Asset;
                }

                AddMenuItems(
                    logicBehavior.LogicController,
                    logicBehavior,
                    owner,
                    logicBehavior.gameObject.name);
            }
        }
    }
}

namespace Reflection
{
    /// <summary>
    /// Carries one chosen event from the menu to the moment the action is created. Player is null
    /// for items built from assets, so a null reference is written in that case.
    /// </summary>
    internal class InvokeEventMenuContext : ITypeMenuContext
    {
        public FieldAssignor Assignor;
        public bool IsSelf;
        public LogicPlayerBase Player;
        public UnityEngine.Object Target;
        public UniqueId EventId;

        /// <summary>
        /// Fills the new action in a fixed order: the target container, the assignor mark, the
        /// event reference, and last the argument list, which BindInvokeEvent derives from Target
        /// and EventId.
        /// </summary>
        public void OnCreated(SerializedProperty property)
        {
            SerializedProperty eventActionProp = property.FindPropertyRelative(
                InvokeEventAction.GetTargetFieldName());
            SerializedProperty entityProperty =
                InputFieldContainerProperty.GetContainerProperty(eventActionProp);
            SerializedProperty constantTypeProp =
                ComponentConstantContainerProperty.GetConstantTypeProperty(entityProperty);

            // Index 0 is used for the self case and needs no reference; any other case selects
            // index 1 and stores Player as the constant value.
            if (IsSelf)
            {
                constantTypeProp.enumValueIndex = 0;
            }
            else
            {
                constantTypeProp.enumValueIndex = 1;
                SerializedProperty valueProperty =
                    ConstantContainerProperty.GetValueProperty(entityProperty);
                valueProperty.objectReferenceValue = Player;
            }

            // The assignor is marked only when the dragged object resolves to a controller host or
            // an event interface asset, the same cases for which AddMenus listed items from it.
            if (Assignor is ObjectFieldAssignor objectFieldAssignor)
            {
                var obj = objectFieldAssignor.Obj;
                if (obj is GameObject go)
                {
                    obj = go.GetComponent<LogicPlayerBase>();
                }

                if (obj is Core.IControllerHost || obj is EventInterfaceAsset)
                {
                    Assignor.MarkAssigned();
                }
            }

            // The event reference is stored as the owning object plus the event's id, both under
            // the action's event field.
            SerializedProperty eventInfoProp = property.FindPropertyRelative(
                InvokeEventAction.GetEventFieldName());
            SerializedProperty objectProp = eventInfoProp.FindPropertyRelative(
                StringTable.GetString115());
            objectProp.objectReferenceValue = Target;

            SerializedUniqueId guidProp = new(
                eventInfoProp.FindPropertyRelative(StringTable.GetString116()));
            guidProp.SetValue(EventId);

            BindInvokeEvent(
                Target,
                EventId,
                property);
        }

        /// <summary>
        /// Looks the event up through the owner's INodeFactory map. If the owner does not implement
        /// it or the id is not found, the argument list is left untouched; otherwise one entry per
        /// parameter is appended, carrying the parameter's id and value type.
        /// </summary>
        internal static void BindInvokeEvent(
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
                        InvokeEventAction.GetArgumentsFieldName());
                SerializedProperty keyValuesProp = propertyListProp.FindPropertyRelative(
                    Internal.IdentifiedList<UniqueId, Core.InputArgument>.Label());
                foreach (Internal.ArgumentBase portDataDefinition in evt.GetParameters())
                {
                    // The post-increment returns the old size as the new element's index: with 2
                    // existing entries the array grows to 3 and the entry is written at index 2.
                    // Existing entries are not removed.
                    int i = keyValuesProp.arraySize++;
                    SerializedProperty element = keyValuesProp.GetArrayElementAtIndex(i);
                    // The pooled editor is disposed by the using block once the id and type are
                    // written.
                    using (var item = PooledPropertyEditor<OutputValueItem>.Get(element))
                    {
                        item.SetId(portDataDefinition.Id);
                        item.SetTargetType(portDataDefinition.ValueType);
                    }
                }
            }
        }
    }
}
