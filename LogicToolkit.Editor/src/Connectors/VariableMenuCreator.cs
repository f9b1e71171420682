/*
 * Builds the context menu that lists blackboard variables and function parameters for the
 * get-variable, set-variable and change-variable component types. AddMenus is the entry point. If
 * the assigned field holds a controller host, it lists only that host's blackboard and returns.
 * Otherwise it walks external logic assets, other players in the same scene or prefab, function
 * parameters and the local blackboard, and adds the root, private and data-link scopes when the
 * window's selection is a controller host. Each blackboard goes through the AddMenuItem overload
 * that filters entries by port compatibility and can offer to create a new variable. Each item
 * carries a menu context that binds the field when the item is picked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using LogicToolkit;
using LogicToolkit.Editors;
using App.Blackboard.Data;
using ComponentTypes;
using Controls;
using Localization;
using Metadata;
using PropertyDrawers;
using Reflection;
using static LogicToolkit.Editors.MenuPathUtility;
using Object = UnityEngine.Object;

namespace Connectors
{
    /// <summary>
    /// The creator is registered for these three component types, and GetMenuTitle gives each of
    /// them its own title.
    /// </summary>
    [CustomTypeMenuCreator(typeof(GetVariableCompute))]
    [CustomTypeMenuCreator(typeof(SetVariableAction))]
    [CustomTypeMenuCreator(typeof(ChangeVariableEvent))]
    internal class VariableMenuCreator : ComponentMenuCreator, IAsyncInitializable
    {
        /// <summary>
        /// Set by InitializeAsync. AddMenuItem reads it without a null check whenever a
        /// non-connectable data port is present, so initialization has to finish before any menu is
        /// built.
        /// </summary>
        VariableTypeCatalog variableTypeCatalog;

        // 变量创建菜单选项展示。
        internal static string GetMenuTitle(Type type)
        {
            // The chosen title is appended after the name in every menu path built here. Types
            // other than the three registered ones get an unlocalized table string.
            if (type == typeof(GetVariableCompute))
            {
                return L10n.Tr(StringTable.GetString694());
            }
            else if (type == typeof(SetVariableAction))
            {
                return L10n.Tr(StringTable.GetString695());
            }
            else if (type == typeof(ChangeVariableEvent))
            {
                return L10n.Tr(StringTable.GetString696());
            }
            else
            {
                return StringTable.GetString0();
            }
        }

        /// <summary>
        /// Root of every blackboard-variable path. The scope name and then the owner name are
        /// appended below it with Combine.
        /// </summary>
        internal static readonly string variablesMenuRoot = StringTable.GetString154();
        /// <summary>
        /// Function parameters are grouped directly under this label, not under variablesMenuRoot.
        /// </summary>
        internal static readonly string parameterMenuLabel = StringTable.GetString699();

        async Task IAsyncInitializable.InitializeAsync()
        {
            variableTypeCatalog = await VariableTypeCatalog.GetCatalogAsync();
        }

        /// <summary>
        /// Adds an item for one existing entry. The entry's Id becomes VariableKey and the held
        /// variable's value type becomes TargetType, so picking the item binds the field to exactly
        /// this entry. Callers skip entries whose reference is null, which is why GetType is called
        /// here without a check.
        /// </summary>
        void AddVariableMenu(string menuRoot, BlackboardSource blackboardSource, UniqueId uniqueId, Internal.BlackboardEntry entry, Object _object, LogicPlayerBase logicPlayerBase)
        {
            Core.ManagedReference<Variable> keyedVariable = entry;
            string menuPath = Combine(menuRoot, string.Concat(entry.GetName(), StringTable.GetString697(), GetMenuTitle(Type), StringTable.GetString500()));
            Type variableType = keyedVariable.GetManagedReference().GetType();
            // The value type drives the icon and the tint. The subtitle shows the display name of
            // the variable's own type.
            Type type = variableType != null ? TypeDisplayUtility.GetValueType(variableType) : null;

            VariableReferenceAssignor assignor = new VariableReferenceAssignor()
            {
                SourceKind = VariableSource.Blackboard,
                BlackboardKind = blackboardSource,
                VariableUid = uniqueId,
                VariableKey = keyedVariable.Id,
                TargetType = keyedVariable.GetManagedReference().GetValueType(),
                ContextObject = _object,
                Player = logicPlayerBase
            };
            // The original FieldAssignor travels with the context so OnCreated can mark an object
            // field as assigned when the source is External.
            AssignorMenuContext context = new AssignorMenuContext() { variableAssignor = assignor, fieldAssignor = FieldAssignor };

            AdvancedMenuItem item = AddMenuItem(menuPath, context);
            item.Icon = MemberIcons.IconForType(type);
            item.Tint = TypeDisplayUtility.GetTypeColor(type);
            item.Subtitle = TypeMenuInfo.Get(variableType).DisplayName;
        }

        /// <summary>
        /// Adds an item that creates a new variable instead of referencing one. The item sits in a
        /// localized group under menuRoot and is labelled with the given name.
        /// VariableCreationMenuContext later instantiates variableType in the chosen scope and
        /// binds the field to it.
        /// </summary>
        void AddOtherMenu(string menuRoot, BlackboardSource blackboardSource, UniqueId uniqueId, string displyName, Type variableType)
        {
            Type type = variableType != null ? TypeDisplayUtility.GetValueType(variableType) : null;
            string menuPath = Combine(menuRoot, L10n.Tr(StringTable.GetString698()) + StringTable.GetString142()
                + displyName + StringTable.GetString697() + GetMenuTitle(Type) + StringTable.GetString500());

            VariableCreationMenuContext context = new VariableCreationMenuContext()
            {
                variableName = displyName,
                graphEditor = GraphEditor,
                blackboardSource = blackboardSource,
                uniqueId = uniqueId,
                variableType = variableType
            };

            AdvancedMenuItem item = AddMenuItem(menuPath, context);
            item.Icon = MemberIcons.IconForType(type);
            item.Tint = TypeDisplayUtility.GetTypeColor(type);
            item.Subtitle = TypeMenuInfo.Get(variableType).DisplayName;
        }

        // 构建黑板变量菜单选项。
        void AddMenuItem(string menuRoot, BlackboardSource blackboardSource, UniqueId uniqueId, Blackboard blackboard, Object _object, LogicPlayerBase logicPlayerBase)
        {
            // These defaults apply when the field is not a port. The connector stays null, so the
            // creation offer is skipped and every variable is listed unfiltered.
            PortField portField = null;
            PortConnector portConnector = null;
            PortType portType = PortType.Input;

            // 获取端口类型信息。
            if (FieldAssignor is PortFieldAssignor portFieldAssignor)
            {
                portField = portFieldAssignor.PortField;
                portConnector = portFieldAssignor.PortConnector;
                portType = portFieldAssignor.PortType;
            }

            IDataPortConnector dataPortConnector = portConnector as IDataPortConnector;
            // True for get and change: there the variable feeds the port. For set, the port feeds
            // the variable. This flag decides the port direction required and the argument order
            // of CanConnectTypes.
            bool setVariableReverse =
                Type == typeof(GetVariableCompute) || Type == typeof(ChangeVariableEvent);

            // When not connectable and there is no data port, nothing at all is listed from this
            // blackboard.
            if (!Connectable)
            {
                if (dataPortConnector == null)
                {
                    return;
                }

                // External blackboards never get a creation item, but their variables are still
                // listed below.
                if (blackboardSource != BlackboardSource.External)
                {
                    // Get and change need an Input port, and set needs an Output one. Example:
                    // GetVariableCompute on an Output port compares true with false, so the method
                    // returns and lists no variables either.
                    if (setVariableReverse != (portType == PortType.Input))
                    {
                        return;
                    }

                    Type dataType = dataPortConnector.DataType;
                    bool addList = false;

                    // A list port such as List<int> is unwrapped to int. The creation item then
                    // uses VariableList<int> instead of Variable<int>.
                    if (TypeUtility.IsImplementedTo(typeof(System.Collections.Generic.IList<>), dataType))
                    {
                        addList = true;
                        dataType = TypeUtility.GetArrayOrListElementType(dataType);
                    }

                    // Only element types the catalog knows get a creation item. Its suggested name
                    // is the port field's label.
                    if (variableTypeCatalog.IsKnownType(dataType))
                    {
                        Type placeholderType = addList
                            ? typeof(VariableList<>).MakeGenericType(new Type[] { dataType })
                            : typeof(Variable<>).MakeGenericType(new Type[] { dataType });

                        AddOtherMenu(menuRoot, blackboardSource, uniqueId, portField.Label, placeholderType);
                    }
                }
            }

            for (int i = 0; i < blackboard.VariablesCount; i++)
            {
                Internal.BlackboardEntry entry = blackboard.GetEntryAt(i);
                Core.ManagedReference<Variable> keyedVariable = entry;
                Variable variable = keyedVariable.GetManagedReference();

                // Entries without a variable are skipped. This also guarantees that
                // AddVariableMenu gets a non-null reference.
                if (variable == null)
                {
                    continue;
                }

                // 本质是判断端口类型与变量类型是否一致。
                if (!Connectable && dataPortConnector != null)
                {
                    // The source type comes first. For get and change that is the variable's value
                    // type checked against the port's data type; for set the order is reversed.
                    // Incompatible entries are left out.
                    Type dataType = dataPortConnector.DataType;
                    Type variableType = keyedVariable.GetManagedReference()?.GetValueType();

                    if (setVariableReverse)
                    {
                        if (!DataPortConnectorBase.CanConnectTypes(variableType, dataType))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!DataPortConnectorBase.CanConnectTypes(dataType, variableType))
                        {
                            continue;
                        }
                    }
                }

                AddVariableMenu(menuRoot, blackboardSource, uniqueId, entry, _object, logicPlayerBase);
            }
        }

        /// <summary>
        /// Lists the start node's parameters only when the edited graph is a FunctionGraphBase. It
        /// uses the same compatibility filter as blackboards but has no port direction check and no
        /// creation item.
        /// </summary>
        void AddFuncMenu()
        {
            if (!(GraphEditor.GetNodeGraph() is FunctionGraphBase functionGraph))
            {
                return;
            }

            FunctionStartNode functionStartNode = functionGraph.GetStartNode();
            if (functionStartNode == null)
            {
                return;
            }

            PortField portField = null;
            PortConnector portConnector = null;
            PortType portType = PortType.Input;

            // 获取节点的端口类型。
            if (FieldAssignor is PortFieldAssignor portFieldAssignor)
            {
                portField = portFieldAssignor.PortField;
                portConnector = portFieldAssignor.PortConnector;
                portType = portFieldAssignor.PortType;
            }

            IDataPortConnector dataPortConnector = portConnector is IDataPortConnector dataPort ? dataPort : null;
            bool setVariableReverse = Type == typeof(GetVariableCompute) || Type == typeof(ChangeVariableEvent);

            string menuRoot = parameterMenuLabel;

            foreach (Core.OutputDataVariable exposedVariableModel in functionStartNode._Parameters)
            {
                // Null parameter slots are skipped.
                if (exposedVariableModel == null)
                {
                    continue;
                }

                System.Type variableType = exposedVariableModel.GetValueType();

                // 本质是判断端口类型与变量类型是否一致。
                if (!Connectable && dataPortConnector != null)
                {
                    System.Type type = dataPortConnector.DataType;

                    if (setVariableReverse)
                    {
                        if (!DataPortConnectorBase.CanConnectTypes(variableType, type))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!DataPortConnectorBase.CanConnectTypes(type, variableType))
                        {
                            continue;
                        }
                    }
                }

                string menuPath = Combine(menuRoot, string.Concat(exposedVariableModel.Name, StringTable.GetString697(), GetMenuTitle(Type), StringTable.GetString500()));
                // Parameters are referenced by their own Id with the FunctionParameter source and
                // the fixed key -2 rather than a blackboard entry key. No context object or player
                // is attached.
                VariableReferenceAssignor assignor = new VariableReferenceAssignor()
                {
                    SourceKind = VariableSource.FunctionParameter,
                    BlackboardKind = BlackboardSource.Root,
                    VariableUid = exposedVariableModel.Id,
                    VariableKey = -2L,
                    TargetType = variableType,
                    ContextObject = null,
                    Player = null
                };
                AssignorMenuContext context = new AssignorMenuContext() { variableAssignor = assignor, fieldAssignor = FieldAssignor };
                AdvancedMenuItem item = AddMenuItem(menuPath, context);
                // Unlike blackboard items, these get a type-kind icon, no tint, and a subtitle
                // with the plain type name.
                item.Icon = MemberIcons.IconForTypeKind(variableType);
                item.Subtitle = TypeDisplayUtility.GetTypeName(variableType, false);
            }
        }

        /// <summary>
        /// Resolves the blackboard of one scope of the current graph and lists it under
        /// variablesMenuRoot/scope. Local uses the graph's own blackboard. Root, Private and
        /// DataLink go through the graph's LogicController and add nothing when it is null. Any
        /// other source matches no case and adds nothing.
        /// </summary>
        void AddMenuItem(LogicToolkit.BlackboardSource blackboardSource)
        {
            // 根菜单路径。其实是每个菜单的根目录，对于黑板变量来说。
            string menuRoot = Combine(variablesMenuRoot, blackboardSource.ToString());
            NodeGraph nodeGraph = GraphEditor.GetNodeGraph();

            switch (blackboardSource)
            {
                case BlackboardSource.Local:
                    AddMenuItem(menuRoot, blackboardSource, UniqueId.Empty, nodeGraph.Blackboard, null, null);
                    break;
                case BlackboardSource.Root:
                    LogicController logicController = nodeGraph.LogicController;
                    if (logicController != null)
                    {
                        AddMenuItem(menuRoot, blackboardSource, UniqueId.Empty, logicController.Blackboard, null, null);
                    }
                    break;
                case BlackboardSource.Private:
                    LogicController logicController3 = nodeGraph.LogicController;
                    if (logicController3 != null)
                    {
                        AddMenuItem(menuRoot, blackboardSource, UniqueId.Empty, logicController3.GetPrivateBlackboard(), null,
                            null);
                    }

                    break;

                case BlackboardSource.DataLink:
                    LogicController logicController2 = nodeGraph.LogicController;
                    if (logicController2 != null)
                    {
                        BlackboardDataLink blackboardDataLink = logicController2.BlackboardDataLink;

                        // Each linked asset gets its own submenu named after the reference. The
                        // reference Id is passed as uniqueId so the creation context can find that
                        // link again, and links without an asset are skipped.
                        for (int i = 0; i < blackboardDataLink.Count; i++)
                        {
                            BlackboardDataLinkReference reference = blackboardDataLink[i];
                            BlackboardAsset blackboardAsset = reference.BlackboardAsset;

                            if (blackboardAsset == null)
                            {
                                continue;
                            }

                            string menuPath = Combine(menuRoot, reference.Name);
                            AddMenuItem(menuPath, blackboardSource, reference.Id, blackboardAsset.Blackboard, null, null);
                        }
                    }

                    break;
            }
        }

        public override bool IsAcceptableAssignor(FieldAssignor fieldAssignor)
        {
            // 已经存在引用的黑板变量节点无法再创建。
            if (fieldAssignor is VariableReferenceAssignor)
            {
                return false;
            }

            // Every other assignor, including null, is accepted.
            return true;
        }

        /// <summary>
        /// 入口，右键节点之后，绘制视图渲染，画出来这个菜单。
        /// </summary>
        protected override bool AddMenus()
        {
            // 上下文。
            if (FieldAssignor is ObjectFieldAssignor graphFieldAssignor)
            {
                // A GameObject is swapped for its LogicPlayerBase component. If the resulting
                // object is a controller host, only its blackboard is listed and every other
                // source is skipped.
                UnityEngine.Object obj = graphFieldAssignor.Obj;

                if (obj is GameObject gameObject)
                {
                    obj = gameObject.GetComponent<LogicPlayerBase>();
                }

                if (obj != null)
                {
                    if (obj is Core.IControllerHost graphAsset)
                    {
                        // A player with no asset has no blackboard to list.
                        if (graphAsset.LogicController == null)
                        {
                            return true;
                        }

                        string menuPath = Combine(variablesMenuRoot, BlackboardSource.External.ToString());
                        // The submenu is named after the field's original object, not after the
                        // component resolved from it.
                        menuPath = Combine(menuPath, graphFieldAssignor.Obj.name);
                        AddMenuItem(menuPath, BlackboardSource.External, UniqueId.Empty, graphAsset.LogicController.Blackboard, obj, obj as LogicPlayerBase);

                        return true;
                    }
                }
            }

            // Read before the other listings, but checked only after the local scope is added.
            Object globalLogicGraphAsset = GraphEditor.GetEditorWindow().GetSelectedTarget();

            // Every LogicAsset found in the project is listed as External, with the asset as
            // context object and no player. Its LogicController is dereferenced without a check.
            foreach (LogicAsset logicAsset in AssetUtility.FindAssets<LogicAsset>(false))
            {
                string menuPath = Combine(variablesMenuRoot, BlackboardSource.External.ToString());
                menuPath = Combine(menuPath, logicAsset.name);
                AddMenuItem(menuPath, BlackboardSource.External, UniqueId.Empty, logicAsset.LogicController.Blackboard, logicAsset, null);
            }

            // The object that owns the edited graph decides which players are searched.
            Object localLogicGraphAsset = GraphEditor.GetGraphProperty().serializedObject.targetObject;

            if (localLogicGraphAsset is LogicBehavior logicBehavior)
            {
                GameObject localLogicGraph = logicBehavior.gameObject;

                // A behaviour inside a prefab asset searches only its prefab's hierarchy. A scene
                // object searches every root object of its scene.
                if (PrefabUtility.IsPartOfPrefabAsset(localLogicGraph))
                {
                    GameObject rootLogicGraph = localLogicGraph.transform.root.gameObject;
                    AddComponentMenu(rootLogicGraph, logicBehavior);
                }
                else
                {
                    GameObject[] gameObjects = localLogicGraph.scene.GetRootGameObjects();
                    foreach (GameObject gameObject in gameObjects)
                    {
                        AddComponentMenu(gameObject, logicBehavior);
                    }
                }
            }

            // The call order sets the item order: external sources, then parameters, then local,
            // then the controller scopes.
            AddFuncMenu();
            AddMenuItem(BlackboardSource.Local);

            // The controller-level scopes are offered only when the window's selected target is a
            // Core.IControllerHost.
            if (globalLogicGraphAsset is Core.IControllerHost)
            {
                AddMenuItem(BlackboardSource.Root);
                AddMenuItem(BlackboardSource.Private);
                AddMenuItem(BlackboardSource.DataLink);
            }

            return true;
        }

        /// <summary>
        /// Lists the blackboard of each LogicPlayerBase under gameObject, inactive ones included,
        /// and skips the editing behaviour. A LogicPlayer supplies its asset as both controller
        /// host and context object, and is skipped when it has no asset. Other player kinds serve
        /// as their own host. The player itself is always passed as Player.
        /// </summary>
        void AddComponentMenu(GameObject gameObject, LogicPlayerBase exceptLogicPlayer)
        {
            foreach (LogicPlayerBase logicPlayerBase in gameObject.GetComponentsInChildren<LogicPlayerBase>(true))
            {
                // 不要列出自己的黑板变量。
                if (logicPlayerBase == exceptLogicPlayer)
                {
                    continue;
                }

                Core.IControllerHost asset = logicPlayerBase;
                Object logicProvideAsset = logicPlayerBase;

                if (logicPlayerBase is LogicPlayer logicPlayer)
                {
                    LogicAsset logicAsset = logicPlayer.Asset;
                    if (logicAsset == null)
                    {
                        continue;
                    }

                    logicProvideAsset = logicAsset;
                    asset = logicAsset;
                }

                string menuPath = Combine(variablesMenuRoot, BlackboardSource.External.ToString());
                menuPath = Combine(menuPath, logicPlayerBase.name);
                AddMenuItem(menuPath, BlackboardSource.External, UniqueId.Empty, asset.LogicController.Blackboard, logicProvideAsset, logicPlayerBase);
            }
        }
    }
}
