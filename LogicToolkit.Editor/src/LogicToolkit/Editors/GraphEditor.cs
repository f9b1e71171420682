/*
 * Builds and drives the editing interface for one node graph held as a managed reference inside a
 * SerializedObject. Initialize puts the graph view, side panels, overlay and toolbar items into
 * the window. RefreshNodes and RefreshWires then mirror the serialized node and wire arrays into
 * NodeEditor and PortTooltipController objects keyed by their ids. New nodes come from searchable
 * menus of node types, component bindings and generated scripts, and end in AddNode and
 * CreateWire; delete, copy, paste and wire reconnection all edit the same serialized arrays. Most
 * mutating entry points wrap their edits in serializedObject.Update and ApplyModifiedProperties,
 * and the id-keyed dictionaries must stay in step with array indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Blackboard.Data;
using ComponentTypes;
using Connectors;
using Controls;
using Localization;
using LogicToolkit.Editors.Extensions;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using Metadata;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using Node = LogicToolkit.Node;
using FieldBinding = PropertyDrawers.FieldBinding;
using AssemblyInfo = Controls.AssemblyInfo;

namespace LogicToolkit.Editors
{
    /// <summary>
    /// Owns no serialized state of its own: every node and wire lives in the graph property passed
    /// to Initialize, and this class keeps only editor objects and lookup tables built from it.
    /// Initialize must run before any other member, and ReleaseViewElements undoes what it added to
    /// the window.
    /// </summary>
    public sealed class GraphEditor
    {
        /// <summary>
        /// Node id to its editor. Entries are added only by CreateNodeEditor and removed only by
        /// RemoveNodeEditor; filtering, GetHasBehaviourNodeEditor and the port searches all scan
        /// its values.
        /// </summary>
        [NonSerialized]
        Dictionary<long, NodeEditor> m_nodeIdToNodeEditor = new Dictionary<long, NodeEditor>();
        /// <summary>
        /// Node id to the element index in m_nodeCollection. Deleting array elements shifts later
        /// indices, so DeleteNodes and RefreshNodes clear and rebuild this map; a stale entry would
        /// make a later delete remove the wrong element.
        /// </summary>
        [NonSerialized]
        Dictionary<long, int> m_nodeIdToIndex = new Dictionary<long, int>();

        /// <summary>
        /// Wire id to the controller that draws and edits that wire. Entries are created in
        /// CreateWireEditor and disposed and removed in RemoveWireAt and RefreshWires.
        /// </summary>
        Dictionary<long, PortTooltipController> m_wireEditors = new Dictionary<long, PortTooltipController>();

        /// <summary>
        /// Callbacks offered a pending NewScriptCache that belongs to some other graph property;
        /// ProcessNewScriptCacheAsync tries them in list order and the first that returns true
        /// consumes the cache.
        /// </summary>
        [NonSerialized]
        internal List<Func<NewScriptCache, Task<bool>>> scriptCacheHandlers = new List<Func<NewScriptCache, Task<bool>>>();

        /// <summary>
        /// Wire controllers registered through AddActiveWireEditor; while this set is not empty the
        /// shared m_wireErrorItem is listed in the error window.
        /// </summary>
        HashSet<PortTooltipController> m_activeWireEditors = new HashSet<PortTooltipController>();

        /// <summary>
        /// Items shown by the error window; the toolbar status button is in the hierarchy only
        /// while this list has at least one item.
        /// </summary>
        List<ErrorItem> m_errorItems = new List<ErrorItem>();
        /// <summary>
        /// Created on first use by AddActiveWireEditor and then reused, so adding and removing it
        /// always refers to the same object.
        /// </summary>
        ErrorItem m_wireErrorItem = null;

        GraphView m_view;
        TitledPane m_overlayPane;
        GraphCanvas m_overlay;
        internal NodeSearchView NodeListView;
        BlackboardVariableListView m_blackboardView;
        ToolbarToggle m_liveTrackingToggle;
        Button m_captureButton;
        VisualElement m_selectingNodeMask;
        ZoomToolbar m_zoomToolbar;

        /// <summary>
        /// Property that holds the NodeGraph managed reference; every Update and
        /// ApplyModifiedProperties in this class goes through its serializedObject.
        /// </summary>
        SerializedProperty m_sharedObject;
        /// <summary>
        /// Array of node entries nested under the graph's nodes holder; each element is read
        /// through NodeItem, and its size is grown directly by AddNode and PasteNodes.
        /// </summary>
        SerializedProperty m_nodeCollection;
        /// <summary>
        /// Child of the node array that a PanelAttachManipulator watches so that serialized
        /// changes, such as an undo, call RefreshNodes.
        /// </summary>
        SerializedProperty m_nodeWatchProperty;
        /// <summary>
        /// Raw wire array: CreateWire appends to it directly, while m_wireCollection wraps the same
        /// property for indexed reads and RemoveAt.
        /// </summary>
        SerializedProperty m_wireProperty;
        SerializedList<DefaultSettings> m_wireCollection;

        LogicEditorWindow m_window;
        TypeRestriction m_typeRestriction;
        ToolbarButton m_errorStatus;

        internal GraphView GetGraphView() => m_view;
        internal GraphCanvas GetOverlay() => m_overlay;
        internal BlackboardVariableListView GetBlackboard() => m_blackboardView;
        internal SerializedProperty GetGraphProperty() => m_sharedObject;
        /// <summary>
        /// Returns null when the property's managed reference is not a NodeGraph.
        /// </summary>
        internal NodeGraph GetNodeGraph() => m_sharedObject?.managedReferenceValue as NodeGraph;
        internal LogicEditorWindow GetEditorWindow() => m_window;
        /// <summary>
        /// Reads the toolbar toggle, so it can only be called after Initialize has created it.
        /// </summary>
        internal bool GetUserSettingsValue() => m_liveTrackingToggle.value;
        internal void SetUserSettingsValue(bool value) => m_liveTrackingToggle.value = value;

        /// <summary>
        /// Binds this editor to the graph of source and builds every view part. The containers
        /// (m_view, NodeListView, m_overlay) are all created before the closing RefreshNodes and
        /// RefreshWires, because CreateNodeEditor and CreateWireEditor add elements to them.
        /// </summary>
        internal void Initialize(LogicEditorWindow window, IComponentSource source)
        {
            // The graph is reached through the component source's graph object; all later property
            // lookups are relative to this property.
            SerializedProperty sharedObject = source.GetGraphObject().ReferenceProperty;

            m_window = window;
            m_sharedObject = sharedObject;

            // Nodes are nested two levels deep: the graph's nodes holder, then the identified
            // list's array property named by its label.
            SerializedProperty graph = sharedObject.FindPropertyRelative(NodeGraph.GetNodesPropertyName());
            m_nodeCollection = graph.FindPropertyRelative(Internal.IdentifiedList<long, Internal.NodeRecord>.Label());
            m_nodeWatchProperty = m_nodeCollection.FindPropertyRelative(StringTable.GetString131());
            NodeGraph nodeGraph = m_sharedObject.managedReferenceValue as NodeGraph;
            Type nodeGraphType = nodeGraph?.GetType();
            // The restriction is taken from the runtime graph type and decides which node types
            // IsCreatableNodeType, CanPasteNodes and PasteNodes accept.
            m_typeRestriction = TypeRestriction.GetFor(nodeGraphType);

            // A wire list left from an earlier Initialize is disposed before a new one wraps the
            // current wire property, so two lists never wrap different arrays.
            if (m_wireCollection != null)
            {
                m_wireCollection.Dispose();
                m_wireCollection = null;
            }

            m_wireProperty = sharedObject.FindPropertyRelative(NodeGraph.GetWiresPropertyName()).FindPropertyRelative(Internal.IdentifiedList<long, Internal.SerializedWireHolder>.Label());
            m_wireCollection = new SerializedList<DefaultSettings>(m_wireProperty);

            m_view = new GraphView(this);
            // The manipulators call OnNodesChanged and OnWiresChanged when the watched properties
            // change, which resynchronises editors with serialized data changed from outside this
            // class.
            m_view.AddManipulator(new PanelAttachManipulator(m_nodeWatchProperty, OnNodesChanged));
            m_view.AddManipulator(new PanelAttachManipulator(m_wireProperty, OnWiresChanged));
            // The view fills itself from the source before it is inserted first in the main
            // content, so it sits under the other window children.
            m_view.PopulateFromGraph(source);
            window.mainContent.Insert(0, m_view);

            NodeListView = new NodeSearchView(this);
            NodeListView.FilterChanged += OnFilterChanged;
            NodeListView.SearchCleared += OnFilterCleared;
            window.GetSidePanelTabs().SetOptionContent(SidePanelTabType.Nodes, NodeListView);

            m_blackboardView = new BlackboardVariableListView(sharedObject.FindPropertyRelative(NodeGraph.BlackboardPropertyName()), true, StringTable.GetString0(), false) { style = { flexGrow = 1f } };
            m_blackboardView.Source = BlackboardSource.Local;
            EnumToolbarField<SidePanelTabType> sidePanelTabs = window.GetSidePanelTabs();
            EnumToolbarField<BlackboardSource> blackboardTabs = sidePanelTabs.GetOptionContent(SidePanelTabType.Blackboard) as EnumToolbarField<BlackboardSource>;
            // If the blackboard tab already hosts a nested source toolbar, the local view goes
            // into its Local slot; otherwise the local view takes the whole blackboard tab.
            if (blackboardTabs != null)
            {
                blackboardTabs.SetOptionContent(BlackboardSource.Local, m_blackboardView);
            }
            else
            {
                sidePanelTabs.SetOptionContent(SidePanelTabType.Blackboard, m_blackboardView);
            }

            m_overlayPane = new TitledPane(L10n.Tr(StringTable.GetString132()));
            window.GetBottomPanel().Add(m_overlayPane);
            m_overlay = new GraphCanvas(this) { style = { flexGrow = 1f } };
            m_overlayPane.Add(m_overlay);

            m_zoomToolbar = new ZoomToolbar(m_view);
            window.GetBottomPanel().Add(m_zoomToolbar);

            m_liveTrackingToggle = new ToolbarToggle { text = L10n.Tr(StringTable.GetString133()) };
            // SetValueWithoutNotify restores the saved setting without running
            // OnLiveTrackingChanged, which would write the same value back and clear highlights.
            m_liveTrackingToggle.SetValueWithoutNotify(UserSettings.instance.GetLiveTracking());
            m_liveTrackingToggle.RegisterValueChangedCallback(OnLiveTrackingChanged);
            window.GetToolbarRightGroup().Add(m_liveTrackingToggle);

            m_captureButton = new ToolbarButton(CaptureImage)
            {
                tooltip = L10n.Tr(StringTable.GetString134()),
                style = { flexShrink = 0f }
            };
            m_captureButton.AddToClassList(StringTable.GetString43());
            m_captureButton.Add(new Image { image = EditorGUIUtility.FindTexture(StringTable.GetString135()) });
            window.GetToolbarRightGroup().Add(m_captureButton);

            // Editors for the nodes and wires that already exist are built only now, after every
            // container they attach to is in place.
            RefreshNodes();
            RefreshWires();
        }

        /// <summary>
        /// Decides whether a node type may be offered for creation. ConvertNode types are never
        /// offered, since CreateConvertNode makes them itself. RerouteNode types are offered only
        /// when an assignor is given, that is, when creation starts from a port. Types deriving
        /// from OrganizeNodeBase skip the graph's type restriction; every other type must pass it.
        /// </summary>
        internal bool IsCreatableNodeType(Type type, FieldAssignor fieldAssignor = null)
        {
            if (TypeUtility.IsImplementedTo(typeof(ConvertNode), type)) return false;
            if (fieldAssignor == null && TypeUtility.IsImplementedTo(typeof(RerouteNode<>), type)) return false;
            if (!typeof(OrganizeNodeBase).IsAssignableFrom(type) && !m_typeRestriction.IsSupported(type)) return false;

            return true;
        }

        /// <summary>
        /// Builds a menu for one component type, used when a generated script already exists. It
        /// collects the node bindings and, when there is at least one, adds entries for every node
        /// group that can hold nodeComponentType; otherwise the menu has only its root.
        /// </summary>
        async Task<MenuSearcher> CreateMenu(Type nodeComponentType, FieldAssignor fieldAssignor, MenuNameType menuNameType)
        {
            CreateNodeMenu menu = new CreateNodeMenu();
            menu.SetRootName(L10n.Tr(StringTable.GetString140()));
            menu.SetMenuNameType(menuNameType);

            List<FieldBinding> bindings = CollectNodeBindings(fieldAssignor);

            if (bindings.Count > 0)
            {
                await CreateComponentMenu(menu, nodeComponentType, bindings, fieldAssignor, menuNameType);
            }

            return new MenuSearcher(menu.RootItem);
        }

        /// <summary>
        /// Builds the full create menu. For each concrete creatable Node type it may record a
        /// binding, then lets a TypeMenuCreator add entries; when that creator reports true the
        /// default entry is skipped, otherwise a plain entry is added under the type's
        /// MenuCategory. Component entries are added after all node types, from the bindings
        /// collected on the way.
        /// </summary>
        async Task<MenuSearcher> CreateMenu(FieldAssignor fieldAssignor, MenuNameType menuNameType)
        {
            CreateNodeMenu menu = new CreateNodeMenu();
            menu.SetRootName(L10n.Tr(StringTable.GetString140()));
            menu.SetMenuNameType(menuNameType);

            List<FieldBinding> bindings = new List<FieldBinding>();

            foreach (Type nodeType in TypeCache.GetTypesDerivedFrom<Node>())
            {
                if (nodeType.IsAbstract) continue;
                if (!IsCreatableNodeType(nodeType, fieldAssignor)) continue;

                FieldGroupInfo nodeInfo = FieldGroupInfo.GetFor(nodeType);
                if (nodeInfo.IsValid() && nodeInfo.Group.ShowCreateMenu)
                {
                    // The third argument is true when there is no assignor or the assignor can
                    // connect to this node type; CreateComponentMenu later starts each entry's
                    // assignability from binding.IsOptional.
                    bindings.Add(new FieldBinding(nodeType, nodeInfo, fieldAssignor == null || fieldAssignor.HasAssignableField(nodeType, null)));
                }

                TypeMenuCreator menuCreator = TypeMenuCreator.GetOrCreate(nodeType);
                // A creator that rejects the current assignor is dropped, so the node type falls
                // back to the plain entry below.
                if (menuCreator != null && !menuCreator.IsAcceptableAssignor(fieldAssignor))
                {
                    menuCreator = null;
                }

                if (menuCreator != null)
                {
                    if (await menuCreator.BuildMenuAsync(this, menu, nodeType, fieldAssignor, false)) continue;
                }

                TypeMenuEntry menuEntry = TypeMenuEntry.GetMenuInfo(nodeType);
                // Types without a MenuCategory get no plain entry, though they may still have
                // added a binding above.
                if (string.IsNullOrEmpty(menuEntry.MenuCategory)) continue;
                // With an assignor, plain entries are added only for node types that have a field
                // the dragged port can fill.
                if (fieldAssignor != null && !fieldAssignor.HasAssignableField(nodeType, null)) continue;

                TypedMenuItem item = menu.AddItem<TypedMenuItem>(menuEntry.MenuCategory, nodeType);
                item.ItemType = nodeType;
                item.HelpUrl = menuEntry.MenuInfo.HelpUrl;
                item.Tooltip = menuEntry.MenuInfo.Description;
                item.Keywords = menuEntry.MenuInfo.Keywords;
                item.Icon = MemberIcons.IconForMember(nodeType);
            }

            // Component entries are only possible through bindings, so with no binding the scan
            // over NodeComponent types is skipped entirely.
            if (bindings.Count > 0)
            {
                foreach (Type nodeComponentType in TypeCache.GetTypesDerivedFrom<NodeComponent>())
                {
                    await CreateComponentMenu(menu, nodeComponentType, bindings, fieldAssignor, menuNameType);
                }
            }

            return new MenuSearcher(menu.RootItem);
        }

        /// <summary>
        /// Repeats the binding half of the CreateMenu loop without building menu entries.
        /// CreateScriptMenu calls it from a background thread and the single-type CreateMenu calls
        /// it before CreateComponentMenu.
        /// </summary>
        List<FieldBinding> CollectNodeBindings(FieldAssignor fieldAssignor)
        {
            List<FieldBinding> bindings = new List<FieldBinding>();

            foreach (Type nodeType in TypeCache.GetTypesDerivedFrom<Node>())
            {
                if (nodeType.IsAbstract) continue;
                if (!IsCreatableNodeType(nodeType, fieldAssignor)) continue;

                FieldGroupInfo nodeInfo = FieldGroupInfo.GetFor(nodeType);
                if (nodeInfo.IsValid() && nodeInfo.Group.ShowCreateMenu)
                {
                    bindings.Add(new FieldBinding(nodeType, nodeInfo, fieldAssignor == null || fieldAssignor.HasAssignableField(nodeType, null)));
                }
            }

            return bindings;
        }

        /// <summary>
        /// Adds an entry for each node binding that can hold componentType, so one component may
        /// appear several times, once per node group that accepts it. Entries come either from a
        /// ComponentMenuCreator or from the default path that names and decorates a
        /// NodeComponentPropertyDrawer.
        /// </summary>
        async Task CreateComponentMenu(CreateNodeMenu menu, Type componentType, List<FieldBinding> bindings, FieldAssignor fieldAssignor, MenuNameType menuNameType)
        {
            if (componentType.IsAbstract) return;

            TypeMenuCreator menuCreator = TypeMenuCreator.GetOrCreate(componentType);
            if (menuCreator != null && !menuCreator.IsAcceptableAssignor(fieldAssignor))
            {
                menuCreator = null;
            }

            TypeMenuInfo menuInfo = TypeMenuInfo.Get(componentType);
            // Without a custom creator and without a menu name the component has no way to appear,
            // so no binding is examined.
            if (menuCreator == null && string.IsNullOrEmpty(menuInfo.MenuName)) return;

            TypeRestriction restriction = TypeRestriction.GetFor(componentType);

            foreach (FieldBinding binding in bindings)
            {
                // Both sides must accept the pairing: the node group's descriptor must support the
                // component, and the component's own restriction must support the node type.
                if (!binding.Descriptor.IsSupported(componentType) || !restriction.IsSupported(binding.FieldType)) continue;

                // Assignability starts from the binding's IsOptional flag; when the binding has a
                // handler and an assignor is present, the handler is pointed at this component
                // type and, if enabled, the assignor's answer replaces the flag.
                bool isAssignable = binding.IsOptional;
                FieldBindingBase handler = binding.Handler;
                if (handler != null && fieldAssignor != null)
                {
                    handler.TargetType = componentType;
                    if (handler.IsEnabled)
                    {
                        isAssignable = fieldAssignor.HasAssignableField(binding.FieldType, handler.IsFieldSupported);
                    }
                }

                if (menuCreator is ComponentMenuCreator componentMenuCreator)
                {
                    // NodeTypeInfo is set before the creator runs because
                    // CreateNodeMenu.CreateItem reads it to name and initialise the items it adds.
                    menu.NodeTypeInfo = binding;
                    if (await componentMenuCreator.BuildMenuAsync(this, menu, componentType, fieldAssignor, isAssignable)) continue;
                }

                // An entry that is not assignable through the binding is still kept when the
                // assignor can fill the component type the descriptor resolves, or the component
                // type itself.
                if (!isAssignable)
                {
                    Type assignableType = binding.Descriptor.FindComponentType(componentType);
                    if ((assignableType == null || !fieldAssignor.HasAssignableField(assignableType, null)) && !fieldAssignor.HasAssignableField(componentType, null)) continue;
                }

                string menuName = StringTable.GetString0();
                TypeMenuEntry nodeEntry = TypeMenuEntry.GetMenuInfo(binding.FieldType);
                // Example: with Ajustment and a menu name of the component, the name is prefixed
                // with the grouped path from the binding's field info; NodeDisplayName uses the
                // node's display name instead of the component's.
                switch (menuNameType)
                {
                    case MenuNameType.DisplayName:
                        menuName = menuInfo.DisplayName;
                        break;
                    case MenuNameType.NodeDisplayName:
                        menuName = nodeEntry.DisplayName;
                        break;
                    case MenuNameType.Ajustment:
                        menuName = binding.FieldInfo.ToGroupedPath(menuInfo.MenuName);
                        break;
                    case MenuNameType.Unprocessed:
                        menuName = menuInfo.MenuName;
                        break;
                }

                Type iconType = componentType;
                NodeComponentPropertyDrawer item = menu.AddItem<NodeComponentPropertyDrawer>(menuName, componentType);
                item.Initialize(componentType, binding);
                // In NodeDisplayName mode the entry stands for the node, so its help, tooltip,
                // keywords and icon come from the node entry; otherwise the node's display name
                // and style classes are shown as the entry's type label.
                if (menuNameType == MenuNameType.NodeDisplayName)
                {
                    menuInfo = nodeEntry.MenuInfo;
                    iconType = binding.FieldType;
                }
                else
                {
                    item.TypeName = nodeEntry.DisplayName;
                    List<string> styleNames = NodeEditor.BuildClassList(binding.FieldType);
                    item.TypeStyleNames = styleNames.ToArray();
                }

                item.HelpUrl = menuInfo.HelpUrl;
                item.Tooltip = menuInfo.Description;
                item.Keywords = menuInfo.Keywords;
                item.Icon = MemberIcons.IconForMember(iconType);
            }
        }

        /// <summary>
        /// Returns false, and optionally shows a dialog, when the type's NodeKindAttribute has its
        /// lowest flag bit set and this graph already has an editor for exactly that type; such
        /// types are limited to one node per graph.
        /// </summary>
        internal bool ValidateNodeTypeForCreation(Type type, bool showDialog)
        {
            Internal.NodeKindAttribute attribute = Core.AttributeCache.GetAttribute<Internal.NodeKindAttribute>(type);
            if (attribute != null && ((int)attribute.Attributes & 1) == 1 && GetHasBehaviourNodeEditor(type) != null)
            {
                if (showDialog)
                {
                    EditorUtility.DisplayDialog(L10n.Tr(StringTable.GetString136()), string.Format(L10n.Tr(StringTable.GetString137()), TypeDisplayUtility.GetTypeName(type, false)), StringTable.GetString138());
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a chosen menu item into a node at pos. A FieldMenuCreator builds its node itself;
        /// a TypedMenuItem is added through AddNodeAtPosition with grid snapping. Both paths first
        /// check ValidateNodeTypeForCreation.
        /// </summary>
        void OnSelectMenuItem(AdvancedMenuItem selectableItem, Vector2 pos, FieldAssignor assignor)
        {
            if (selectableItem is FieldMenuCreator menuCreator)
            {
                Type nodeType = menuCreator.ItemType;

                if (!ValidateNodeTypeForCreation(nodeType, true)) return;

                menuCreator.CreateNode(this, pos, assignor);
            }
            else if (selectableItem is TypedMenuItem typedItem)
            {
                Type nodeType = typedItem.ItemType;

                if (!ValidateNodeTypeForCreation(nodeType, true)) return;

                // The initializer runs on the new node property before its editor is built: it
                // sets a reroute node's type from the dragged port and, if the assignor has not
                // yet assigned, assigns with false.
                NodeEditor nodeEditor = AddNodeAtPosition(pos, nodeType, true, property =>
                {
                    if (assignor is PortFieldAssignor portFieldAssignor)
                    {
                        RerouteDataPortConnector.SetRerouteType(nodeType, portFieldAssignor.PortConnector, property);
                    }

                    if (assignor != null && !assignor.IsAssigned())
                    {
                        assignor.Assign(nodeType, property, false, null);
                    }
                });

                // Once the assignor reports it is assigned, a second pass with true runs against
                // the finished editor's NodeProperty.
                if (assignor != null && assignor.IsAssigned())
                {
                    assignor.Assign(nodeType, nodeEditor.NodeProperty, true, null);
                }
            }
        }

        /// <summary>
        /// Opens the script-aware create popup at worldPos. It records the converter filter flag at
        /// open time, converts the point to graph content coordinates for node placement and to a
        /// zero-size screen rect for the popup. Script entries are shown only when there is no
        /// assignor or the assignor is an IGraphEditorHandler.
        /// </summary>
        internal void ShowCreateMenu(Vector2 worldPos, FieldAssignor fieldAssignor = null, MenuNameType menuNameType = MenuNameType.Ajustment, Action callbackOnCloseAdvancedPopup = null)
        {
            bool useTypeFilter = ConvertibleTypeRegistry.enabled;
            Vector2 graphPosition = m_view.WorldToContent(worldPos);
            Vector2 screenPosition = PanelExtensions.WorldToScreen(m_view.panel, worldPos);
            Rect triggerRect = new Rect(screenPosition, Vector2.zero);
            bool showScripts = fieldAssignor == null || fieldAssignor is IGraphEditorHandler;

            SelectScriptWindow.Show(
                triggerRect,
                showScripts,
                token => CreateMenu(fieldAssignor, menuNameType),
                (scriptKeys, token) => CreateScriptMenu(scriptKeys, fieldAssignor, token),
                item => OnSelectMenuItem(item, graphPosition, fieldAssignor),
                OnSelectScript,
                callbackOnCloseAdvancedPopup,
                new[] { StringTable.GetString139() });

            // Handles the choice of a script member. A null assembly becomes a new entry for the
            // default generated assembly. If the script already exists, its type is resolved and a
            // component menu for it is shown; otherwise a menu of host node types is shown, and
            // choosing one generates and saves the script and leaves a NewScriptCache for a later
            // RefreshNodes to finish creation.
            void OnSelectScript(AssemblyInfo assemblyInfo, ScriptTypeItem scriptItem, SelectScriptWindow window)
            {
                if (assemblyInfo == null)
                {
                    string assemblyName = AssemblyInfo.DefaultName;
                    string assemblyPath = GeneratorHelper.GetGeneratedAssemblyName(assemblyName);
                    assemblyInfo = new AssemblyInfo(assemblyName, assemblyPath, true);
                }

                MemberInfoBase target = scriptItem.targetType;
                ScriptGenerator.Core.MemberIdentifier memberIdentifier = GeneratorHelper.GetMemberIdentifier(target);
                ScriptFile scriptFile = new ScriptFile(assemblyInfo);
                ScriptGenerator.Core.ScriptBase script = scriptFile.FindScript(memberIdentifier, scriptItem.scriptKind);
                Rect windowRect = window.position;

                if (script != null)
                {
                    Type nodeType = Core.TypeNameResolver.GetType(assemblyInfo.Name, ScriptGenerator.Core.ScriptBase.DefaultNamespace, script.ScriptName, out bool _);
                    AdvancedMenuWindow.Show(
                        windowRect,
                        token => CreateMenu(nodeType, fieldAssignor, MenuNameType.NodeDisplayName),
                        item =>
                        {
                            // A newly created assembly becomes the remembered generation target
                            // only once an item is actually chosen.
                            if (assemblyInfo.IsNew)
                            {
                                UserSettings.instance.SetSelectedGenerateAssembly(assemblyInfo.Path);
                            }

                            // The converter filter is set back to the value captured when the
                            // first popup opened, for the length of OnSelectMenuItem, and restored
                            // in finally even if creation throws.
                            bool enabled = ConvertibleTypeRegistry.enabled;
                            ConvertibleTypeRegistry.enabled = useTypeFilter;
                            try
                            {
                                OnSelectMenuItem(item, graphPosition, fieldAssignor);
                            }
                            finally
                            {
                                ConvertibleTypeRegistry.enabled = enabled;
                            }
                            window.Close();
                        },
                        null,
                        null,
                        new[] { PopupLocation.Right, PopupLocation.Left },
                        new[] { StringTable.GetString139() });
                }
                else
                {
                    // No script exists yet, so the menu lists node types whose groups accept the
                    // component type that the member would produce.
                    AdvancedMenu menu = CreateScriptNodeMenu(target, scriptItem.scriptKind, fieldAssignor);
                    menu.ShowWindow(
                        windowRect,
                        item =>
                        {
                            if (assemblyInfo.IsNew)
                            {
                                UserSettings.instance.SetSelectedGenerateAssembly(assemblyInfo.Path);
                            }

                            if (item is TypedMenuItem typedItem)
                            {
                                ScriptGenerator.Core.ScriptBase newScript = GeneratorHelper.CreateScript(target, scriptItem.scriptKind);
                                NewScriptCache cache = NewScriptCache.GetInstance();
                                // The cache identifies this graph by target object and property
                                // path, keeps the graph position in scrollPosition and the
                                // converter filter flag in isValid, so ProcessNewScriptCacheAsync
                                // can place the node where the user clicked.
                                cache.cachedTarget = m_sharedObject.serializedObject.targetObject;
                                cache.cachedName = m_sharedObject.propertyPath;
                                cache.scrollPosition = graphPosition;
                                cache.isValid = useTypeFilter;
                                cache.sourceType = new SerializableType(scriptFile.AssemblyName, ScriptGenerator.Core.ScriptBase.DefaultNamespace, newScript.ScriptName);
                                cache.targetType = new SerializableType(typedItem.ItemType);
                                cache.FieldAssignor = fieldAssignor;
                                // The script is written only after the cache is filled, so the
                                // cache is present when saving leads to a refresh.
                                scriptFile.AddScript(newScript);
                                scriptFile.Save();
                            }
                            window.Close();
                        },
                        null,
                        null,
                        new[] { PopupLocation.Right, PopupLocation.Left },
                        new[] { StringTable.GetString139() });
                }
            }
        }

        /// <summary>
        /// Builds the menu of node types that can host the component generated for member.
        /// GeneratorHelper gives the component type and whether it is a fallback, and each node
        /// binding's descriptor must allow that pair.
        /// </summary>
        AdvancedMenu CreateScriptNodeMenu(MemberInfoBase member, Generator.ScriptType scriptType, FieldAssignor fieldAssignor)
        {
            Type componentType = GeneratorHelper.GetComponentType(member, scriptType, out bool isFallback);
            CreateNodeMenu menu = new CreateNodeMenu();
            menu.SetRootName(L10n.Tr(StringTable.GetString140()));
            menu.SetMenuNameType(MenuNameType.Ajustment);

            foreach (Type nodeType in TypeCache.GetTypesDerivedFrom<Node>())
            {
                if (nodeType.IsAbstract) continue;
                if (!IsCreatableNodeType(nodeType, fieldAssignor)) continue;

                // When the drag started from a port that is not a data port, the node itself must
                // have a field that port can fill; data-port drags skip this test.
                if (fieldAssignor is PortFieldAssignor portFieldAssignor && !(portFieldAssignor.PortConnector is IDataPortConnector))
                {
                    if (!fieldAssignor.HasAssignableField(nodeType, null)) continue;
                }

                FieldGroupInfo nodeInfo = FieldGroupInfo.GetFor(nodeType);
                if (!nodeInfo.IsValid() || !nodeInfo.Group.ShowCreateMenu) continue;

                // The binding is built here only to reach its descriptor; entries use the node's
                // display name rather than its category.
                FieldBinding binding = new FieldBinding(nodeType, nodeInfo, fieldAssignor == null || fieldAssignor.HasAssignableField(nodeType, null));
                if (!binding.Descriptor.IsTypeAllowed(componentType, isFallback)) continue;

                TypeMenuEntry menuEntry = TypeMenuEntry.GetMenuInfo(nodeType);
                TypedMenuItem item = menu.AddItem<TypedMenuItem>(menuEntry.DisplayName, nodeType);
                item.ItemType = nodeType;
                item.HelpUrl = menuEntry.MenuInfo.HelpUrl;
                item.Tooltip = menuEntry.MenuInfo.Description;
                item.Keywords = menuEntry.MenuInfo.Keywords;
                item.Icon = MemberIcons.IconForMember(nodeType);
            }

            return menu;
        }

        /// <summary>
        /// Builds the tree behind the script list on a background thread. Items are grouped by
        /// namespace, then declaring type, then script; members usable on the dragged output's data
        /// type are pulled into type groups placed at the top. Ids come from one counter starting
        /// at zero, and the type, assembly and script-kind filters are the union over every listed
        /// key.
        /// </summary>
        async Task<TreeViewDataSource> CreateScriptMenu(ScriptKey[] scriptKeys, FieldAssignor fieldAssignor, CancellationToken cancellationToken)
        {
            await Awaitable.BackgroundThreadAsync();

            List<TreeViewItemData<TreeItemModel>> rootItems = new List<TreeViewItemData<TreeItemModel>>();
            TypeFilters typeFilters = TypeFilters.None;
            AssemblySources assemblySources = AssemblySources.None;
            Generator.ScriptTypeFilters scriptTypeFilters = Generator.ScriptTypeFilters.None;
            int nextId = 0;

            List<FieldBinding> bindings = CollectNodeBindings(fieldAssignor);

            List<TreeViewItemData<TreeItemModel>> sourceTypeItems = new List<TreeViewItemData<TreeItemModel>>();

            if (bindings.Count > 0)
            {
                IGraphEditorHandler handler = fieldAssignor as IGraphEditorHandler;
                ReflectedType sourceType = null;

                // Only a drag from an output data port gives a source type: the port's data type
                // is looked up by full name and assembly name in the metadata cache.
                if (handler is PortFieldAssignor portFieldAssignor && portFieldAssignor.PortType == PortType.Output && portFieldAssignor.PortConnector is IDataPortConnector dataPortConnector)
                {
                    MetadataCache metadataCache = await MetadataCache.LoadAsync();
                    // Loading the metadata cache is awaited, so execution is moved back to a
                    // background thread before the scan continues.
                    await Awaitable.BackgroundThreadAsync();

                    Type dataPortType = dataPortConnector.DataType;
                    sourceType = metadataCache.FindTypeInAssembly(dataPortType.FullName, dataPortType.Assembly.GetName().Name);
                }

                // Group by namespace.
                Dictionary<string, TreeItemModel> namespaceToGroupTable = new Dictionary<string, TreeItemModel>();

                // Group by type.
                Dictionary<ScriptGenerator.Core.TypeIdentifier, TreeItemModel> typeIdentifierToItemTable = new Dictionary<ScriptGenerator.Core.TypeIdentifier, TreeItemModel>();

                Dictionary<ReflectedType, List<ScriptKey>> sourceTypeToKeysTable = new Dictionary<ReflectedType, List<ScriptKey>>();

                foreach (ScriptKey scriptKey in scriptKeys)
                {
                    // Cancellation is checked once per key, so a closed or retyped search stops at
                    // the next key.
                    cancellationToken.ThrowIfCancellationRequested();

                    if (handler != null && !handler.CanHandle(scriptKey)) continue;

                    MemberInfoBase target = scriptKey.Target;
                    Type resolvedType = scriptKey.ResolvedType;
                    bool isFallback = scriptKey.IsFallback;

                    // A key is listed only if at least one node binding allows its resolved type,
                    // in the same sense CreateScriptNodeMenu later uses.
                    bool isMatch = false;
                    foreach (FieldBinding binding in bindings)
                    {
                        if (binding.Descriptor.IsTypeAllowed(resolvedType, isFallback))
                        {
                            isMatch = true;
                            break;
                        }
                    }
                    if (!isMatch) continue;

                    ReflectedType declaringType = target.GetDeclaringType();
                    bool isExtension = false;
                    // A static accessor marked as an extension with at least one parameter is
                    // grouped under its first parameter's type, the type it extends.
                    if (target is PropertyAccessor accessor && accessor.IsStatic() && accessor.HasCustomAttribute(typeof(System.Runtime.CompilerServices.ExtensionAttribute), false) && accessor.GetParameters().Count >= 1)
                    {
                        declaringType = accessor.GetParameters()[0].ParameterType;
                        isExtension = true;
                    }

                    // Members that are extensions or not static, whose declaring type is a base
                    // of the port's data type, are collected apart so they can be listed first
                    // under that type.
                    if (sourceType != null && (isExtension || !target.IsStatic()) && !(target is MemberRecord) && declaringType.IsAssignableFrom(sourceType))
                    {
                        if (!sourceTypeToKeysTable.TryGetValue(declaringType, out List<ScriptKey> keys))
                        {
                            keys = new List<ScriptKey>();
                            sourceTypeToKeysTable.Add(declaringType, keys);
                        }
                        keys.Add(scriptKey);
                    }
                    else
                    {
                        ScriptGenerator.Core.TypeIdentifier typeIdentifier = GeneratorHelper.ToTypeIdentifier(declaringType);
                        if (!typeIdentifierToItemTable.TryGetValue(typeIdentifier, out TreeItemModel typeItem))
                        {
                            string displayNamespace = ScriptGenerator.Core.GeneratorUtility.GetDisplayNamespace(declaringType.Namespace());
                            if (!namespaceToGroupTable.TryGetValue(displayNamespace, out TreeItemModel groupItem))
                            {
                                groupItem = new DefaultIconItem(displayNamespace);
                                // A new namespace group is registered before any of its types, so
                                // each namespace shows exactly once at the root.
                                TreeViewItemData<TreeItemModel> groupData = new TreeViewItemData<TreeItemModel>(nextId++, groupItem, groupItem.children);
                                namespaceToGroupTable.Add(displayNamespace, groupItem);
                                rootItems.Add(groupData);
                            }

                            typeItem = new MemberScriptItem(TypeDisplayUtility.GetTypeName(declaringType, false)) { DeclaredType = typeIdentifier, ReflectedType = declaringType };
                            TreeViewItemData<TreeItemModel> typeData = new TreeViewItemData<TreeItemModel>(nextId++, typeItem, typeItem.children);
                            typeIdentifierToItemTable.Add(typeIdentifier, typeItem);
                            groupItem.AddChild(typeData);
                        }

                        ScriptTypeItem scriptItem = new ScriptTypeItem(scriptKey.Key, scriptKey.ScriptKind) { sourceNode = declaringType, targetType = target };
                        scriptItem.Path = GeneratorHelper.GetDisplayTypeName(declaringType);
                        TreeViewItemData<TreeItemModel> scriptData = new TreeViewItemData<TreeItemModel>(nextId++, scriptItem, scriptItem.children);
                        typeItem.AddChild(scriptData);
                    }

                    // The filters accumulate over kept keys; the script kind becomes a bit index,
                    // so kind 2 sets the mask bit 1 << 2 = 4.
                    typeFilters |= TypeEntry.GetFilterKind(declaringType);
                    assemblySources |= declaringType.Assembly().GetSources();
                    scriptTypeFilters = (Generator.ScriptTypeFilters)((int)scriptTypeFilters | 1 << (int)scriptKey.ScriptKind);
                }

                if (sourceType != null)
                {
                    // Source type groups are added from the data type up through its bases, then
                    // its interfaces, and placed before the sorted namespace groups.
                    for (ReflectedType type = sourceType; type != null; type = type.BaseType())
                    {
                        if (sourceTypeToKeysTable.TryGetValue(type, out List<ScriptKey> keys))
                        {
                            AddSourceTypeItem(type, keys);
                        }
                    }

                    IReadOnlyList<ReflectedType> interfaces = sourceType.Interfaces();
                    for (int i = 0; i < interfaces.Count; i++)
                    {
                        ReflectedType interfaceType = interfaces[i];
                        if (sourceTypeToKeysTable.TryGetValue(interfaceType, out List<ScriptKey> keys))
                        {
                            AddSourceTypeItem(interfaceType, keys);
                        }
                    }
                }
            }

            // Only the namespace groups are sorted; the source type groups are inserted ahead
            // afterwards so they keep their order from the data type outward.
            TreeItemSorter.SortTreeItems(rootItems);
            rootItems.InsertRange(0, sourceTypeItems);
            ScriptTypeFilterField filterField = new ScriptTypeFilterField(typeFilters, assemblySources, scriptTypeFilters);
            return new TreeViewDataSource(rootItems, filterField, -1) { SearchOptions = StringTable.GetString298() };

            // Closes over nextId and sourceTypeItems, so ids keep increasing across both grouping
            // paths and every id in the tree is distinct.
            void AddSourceTypeItem(ReflectedType type, List<ScriptKey> keys)
            {
                ScriptGenerator.Core.TypeIdentifier typeIdentifier = GeneratorHelper.ToTypeIdentifier(type);
                MemberScriptItem typeItem = new MemberScriptItem(TypeDisplayUtility.GetTypeName(type, false)) { DeclaredType = typeIdentifier, ReflectedType = type };
                TreeViewItemData<TreeItemModel> typeData = new TreeViewItemData<TreeItemModel>(nextId++, typeItem, typeItem.children);
                string displayTypeName = GeneratorHelper.GetDisplayTypeName(type);

                foreach (ScriptKey scriptKey in keys)
                {
                    ScriptTypeItem scriptItem = new ScriptTypeItem(scriptKey.Key, scriptKey.ScriptKind) { sourceNode = type, targetType = scriptKey.Target };
                    scriptItem.Path = displayTypeName;
                    TreeViewItemData<TreeItemModel> scriptData = new TreeViewItemData<TreeItemModel>(nextId++, scriptItem, scriptItem.children);
                    typeItem.AddChild(scriptData);
                }

                // Scripts within one source type group are sorted, while the groups themselves
                // stay in inheritance order.
                TreeItemSorter.SortTreeItems(typeItem.children);
                sourceTypeItems.Add(typeData);
            }
        }

        /// <summary>
        /// Creates a group node. With a selection it surrounds the selected node bounds with a
        /// margin of 20 on the left, right and bottom and 40 on top, then snaps both corners to the
        /// grid: nodes spanning (100,200) to (300,260) give (80,160) to (320,280) before snapping.
        /// Without a selection it places a 150-wide, zero-high group at the snapped position.
        /// </summary>
        internal void CreateGroupAround(Vector2 screenMousePosition)
        {
            RectInt groupRect;
            if (m_view.GetSelectedNodeCount() > 0)
            {
                // Starting from the extreme float values lets the first selected node set the
                // bounds; if no selected id has a view, the extremes stay in place.
                Vector2 minPos = new Vector2(float.MaxValue, float.MaxValue);
                Vector2 maxPos = new Vector2(float.MinValue, float.MinValue);
                for (int i = 0, count = m_view.GetSelectedNodeCount(); i < count; i++)
                {
                    long id = m_view.GetSelectedNodeIdAt(i);
                    if (m_view.TryGetNodeView(id, out NodeElement nodeView))
                    {
                        Rect rect = m_view.LocalToContent(nodeView, nodeView.GetBoundingBox());
                        minPos = Vector2.Min(rect.min, minPos);
                        maxPos = Vector2.Max(rect.max, maxPos);
                    }
                }

                groupRect = default(RectInt);
                groupRect.min = Vector2Int.FloorToInt(minPos);
                groupRect.max = Vector2Int.FloorToInt(maxPos);
                groupRect.xMin -= 20;
                groupRect.xMax += 20;
                groupRect.yMin -= 40;
                groupRect.yMax += 20;
                groupRect.min = GridBackground.SnapToGridPoint(groupRect.min);
                groupRect.max = GridBackground.SnapToGridPoint(groupRect.max);
            }
            else
            {
                Vector2Int pos = GridBackground.SnapToGridPoint(Vector2Int.RoundToInt(screenMousePosition));
                groupRect = new RectInt(pos, new Vector2Int(150, 0));
            }

            AddNode(groupRect, typeof(GroupNode), null);
        }

        /// <summary>
        /// Creates a comment node 150 wide and zero high at the grid-snapped position, the same
        /// default size used for groups and menu-created nodes.
        /// </summary>
        internal void CreateCommentAt(Vector2 screenMousePosition)
        {
            Vector2Int pos = GridBackground.SnapToGridPoint(Vector2Int.RoundToInt(screenMousePosition));
            RectInt rectInt = new RectInt(pos, new Vector2Int(150, 0));

            AddNode(rectInt, typeof(CommentNode), null);
        }

        /// <summary>
        /// Appends one node to the serialized array and builds its editor. The new element is
        /// filled from a fresh NodeRecord of nodeType named from the type's menu entry, then the
        /// initializer, the editor, focus, selection and list sorting follow; the changes are
        /// applied to the object last.
        /// </summary>
        NodeEditor AddNode(RectInt rectInt, Type nodeType, Action<SerializedProperty> initializer)
        {
            // Update first, so the array size and the new element reflect the current serialized
            // state.
            GetGraphProperty().serializedObject.Update();

            // Postfix ++ yields the old size, which is the new element's index: with three nodes
            // the index is 3 and the size becomes 4.
            int index = m_nodeCollection.arraySize++;
            NodeItem nodeItem = PooledPropertyEditor<NodeItem>.Get(m_nodeCollection.GetArrayElementAtIndex(index));
            TypeMenuEntry menuEntry = TypeMenuEntry.GetMenuInfo(nodeType);
            string title = menuEntry.Name ?? StringTable.GetString0();

            Internal.NodeRecord nodeData = Internal.NodeRecord.Create(nodeType);
            nodeData.SetName(title);
            nodeData.SetPosition(rectInt);
            nodeItem.LoadFrom(nodeData);

            SerializedProperty nodeProperty = nodeItem.ReferenceProperty;
            // The initializer sees the node property before the editor exists, so the editor built
            // next already shows its changes.
            initializer?.Invoke(nodeProperty);
            NodeEditor nodeEditor = CreateNodeEditor(index, nodeItem);

            NodeElement nodeView = nodeEditor.GetNodeView();
            nodeView.Focus();
            nodeView.ClearNameField();
            m_view.ToggleNodeSelection(nodeView, false);

            NodeListView.SortNodes();

            GetGraphProperty().serializedObject.ApplyModifiedProperties();
            return nodeEditor;
        }

        /// <summary>
        /// Rounds the position to integers, snaps it to the grid when asked, and adds a node 150
        /// wide and zero high there.
        /// </summary>
        internal NodeEditor AddNodeAtPosition(Vector2 mousePosition, Type nodeType, bool usingGrid, Action<SerializedProperty> initializer)
        {
            Vector2Int pos = Vector2Int.RoundToInt(mousePosition);
            if (usingGrid)
            {
                pos = GridBackground.SnapToGridPoint(pos);
            }

            RectInt rectInt = new RectInt(pos, new Vector2Int(150, 0));

            return AddNode(rectInt, nodeType, initializer);
        }

        /// <summary>
        /// When the view already shows a field for this port path, its connector is reused and the
        /// returned handle is the default value; otherwise a pooled connector is rented and the
        /// caller must dispose the handle.
        /// </summary>
        internal PooledObject<PortConnector> GetPortConnector(SerializedProperty portProperty, out PortConnector siblingPortConnector)
        {
            PortField portField = m_view.FindPortFieldByPath(portProperty.propertyPath);
            if (portField != null)
            {
                siblingPortConnector = portField.PortConnector;
                return default(PooledObject<PortConnector>);
            }

            return PortConnector.Get(portProperty, out siblingPortConnector);
        }

        /// <summary>
        /// Connects two ports, inserting a converter when their data types differ. Non-data ports
        /// and compatible types connect directly. If exactly one converter type matches, it is
        /// created; if several match, a menu at the drop point lets the user pick; if none match,
        /// nothing is connected.
        /// </summary>
        public void CreateConvertNodeIfNesessaryAndConnectWire(PortConnector outputPortConnector, PortConnector inputPortConnector, Vector2 convertNodePos)
        {
            if (!(outputPortConnector is IDataPortConnector outputConnector) || !(inputPortConnector is IDataPortConnector inputConnector))
            {
                ConnectPorts(outputPortConnector, inputPortConnector);
                return;
            }

            Type outputType = outputConnector.DataType;
            Type inputType = inputConnector.DataType;

            if (DataPortConnectorBase.IsTypeCompatible(outputType, inputType))
            {
                ConnectPorts(outputPortConnector, inputPortConnector);
                return;
            }

            IReadOnlyList<Type> convertPorts = ConvertibleTypeRegistry.GetMatchingTypes(outputType, inputType);
            if (convertPorts.Count == 1)
            {
                Type convertPort = convertPorts[0];
                // A single null match creates nothing.
                if (convertPort != null)
                {
                    CreateConvertNode(convertPort, outputPortConnector, outputType, inputPortConnector, inputType, convertNodePos);
                }
            }
            else if (convertPorts.Count > 1)
            {
                // The properties are kept, not the connectors, because the menu callback runs
                // later; fresh connectors are rented inside it and disposed by the using blocks.
                SerializedProperty outProperty = outputPortConnector.Property;
                SerializedProperty inProperty = inputPortConnector.Property;

                string outputTypeName = TypeDisplayUtility.GetTypeName(outputType, false);
                string inputTypeName = TypeDisplayUtility.GetTypeName(inputType, false);

                AdvancedMenu advancedMenu = new AdvancedMenu();
                advancedMenu.SetRootName(L10n.Tr(StringTable.GetString141()) + StringTable.GetString142() + outputTypeName + StringTable.GetString143() + inputTypeName);

                foreach (Type convertPort in convertPorts)
                {
                    TypeMenuEntry menuEntry = TypeMenuEntry.GetMenuInfo(convertPort);
                    TypedMenuItem advancedMenuItem = advancedMenu.AddItem<TypedMenuItem>(menuEntry.MenuCategory, convertPort);
                    advancedMenuItem.ItemType = convertPort;
                    advancedMenuItem.HelpUrl = menuEntry.MenuInfo.HelpUrl;
                    advancedMenuItem.Tooltip = menuEntry.MenuInfo.Description;
                    advancedMenuItem.Keywords = menuEntry.MenuInfo.Keywords;
                    // Converters without their own icon show the reference icon instead of the
                    // fallback.
                    Texture2D icon = MemberIcons.IconForTypeOrMember(convertPort);
                    if (icon == MemberIcons.FallbackIcon)
                    {
                        icon = MemberIcons.ReferenceIcon;
                    }
                    advancedMenuItem.Icon = icon;
                }

                Rect triggerRect = GetGraphView().ContentToWorld(new Rect(convertNodePos, Vector2.zero));
                triggerRect = PanelExtensions.WorldToScreen(GetGraphView().panel, triggerRect);
                advancedMenu.Show(triggerRect, item =>
                {
                    if (item is TypedMenuItem argument)
                    {
                        using (PortConnector.Get(outProperty, out PortConnector siblingOutPortConnector))
                        using (PortConnector.Get(inProperty, out PortConnector siblingInPortConnector))
                        {
                            CreateConvertNode(argument.ItemType, siblingOutPortConnector, outputType, siblingInPortConnector, inputType, convertNodePos);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Adds a converter node 15 units up and left of the drop point and wires it between the
        /// two ports. Its input port is typed with the source's output type and its output port
        /// with the target's input type: a float output feeding a string input gives
        /// InputDataPort&lt;float&gt; and OutputDataPort&lt;string&gt;.
        /// </summary>
        void CreateConvertNode(Type type, PortConnector outputPortConnector, Type outputType, PortConnector inputPortConnector, Type inputType, Vector2 convertNodePos)
        {
            string inFieldName = ConvertNode.GetInputFieldName();
            string outFieldName = ConvertNode.GetOutputFieldName();

            // The port instances are assigned inside the initializer so the editor is built with
            // the typed ports already present.
            NodeEditor nodeEditor = AddNodeAtPosition(convertNodePos - new Vector2(15f, 15f), type, true, property =>
            {
                SerializedProperty inPropertyRelative = property.FindPropertyRelative(inFieldName);
                Type inPortType = typeof(InputDataPort<>).MakeGenericType(outputType);
                inPropertyRelative.managedReferenceValue = Activator.CreateInstance(inPortType);

                SerializedProperty outPropertyRelative = property.FindPropertyRelative(outFieldName);
                Type outPortType = typeof(OutputDataPort<>).MakeGenericType(inputType);
                outPropertyRelative.managedReferenceValue = Activator.CreateInstance(outPortType);
            });

            SerializedProperty inPortProperty = nodeEditor.NodeProperty.FindPropertyRelative(inFieldName);
            PortConnector inPortConnector = PortConnector.CreateFromProperty(inPortProperty);
            SerializedProperty outPortProperty = nodeEditor.NodeProperty.FindPropertyRelative(outFieldName);
            PortConnector outPortConnector = PortConnector.CreateFromProperty(outPortProperty);

            // Two wires are made, source to converter and converter to target, each through
            // ConnectPorts with its checks and undo bracket.
            ConnectPorts(outputPortConnector, inPortConnector);
            ConnectPorts(outPortConnector, inputPortConnector);
        }

        /// <summary>
        /// Deletes the selected nodes, then clears the selection and notifies listeners, since the
        /// selected ids no longer exist.
        /// </summary>
        internal void DeleteSelection()
        {
            DeleteNodes(m_view.GetSelectedNodeIds());
            m_view.ClearSelectionAndNotify();
        }

        /// <summary>
        /// Deletes nodes by id in three passes: it removes editors and collects their array
        /// indices, resets the views of the nodes left, and then deletes elements from the highest
        /// index down. Finally it rebuilds the id-to-index map and rebinds every editor to its
        /// shifted element.
        /// </summary>
        internal void DeleteNodes(IEnumerable<long> ids)
        {
            GetGraphProperty().serializedObject.Update();
            List<int> indexes = new List<int>();
            foreach (long id in ids)
            {
                if (!TryGetNodeEditor(id, out NodeEditor nodeEditor)) continue;

                // Nodes whose editor disallows bypass are kept and their ids ignored.
                if (!nodeEditor.IsBypassAllowed()) continue;

                nodeEditor.RemoveNode();
                RemoveNodeEditor(nodeEditor);

                if (m_nodeIdToIndex.TryGetValue(id, out int index))
                {
                    indexes.Add(index);
                }
            }

            for (int i = 0; i < m_nodeCollection.arraySize; i++)
            {
                long id = ManagedReferenceEditor<NodeItem>.GetId(m_nodeCollection.GetArrayElementAtIndex(i));
                if (TryGetNodeEditor(id, out NodeEditor nodeEditor))
                {
                    nodeEditor.GetNodeView().ResetState();
                }
            }

            // Descending order keeps the remaining indices valid: removing 4 and then 1 leaves
            // both deletions correct, whereas removing 1 first would shift the element at 4 down
            // to 3.
            foreach (int index in indexes.OrderByDescending(x => x))
            {
                m_nodeCollection.DeleteArrayElementAtIndex(index);
            }

            m_nodeIdToIndex.Clear();
            // Elements after a deleted one moved down, so every surviving editor is rebound to its
            // element at the new index.
            for (int i = 0; i < m_nodeCollection.arraySize; i++)
            {
                NodeItem nodeItem = PooledPropertyEditor<NodeItem>.Get(m_nodeCollection.GetArrayElementAtIndex(i));
                m_nodeIdToIndex.Add(nodeItem.Id, i);
                if (TryGetNodeEditor(nodeItem.Id, out NodeEditor nodeEditor))
                {
                    nodeEditor.BindNode(nodeItem);
                }
            }

            NodeListView.SortNodes();
            GetGraphProperty().serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Copying must come first, because deletion removes the editors and array elements the
        /// copy reads.
        /// </summary>
        internal void CutSelection()
        {
            CopySelection();
            DeleteSelection();
        }

        /// <summary>
        /// Returns true if some wire in the collection is both among the first connector's output
        /// wires and the second connector's input wires; the direction is fixed, so swapped
        /// arguments test the opposite wire.
        /// </summary>
        internal bool IsWireAlreadyConnected(PortConnector connectedPort, PortConnector candidatePort)
        {
            long[] outputPorts = connectedPort.GetConnectedWireIds(PortType.Output);
            long[] inputPorts = candidatePort.GetConnectedWireIds(PortType.Input);

            for (int count = 0; count < m_wireCollection.Count; count++)
            {
                DefaultSettings wireItem = m_wireCollection[count];
                if (outputPorts.Contains(wireItem.Id) && inputPorts.Contains(wireItem.Id)) return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a wire from the first connector (output side) to the second (input side). Two
        /// ports of the same type are refused unless both are reroute ports; the shared wire type
        /// must exist and derive from Wire, and failures throw ArgumentException. An existing
        /// identical wire makes the call return without change.
        /// </summary>
        internal void ConnectPorts(PortConnector connectedPortConnector, PortConnector connectorPortConnector)
        {
            if (connectedPortConnector.PortType == connectorPortConnector.PortType && connectedPortConnector.PortType != PortType.Reroute)
            {
                throw new ArgumentException(StringTable.GetString144(), StringTable.GetString145());
            }

            Type wireType = PortConnector.FindSharedWireType(connectedPortConnector, connectorPortConnector);
            if (wireType == null)
            {
                throw new ArgumentException(StringTable.GetString146());
            }
            if (!typeof(Wire).IsAssignableFrom(wireType))
            {
                throw new ArgumentException(StringTable.GetString147(), StringTable.GetString148());
            }
            if (IsWireAlreadyConnected(connectedPortConnector, connectorPortConnector)) return;

            // The wire is created between Update and ApplyModifiedProperties so the new array
            // element is written as one change.
            GetGraphProperty().serializedObject.Update();
            CreateWire(connectedPortConnector, connectorPortConnector, wireType);
            GetGraphProperty().serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// True when any wire on the given side has a known controller that reports
        /// CanEditInPlayMode; wires without a controller are ignored.
        /// </summary>
        internal bool HasConnectedNode(PortConnector portConnector, PortType portType)
        {
            long[] wireIds = portConnector.GetConnectedWireIds(portType);
            foreach (long wireId in wireIds)
            {
                if (!TryGetWireEditor(wireId, out PortTooltipController wireEditor)) continue;

                if (wireEditor.CanEditInPlayMode())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes every wire recorded on the given side of the port, without its own Update and
        /// Apply bracket.
        /// </summary>
        internal void RefreshPortConnections(PortConnector portConnector, PortType portType)
        {
            long[] wireIds = portConnector.GetConnectedWireIds(portType);
            RemoveWiresById(wireIds);
        }

        /// <summary>
        /// Reroute ports carry wires on both sides, so both are cleared; other ports only on their
        /// own side.
        /// </summary>
        internal void RefreshPort(PortConnector portConnector)
        {
            PortType portType = portConnector.PortType;
            if (portType == PortType.Reroute)
            {
                RefreshPortConnections(portConnector, PortType.Input);
                RefreshPortConnections(portConnector, PortType.Output);
            }
            else
            {
                RefreshPortConnections(portConnector, portType);
            }
        }

        /// <summary>
        /// Removes each wire whose id is found as a weak reference under property. The scan runs
        /// from the end so RemoveWireAt shifts only elements that were already visited.
        /// </summary>
        public void DeleteWireFromConnectionProperty(SerializedProperty property)
        {
            for (int i = m_wireCollection.Count - 1; i >= 0; i--)
            {
                DefaultSettings wireItem = m_wireCollection[i];
                SerializedProperty wireProperty = property.FindByManagedReferenceId(wireItem.Id, SerializedPropertyExtensions.ManagedReferenceTypes.WeakReference);
                if (wireProperty != null)
                {
                    RemoveWireAt(i);
                }
            }
        }

        /// <summary>
        /// Removes the wire at wireIndex unless its controller exists and refuses
        /// CanEditInPlayMode. It detaches the id from both ends shown in the view, disposes the
        /// controller and removes the element. It calls neither Update nor Apply; callers bracket
        /// it.
        /// </summary>
        internal void RemoveWireAt(int wireIndex)
        {
            DefaultSettings wireItem = m_wireCollection[wireIndex];
            long id = wireItem.Id;
            // When no controller exists, the wire is removed without the play mode check and the
            // disposal step is skipped.
            if (m_wireEditors.TryGetValue(id, out PortTooltipController wireEditor) && !wireEditor.CanEditInPlayMode())
            {
                return;
            }

            m_view.FindPortsForConnection(id, out PortField inputPortField, out PortField outputPortField);
            if (inputPortField != null)
            {
                inputPortField.PortConnector.DisconnectWire(id, PortType.Input);
            }

            if (outputPortField != null)
            {
                outputPortField.PortConnector.DisconnectWire(id, PortType.Output);
            }

            if (wireEditor != null)
            {
                wireEditor.Dispose();
                m_wireEditors.Remove(id);
            }

            m_wireCollection.RemoveAt(wireIndex);
        }

        /// <summary>
        /// Copies only through the clipboard; the selection and the graph are left unchanged.
        /// </summary>
        internal void CopySelection()
        {
            CopyNodesToClipboard(m_view.GetSelectedNodeIds());
        }

        /// <summary>
        /// True when at least one selected id has a view whose node reference is not null, so
        /// selected missing-type nodes alone do not count.
        /// </summary>
        internal bool SelectionHasNodes()
        {
            foreach (long id in m_view.GetSelectedNodeIds())
            {
                if (m_view.TryGetNodeView(id, out NodeElement nodeView) && nodeView.GetBoundProperty().ReferenceProperty.managedReferenceValue != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copy needs a selected node with data and a selected node that allows bypass; these need
        /// not be the same node.
        /// </summary>
        internal bool CanCopySelection()
        {
            return SelectionHasNodes() && SelectionHasEditableNodes();
        }

        /// <summary>
        /// True when any selected node's editor allows bypass, the same test DeleteNodes uses to
        /// decide what it may remove.
        /// </summary>
        internal bool SelectionHasEditableNodes()
        {
            foreach (long id in m_view.GetSelectedNodeIds())
            {
                if (m_view.TryGetNodeView(id, out NodeElement nodeView) && nodeView.GetEditor().IsBypassAllowed())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds GraphData with the source object, each copied node record and the wires on their
        /// ports, then copies it to the clipboard. One visited set is shared over all nodes, so a
        /// wire between two copied nodes is recorded once.
        /// </summary>
        internal void CopyNodesToClipboard(IEnumerable<long> ids)
        {
            GraphData graph = new GraphData();
            HashSet<long> visitedWireIds = new HashSet<long>();
            NodeGraph nodeGraph = GetNodeGraph();
            graph.Obj = (SerializableObjectRef)GetGraphProperty().serializedObject.targetObject;

            foreach (long id in ids)
            {
                if (!nodeGraph.TryGetNode(id, out Node node)) continue;
                if (node == null) continue;

                // The record's index in the runtime graph is used as the index into the serialized
                // node array, so the two orders must match.
                int index = nodeGraph.IndexOfNode(node.nodeRecord);
                graph.Nodes.Add(node.nodeRecord);
                SerializedProperty nodeProperty = ManagedReferenceEditor<NodeItem>.FindReferenceProperty(m_nodeCollection.GetArrayElementAtIndex(index));
                CollectWires(nodeProperty, graph.Wires, visitedWireIds);
            }

            Clipboard.instance.Copy<GraphData>(graph);
        }

        /// <summary>
        /// Reroute ports carry wires on both sides, so both are collected; other ports only on
        /// their own side.
        /// </summary>
        internal void CollectWires(SerializedProperty nodeProperty, List<SerializedWire> wires, HashSet<long> visitedWireIds)
        {
            foreach (SerializedProperty portProperty in nodeProperty.EnumerateAssignableProperties(typeof(PortBase), false))
            {
                using (PortConnector.Get(portProperty, out PortConnector portConnector))
                {
                    if (portConnector.PortType == PortType.Reroute)
                    {
                        CollectPortWires(portConnector, wires, visitedWireIds, PortType.Input);
                        CollectPortWires(portConnector, wires, visitedWireIds, PortType.Output);
                    }
                    else
                    {
                        CollectPortWires(portConnector, wires, visitedWireIds, portConnector.PortType);
                    }
                }
            }
        }

        /// <summary>
        /// Records, for each wire on one side of a port, where its far end sits: the port path
        /// relative to the far end's managed reference owner, that owner's id and whether it is the
        /// same owner as this port. A far end without an owner gets owner id -2 and keeps its full
        /// path. Example: owner path a.b and port path a.b.in give Substring(4, 2), which is in.
        /// </summary>
        void CollectPortWires(PortConnector portConnector, List<SerializedWire> wires, HashSet<long> visitedWireIds, PortType portType)
        {
            // The far end is on the opposite side: for an output port it is the input field of the
            // wire.
            PortType conjugatePortType = portType == PortType.Input ? PortType.Output : PortType.Input;
            SerializedProperty ownerProperty = portConnector.Property.GetManagedReferenceAncestor();
            long ownerId = ownerProperty != null ? ownerProperty.managedReferenceId : -1L;

            foreach (long wireId in portConnector.GetConnectedWireIds(portType))
            {
                // HashSet.Add returns false for an id already seen, so each wire is recorded only
                // once across all copied nodes.
                if (!visitedWireIds.Add(wireId)) continue;

                SerializedProperty wireProperty = GetGraphProperty().FindByManagedReferenceId(wireId, SerializedPropertyExtensions.ManagedReferenceTypes.InstanceReference);

                m_view.FindPortsForConnection(wireId, out PortField inputPortField, out PortField outputPortField);
                PortField wirePortField = conjugatePortType == PortType.Input ? inputPortField : outputPortField;

                SerializedWire objectWire = new SerializedWire();
                string propertyPath = wirePortField.PortConnector.Property.propertyPath;
                SerializedProperty wireOwnerProperty = wirePortField.Property.GetManagedReferenceAncestor();
                if (wireOwnerProperty != null)
                {
                    objectWire.Self = ownerId == wireOwnerProperty.managedReferenceId;
                    objectWire.OwnerId = wireOwnerProperty.managedReferenceId;
                    int propertyLength = wireOwnerProperty.propertyPath.Length + 1;
                    propertyPath = propertyPath.Substring(propertyLength, propertyPath.Length - propertyLength);
                }
                else
                {
                    objectWire.Self = false;
                    objectWire.OwnerId = -2L;
                }

                objectWire.PortPropertyPath = propertyPath;
                objectWire.RefId = wireId;
                objectWire.Wire = wireProperty.managedReferenceValue as Wire;

                wires.Add(objectWire);
            }
        }

        /// <summary>
        /// Returns the first editor whose node type is exactly type; subclasses do not match. Used
        /// to enforce the one-per-graph flag on creation and on paste.
        /// </summary>
        NodeEditor GetHasBehaviourNodeEditor(Type type)
        {
            foreach (NodeEditor nodeEditor in m_nodeIdToNodeEditor.Values)
            {
                if (nodeEditor.NodeType == type) return nodeEditor;
            }

            return null;
        }

        /// <summary>
        /// True when the clipboard holds GraphData with at least one node record whose value loads
        /// and whose type the graph's restriction accepts, the same filter PasteNodes applies.
        /// </summary>
        internal bool CanPasteNodes()
        {
            if (!Clipboard.instance.TryGetContext(out GraphData graph)) return false;

            List<Internal.NodeRecord> nodes = graph?.Nodes;
            if (nodes == null) return false;

            foreach (Internal.NodeRecord nodeData in nodes)
            {
                Node loadedNode = ((Internal.IValueSource<Node>)nodeData).GetValue();
                if (loadedNode == null) continue;

                Type nodeType = loadedNode.GetType();
                if (!m_typeRestriction.IsSupported(nodeType)) continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Pastes the accepted clipboard nodes so their common top-left corner lands on the
        /// grid-snapped mouse position, then restores their wires. Example: nodes at (100,50) and
        /// (180,120) with the mouse snapped to (400,300) give a minimum of (100,50), an offset of
        /// (300,250), and new positions (400,300) and (480,370).
        /// </summary>
        internal void PasteNodes(Vector2 mousePosition)
        {
            if (!Clipboard.instance.TryGetContext(out GraphData graph)) return;

            List<Internal.NodeRecord> nodes = graph?.Nodes;
            if (nodes == null) return;

            List<Internal.NodeRecord> targetNodes = new List<Internal.NodeRecord>();
            Vector2Int minPos = new Vector2Int(int.MaxValue, int.MaxValue);

            foreach (Internal.NodeRecord nodeData in nodes)
            {
                Node loadedNode = ((Internal.IValueSource<Node>)nodeData).GetValue();
                if (loadedNode == null) continue;

                Type nodeType = loadedNode.GetType();
                if (!m_typeRestriction.IsSupported(nodeType)) continue;

                targetNodes.Add(nodeData);
                minPos = Vector2Int.Min(nodeData.Position().min, minPos);
            }

            // Nothing is touched, not even the selection, when no clipboard node is accepted.
            if (targetNodes.Count == 0) return;

            Vector2Int screenPos = GridBackground.SnapToGridPoint(Vector2Int.RoundToInt(mousePosition));

            GetGraphProperty().serializedObject.Update();
            m_view.ClearSelectionAndNotify();
            List<NodeEditor> pastedNodeEditors = new List<NodeEditor>();
            foreach (Internal.NodeRecord nodeData in targetNodes)
            {
                Node loadedNode = ((Internal.IValueSource<Node>)nodeData).GetValue();
                Type nodeType = loadedNode.GetType();
                Internal.NodeKindAttribute attribute = Core.AttributeCache.GetAttribute<Internal.NodeKindAttribute>(nodeType);
                NodeEditor associatedNodeEditor = null;
                // For types flagged as one per graph, an existing node of that type is overwritten
                // with the pasted name, comment state, position and fields instead of getting a
                // second node.
                if (attribute != null && ((int)attribute.Attributes & 1) == 1)
                {
                    associatedNodeEditor = GetHasBehaviourNodeEditor(nodeType);
                }

                if (associatedNodeEditor != null)
                {
                    NodeItem nodeItem = associatedNodeEditor.GetSerializedNode();
                    nodeItem.NameProperty.stringValue = nodeData.Name();
                    nodeItem.HiddenProperty.boolValue = nodeData.ShowComment();
                    nodeItem.NoteProperty.stringValue = nodeData.Comment();

                    SerializedProperty boundsProperty = nodeItem.BoundsProperty;
                    RectInt offsetRect = boundsProperty.rectIntValue;
                    offsetRect.position = nodeData.Position().position + screenPos - minPos;
                    boundsProperty.rectIntValue = offsetRect;

                    SerializedProperty nodeProperty = nodeItem.ReferenceProperty;
                    nodeProperty.CopyChildFields(((Internal.IValueSource<Node>)nodeData).GetValue());
                    ManagedReferenceEditorUtility.ClearSerializedReferences(nodeProperty);

                    // The existing editor rebuilds its element so the overwritten fields show, and
                    // it joins the pasted list so its wires are restored too.
                    associatedNodeEditor.BuildNodeElement();

                    pastedNodeEditors.Add(associatedNodeEditor);
                }
                else
                {
                    int nextIndex = m_nodeCollection.arraySize++;
                    NodeItem nodeItem = PooledPropertyEditor<NodeItem>.Get(m_nodeCollection.GetArrayElementAtIndex(nextIndex));
                    Internal.NodeRecord newNodeData = new Internal.NodeRecord();
                    // The record's serialized fields are copied into a new record, so the
                    // clipboard record is not changed by the position offset below.
                    EditorUtility.CopySerializedManagedFieldsOnly(nodeData, newNodeData);

                    RectInt offsetRect = newNodeData.Position();
                    offsetRect.position += screenPos - minPos;
                    newNodeData.SetPosition(offsetRect);

                    nodeItem.LoadFrom(newNodeData);
                    ManagedReferenceEditorUtility.ClearSerializedReferences(nodeItem.ReferenceProperty);

                    NodeEditor createNodeEditor = CreateNodeEditor(nextIndex, nodeItem);
                    NodeElement view = createNodeEditor.GetNodeView();

                    // Each newly created node is added to the selection cleared above, so the
                    // pasted nodes end up selected.
                    m_view.ToggleNodeSelection(view, true);
                    pastedNodeEditors.Add(createNodeEditor);
                }
            }
            // Node changes are applied before wire restoration, which reads the new node
            // properties through their connectors; wires and sorting are applied again at the end.
            GetGraphProperty().serializedObject.ApplyModifiedProperties();

            RestorePastedWires(pastedNodeEditors, graph.Obj, graph.Wires);

            NodeListView.SortNodes();

            GetGraphProperty().serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Restores wires for pasted nodes. Their ports still hold wire ids from the source; each
        /// port side is handed to RestorePortWires with one visited set shared across all pasted
        /// nodes, so a wire rebuilt from one end is not rebuilt from the other.
        /// </summary>
        internal void RestorePastedWires(List<NodeEditor> pastedNodeEditors, Object sourceObject, List<SerializedWire> sourceWires)
        {
            HashSet<long> visitedWireIds = new HashSet<long>();
            for (int i = 0; i < pastedNodeEditors.Count; i++)
            {
                NodeEditor nodeEditor = pastedNodeEditors[i];
                if (nodeEditor == null) continue;

                foreach (SerializedProperty portProperty in nodeEditor.NodeProperty.EnumerateAssignableProperties(typeof(PortBase), true))
                {
                    using (PortConnector.Get(portProperty, out PortConnector portConnector))
                    {
                        if (portConnector.PortType == PortType.Reroute)
                        {
                            RestorePortWires(nodeEditor, portConnector, PortType.Input, pastedNodeEditors, sourceObject, sourceWires, visitedWireIds);
                            RestorePortWires(nodeEditor, portConnector, PortType.Output, pastedNodeEditors, sourceObject, sourceWires, visitedWireIds);
                        }
                        else
                        {
                            RestorePortWires(nodeEditor, portConnector, portConnector.PortType, pastedNodeEditors, sourceObject, sourceWires, visitedWireIds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the wires recorded on one side of a pasted port. The wire type comes from
        /// sourceWires when given, else from the current graph. If the other end is also pasted, a
        /// new wire joins the two copies; if the source is this same object, ReconnectWire uses the
        /// saved far end; otherwise ReconnectWireFromSource looks for the far end in the view.
        /// </summary>
        void RestorePortWires(
            NodeEditor pastedNodeEditor, PortConnector pastedPortConnector, PortType pastedPortType, List<NodeEditor> allNewNodeEditors, Object sourceObject,
            List<SerializedWire> sourceWires, HashSet<long> visitedWireIds)
        {
            if (!pastedPortConnector.HasConnectableWires(pastedPortType)) return;

            foreach (long wireId in pastedPortConnector.GetConnectedWireIds(pastedPortType))
            {
                // Ids already handled, including new ids created in this pass, are skipped.
                if (visitedWireIds.Contains(wireId)) continue;

                Wire wire = null;
                if (sourceWires != null)
                {
                    foreach (SerializedWire sourceWire in sourceWires)
                    {
                        if (sourceWire.RefId == wireId)
                        {
                            wire = sourceWire.Wire;
                            break;
                        }
                    }
                }
                else
                {
                    SerializedProperty wireProperty = GetGraphProperty().FindByManagedReferenceId(wireId, SerializedPropertyExtensions.ManagedReferenceTypes.InstanceReference);
                    if (wireProperty != null)
                    {
                        wire = wireProperty.managedReferenceValue as Wire;
                    }
                }

                PortConnector otherPortConnector = null;
                if (allNewNodeEditors != null)
                {
                    for (int i = 0; i < allNewNodeEditors.Count; i++)
                    {
                        NodeEditor otherNodeEditor = allNewNodeEditors[i];
                        foreach (SerializedProperty otherPortProperty in otherNodeEditor.NodeProperty.EnumerateAssignableProperties(typeof(PortBase), true))
                        {
                            // The pasted port itself is skipped so a wire is never matched back to
                            // its own end.
                            if (SerializedProperty.EqualContents(otherPortProperty, pastedPortConnector.Property)) continue;

                            PortConnector candidate = PortConnector.CreateFromProperty(otherPortProperty);
                            foreach (long candidateWireId in candidate.EnumerateWireIds())
                            {
                                if (candidateWireId == wireId)
                                {
                                    otherPortConnector = candidate;
                                    break;
                                }
                            }
                            if (otherPortConnector != null) break;

                            // Candidates that do not hold the wire are released right away; a
                            // match is kept until after wiring and released below.
                            PortConnector.ReleaseConnector(candidate);
                        }
                        if (otherPortConnector != null) break;
                    }
                }

                if (otherPortConnector != null)
                {
                    PortConnector inWire = pastedPortType == PortType.Input ? pastedPortConnector : otherPortConnector;
                    PortConnector outWire = pastedPortType == PortType.Input ? otherPortConnector : pastedPortConnector;
                    // The old id is detached from both copies before the new wire is made; if the
                    // wire type is unknown the ids are still detached but no wire is created.
                    inWire.DisconnectWire(wireId, PortType.Input);
                    outWire.DisconnectWire(wireId, PortType.Output);
                    if (wire != null)
                    {
                        // The new id goes into the visited set so the other copy, which now holds
                        // it, skips it.
                        visitedWireIds.Add(CreateWire(outWire, inWire, wire.GetType()));
                    }
                    PortConnector.ReleaseConnector(otherPortConnector);
                }
                else if (sourceObject == pastedPortConnector.Property.serializedObject.targetObject)
                {
                    SerializedWire objectWire = null;
                    foreach (SerializedWire sourceWire in sourceWires)
                    {
                        if (sourceWire.RefId == wireId)
                        {
                            objectWire = sourceWire;
                            break;
                        }
                    }

                    long newWireId = ReconnectWire(pastedNodeEditor, pastedPortConnector, pastedPortType, objectWire, wireId);
                    // A result of -2 means no wire was made, and only valid ids are marked
                    // visited.
                    if (Core.SerializableTypes.IsValidReferenceId(newWireId))
                    {
                        visitedWireIds.Add(newWireId);
                    }
                }
                else
                {
                    long newWireId = ReconnectWireFromSource(pastedPortConnector, pastedPortType, wire, wireId);
                    if (Core.SerializableTypes.IsValidReferenceId(newWireId))
                    {
                        visitedWireIds.Add(newWireId);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over every editor and every port index for the first node holding wire id
        /// on the given side; returns null when no node holds it.
        /// </summary>
        NodeEditor GetNodeEditorByPortConnector(long id, PortType portType)
        {
            foreach (NodeEditor otherNode in m_nodeIdToNodeEditor.Values)
            {
                // Each node's ports are indexed from zero up to GetPortCount(); the first node
                // holding the wire id on the given side is returned.
                for (int i = 0; i < otherNode.GetPortCount(); i++)
                {
                    PortConnector portEdge = otherNode.GetPortConnector(i);
                    if (portEdge.ContainsWire(portType, id))
                    {
                        return otherNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when fromType has no DisallowTypesAttribute and true when the attribute
        /// lists no types; otherwise it returns true only if a listed non-null type is assignable
        /// from toType.
        /// </summary>
        static bool CanTypeConnect(Type fromType, Type toType)
        {
            Internal.DisallowTypesAttribute port = Core.AttributeCache.GetAttribute<Internal.DisallowTypesAttribute>(fromType);
            if (port == null) return false;

            if (port.DisallowTypes == null || port.DisallowTypes.Length == 0) return true;

            foreach (Type connectionType in port.DisallowTypes)
            {
                if (connectionType == null) continue;
                if (connectionType.IsAssignableFrom(toType)) return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first search from toNode, following wires on the portType side of its plain and
        /// reroute ports to the nodes at their far ends, and only through nodes that pass
        /// CanTypeConnect. Returns true on reaching fromNode. The closed id set stops cycles, so
        /// each node is expanded at most once.
        /// </summary>
        internal bool CanReachNodeThroughReroutes(NodeEditor fromNode, NodeEditor toNode, PortType portType, Type toConnectionType)
        {
            NodeItem nodeItem = toNode.GetSerializedNode();
            Type toType = nodeItem.ReferenceType;
            if (!CanTypeConnect(toType, toConnectionType)) return false;

            // The type check on toNode runs first, so a node reaches itself only when its own type
            // passes.
            if (toNode == fromNode) return true;

            using (Internal.StackPool<NodeEditor>.RentPooled(out Stack<NodeEditor> openNodes))
            using (UnityEngine.Pool.CollectionPool<HashSet<long>, long>.Get(out HashSet<long> closedIds))
            {
                openNodes.Push(toNode);
                closedIds.Add(toNode.Id);
                while (openNodes.Count > 0)
                {
                    NodeEditor closeNode = openNodes.Pop();
                    for (int i = 0; i < closeNode.GetPortCount(); i++)
                    {
                        PortConnector portEdge = closeNode.GetPortConnector(i);
                        if (portEdge.PortType != PortType.Reroute && portEdge.PortType != portType) continue;

                        PortType conjugatePortType = portType == PortType.Input ? PortType.Output : PortType.Input;
                        foreach (long otherId in portEdge.GetConnectedWireIds(portType))
                        {
                            NodeEditor otherNodeEditor = GetNodeEditorByPortConnector(otherId, conjugatePortType);

                            if (otherNodeEditor == null) continue;
                            if (closedIds.Contains(otherNodeEditor.Id)) continue;

                            Type otherNodeDataType = otherNodeEditor.GetSerializedNode().ReferenceType;
                            if (!CanTypeConnect(otherNodeDataType, toConnectionType)) continue;

                            if (otherNodeEditor == fromNode)
                            {
                                return true;
                            }

                            openNodes.Push(otherNodeEditor);
                            closedIds.Add(otherNodeEditor.Id);
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Reconnects a pasted port to the far end recorded in objectWire within the same object,
        /// returning the new wire id, or -2 after detaching the stale id. The far end is found by
        /// owner and relative path, must be a port field and must belong to a node with an editor,
        /// and the pasted connector must accept the connection.
        /// </summary>
        internal long ReconnectWire(NodeEditor pastedNodeEditor, PortConnector pastedPortConnector, PortType pastedPortType, SerializedWire objectWire, long wireId)
        {
            if (objectWire == null)
            {
                pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                return -2L;
            }

            SerializedProperty otherWireOwnerProperty = null;
            // For a same-owner wire the owner is the pasted node's own managed reference ancestor,
            // so the wire is rebuilt inside the copy; otherwise the owner is looked up by its
            // saved id.
            if (objectWire.Self)
            {
                otherWireOwnerProperty = pastedPortConnector.Property.GetManagedReferenceAncestor();
            }
            else if (Core.SerializableTypes.IsValidReferenceId(objectWire.OwnerId))
            {
                otherWireOwnerProperty = SerializedObjectExtensions.GetManagedReferenceProperty(pastedPortConnector.Property.serializedObject, objectWire.OwnerId);
            }

            if (otherWireOwnerProperty == null)
            {
                pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                return -2L;
            }

            SerializedProperty wireConnectionProperty = otherWireOwnerProperty.FindPropertyRelative(objectWire.PortPropertyPath);
            if (wireConnectionProperty == null)
            {
                pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                return -2L;
            }

            ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(wireConnectionProperty, out Type wirePortType);
            // A port declared in an array or list is checked by its element type.
            if (Core.SerializableTypes.IsSupportedCollection(wirePortType))
            {
                wirePortType = TypeUtility.GetArrayOrListElementType(wirePortType);
            }

            if (!typeof(PortBase).IsAssignableFrom(wirePortType))
            {
                pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                return -2L;
            }

            if (!TryGetNodeEditorFromProperty(wireConnectionProperty, out NodeEditor wireNodeEditor))
            {
                pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                return -2L;
            }

            using (PortConnector.Get(wireConnectionProperty, out PortConnector wireConnectionPortConnector))
            {
                if (!pastedPortConnector.IsConnectable(this, pastedNodeEditor, wireNodeEditor, wireConnectionPortConnector, pastedPortType))
                {
                    pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                    return -2L;
                }

                bool resolvable = true;
                PortType conjugatePortType = pastedPortType == PortType.Input ? PortType.Output : PortType.Input;
                // When the far end lies in the same owner, its stale id is detached from the
                // opposite side and the wire is always rebuilt.
                if (objectWire.Self)
                {
                    wireConnectionPortConnector.DisconnectWire(wireId, conjugatePortType);
                }
                else
                {
                    Type wireType = objectWire.Wire.GetType();
                    // For a far end elsewhere the wire is rebuilt only when that port accepts more
                    // than one wire of this type, or is not type-connectable for it, and the
                    // reroute search does not reach the pasted node; every other case ends
                    // unresolved.
                    if (wireConnectionPortConnector.SupportsMultipleWires(wireType, conjugatePortType) || !wireConnectionPortConnector.IsTypeConnectable(conjugatePortType, wireType))
                    {
                        if (CanReachNodeThroughReroutes(pastedNodeEditor, wireNodeEditor, pastedPortType, wireType))
                        {
                            resolvable = false;
                        }
                    }
                    else
                    {
                        resolvable = false;
                    }
                }

                if (resolvable)
                {
                    pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                    PortConnector inWire = pastedPortType == PortType.Input ? pastedPortConnector : wireConnectionPortConnector;
                    PortConnector outWire = pastedPortType == PortType.Input ? wireConnectionPortConnector : pastedPortConnector;
                    // The new wire gets the copied wire's type, with the output end first as
                    // CreateWire expects.
                    return CreateWire(outWire, inWire, objectWire.Wire.GetType());
                }

                pastedPortConnector.DisconnectWire(wireId, pastedPortType);
                return -2L;
            }
        }

        public bool TryGetNodeEditor(long nodeId, out NodeEditor nodeEditor)
        {
            return m_nodeIdToNodeEditor.TryGetValue(nodeId, out nodeEditor);
        }

        /// <summary>
        /// Finds the node that owns property by asking for its NodeRecord-typed property and
        /// reading that property's id; returns false for a null property, for no such property or
        /// for an id without an editor.
        /// </summary>
        internal bool TryGetNodeEditorFromProperty(SerializedProperty property, out NodeEditor nodeEditor)
        {
            if (property == null)
            {
                nodeEditor = null;
                return false;
            }

            SerializedProperty propertyHasNodeItem = property.FindAssignableProperty(typeof(Internal.NodeRecord));
            if (propertyHasNodeItem == null)
            {
                nodeEditor = null;
                return false;
            }

            long id = ManagedReferenceEditor<NodeItem>.GetId(propertyHasNodeItem);
            return TryGetNodeEditor(id, out nodeEditor);
        }

        /// <summary>
        /// Rebuilds a pasted port's wire to a far end shown in the current view under the same wire
        /// id. The far port is taken from the side opposite type, and a wire of the same type is
        /// created when that port accepts multiple wires or is not type-connectable for it. In
        /// every other case, including a null wire, the stale id is detached and -2 is returned.
        /// </summary>
        internal long ReconnectWireFromSource(PortConnector portEdgeA, PortType type, Wire wire, long otherWireNodeId)
        {
            if (wire != null)
            {
                Type selfWireType = wire.GetType();
                m_view.FindPortsForConnection(otherWireNodeId, out PortField inputPortField, out PortField outputPortField);

                PortConnector otherPort = type != PortType.Input ? inputPortField?.PortConnector : outputPortField?.PortConnector;
                PortType otherType = type == PortType.Input ? PortType.Output : PortType.Input;
                if (otherPort != null && (otherPort.SupportsMultipleWires(selfWireType, otherType) || !otherPort.IsTypeConnectable(otherType, selfWireType)))
                {
                    portEdgeA.DisconnectWire(otherWireNodeId, type);
                    PortConnector inWire = type == PortType.Input ? portEdgeA : otherPort;
                    PortConnector outWire = type == PortType.Input ? otherPort : portEdgeA;
                    return CreateWire(outWire, inWire, selfWireType);
                }
            }

            portEdgeA.DisconnectWire(otherWireNodeId, type);
            return -2L;
        }

        /// <summary>
        /// Restores one node's wires with no other pasted nodes, so each wire takes the same-object
        /// or the from-source path of RestorePortWires; the visited set lives only for this call.
        /// </summary>
        internal void ReconnectWiresFromProperty(NodeEditor nodeEditor, SerializedProperty property, Object sourceObject, List<SerializedWire> sourceWires)
        {
            HashSet<long> visitedWireIds = new HashSet<long>();
            foreach (SerializedProperty portProperty in property.EnumerateAssignableProperties(typeof(PortBase), false))
            {
                using (PortConnector.Get(portProperty, out PortConnector portConnector))
                {
                    if (portConnector.PortType == PortType.Reroute)
                    {
                        RestorePortWires(nodeEditor, portConnector, PortType.Input, null, sourceObject, sourceWires, visitedWireIds);
                        RestorePortWires(nodeEditor, portConnector, PortType.Output, null, sourceObject, sourceWires, visitedWireIds);
                    }
                    else
                    {
                        RestorePortWires(nodeEditor, portConnector, portConnector.PortType, null, sourceObject, sourceWires, visitedWireIds);
                    }
                }
            }
        }

        /// <summary>
        /// Brings node editors in line with the array: editors whose id is no longer present are
        /// removed, surviving editors are rebound to their element, and elements without an editor
        /// get a new one. Finding removed ids compares each editor with each element, so the work
        /// grows with their product.
        /// </summary>
        void RefreshNodes()
        {
            using (UnityEngine.Pool.CollectionPool<List<long>, long>.Get(out List<long> removedIds))
            {
                foreach (KeyValuePair<long, NodeEditor> pair in m_nodeIdToNodeEditor)
                {
                    long id = pair.Key;
                    int index = -1;
                    for (int i = 0; i < m_nodeCollection.arraySize; i++)
                    {
                        long nodeId = ManagedReferenceEditor<NodeItem>.GetId(m_nodeCollection.GetArrayElementAtIndex(i));
                        if (id == nodeId)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index == -1)
                    {
                        removedIds.Add(id);
                    }
                }

                foreach (long id in removedIds)
                {
                    if (TryGetNodeEditor(id, out NodeEditor nodeEditor))
                    {
                        RemoveNodeEditor(nodeEditor);
                    }
                }
            }

            // CreateNodeEditor adds its own index entry, so only rebound editors are added to the
            // map here.
            m_nodeIdToIndex.Clear();
            for (int i = 0; i < m_nodeCollection.arraySize; i++)
            {
                NodeItem nodeItem = PooledPropertyEditor<NodeItem>.Get(m_nodeCollection.GetArrayElementAtIndex(i));
                if (TryGetNodeEditor(nodeItem.Id, out NodeEditor nodeEditor))
                {
                    nodeEditor.BindNode(nodeItem);
                    m_nodeIdToIndex.Add(nodeItem.Id, i);
                }
                else
                {
                    CreateNodeEditor(i, nodeItem);
                }
            }

            NodeListView.SortNodes();

            // A pending script cache is handled here, once the nodes match the array.
            if (NewScriptCache.HasInstance())
            {
                ProcessNewScriptCache();
            }
        }

        Task ProcessNewScriptCache()
        {
            return ProcessNewScriptCacheAsync();
        }

        /// <summary>
        /// Finishes node creation left pending by script generation. The converter filter flag
        /// saved in the cache applies for the whole call and is restored in finally. If the cache
        /// targets this graph property, any handler runs, a component entry for the generated type
        /// is built and passed through OnSelectMenuItem, and the cache is destroyed; otherwise the
        /// registered handlers are offered it.
        /// </summary>
        async Task ProcessNewScriptCacheAsync()
        {
            NewScriptCache cache = NewScriptCache.GetInstance();
            bool enabled = ConvertibleTypeRegistry.enabled;
            ConvertibleTypeRegistry.enabled = cache.isValid;
            try
            {
                if (cache.cachedTarget == m_sharedObject.serializedObject.targetObject && cache.cachedName == m_sharedObject.propertyPath)
                {
                    Vector2 position = cache.scrollPosition;
                    Type componentType = cache.sourceType.Type;
                    Type nodeType = cache.targetType.Type;
                    FieldAssignor fieldAssignor = cache.FieldAssignor;

                    // An IGraphEditorHandler assignor finishes its own setup before the node is
                    // created.
                    if (fieldAssignor is IGraphEditorHandler handler)
                    {
                        await handler.HandleAsync(this);
                    }

                    FieldGroupInfo nodeInfo = FieldGroupInfo.GetFor(nodeType);
                    FieldBinding binding = new FieldBinding(nodeType, nodeInfo, fieldAssignor == null || fieldAssignor.HasAssignableField(nodeType, null));
                    NodeComponentPropertyDrawer item = new NodeComponentPropertyDrawer();
                    item.Initialize(componentType, binding);
                    OnSelectMenuItem(item, position, fieldAssignor);
                    Object.DestroyImmediate(cache);
                }
                else
                {
                    // The first handler returning true destroys the cache and stops the loop; if
                    // none accepts, the cache stays for a later refresh.
                    foreach (Func<NewScriptCache, Task<bool>> cacheHandler in scriptCacheHandlers)
                    {
                        if (cacheHandler == null) continue;

                        if (await cacheHandler(cache))
                        {
                            Object.DestroyImmediate(cache);
                            break;
                        }
                    }
                }
            }
            finally
            {
                ConvertibleTypeRegistry.enabled = enabled;
            }
        }

        internal void AddNewScriptCacheHandler(Func<NewScriptCache, Task<bool>> handler)
        {
            scriptCacheHandlers.Add(handler);
        }

        internal void RemoveNewScriptCacheHandler(Func<NewScriptCache, Task<bool>> handler)
        {
            scriptCacheHandlers.Remove(handler);
        }

        /// <summary>
        /// Disposes the editor and removes it from the view, the node list and the id map. It does
        /// not touch the serialized array or m_nodeIdToIndex; callers rebuild the index map
        /// afterwards.
        /// </summary>
        void RemoveNodeEditor(NodeEditor nodeEditor)
        {
            long id = nodeEditor.Id;
            nodeEditor.DisposeNode();
            m_view.UnregisterNodeView(id);
            NodeListView.RemoveNode(nodeEditor);
            m_nodeIdToNodeEditor.Remove(id);
        }

        internal bool TryGetWireEditor(long wireId, out PortTooltipController wireEditor)
        {
            return m_wireEditors.TryGetValue(wireId, out wireEditor);
        }

        /// <summary>
        /// Brings wire controllers in line with the wire collection in the same three steps as
        /// RefreshNodes. The collection is refreshed first so Count and items match the property.
        /// </summary>
        void RefreshWires()
        {
            m_wireCollection.Refresh();

            using (UnityEngine.Pool.CollectionPool<List<long>, long>.Get(out List<long> removedIds))
            {
                foreach (KeyValuePair<long, PortTooltipController> pair in m_wireEditors)
                {
                    long id = pair.Key;
                    int index = -1;
                    for (int i = 0; i < m_wireCollection.Count; i++)
                    {
                        DefaultSettings wireItem = m_wireCollection[i];
                        if (id == wireItem.Id)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index == -1)
                    {
                        removedIds.Add(id);
                    }
                }

                foreach (long id in removedIds)
                {
                    if (m_wireEditors.TryGetValue(id, out PortTooltipController wireEditor))
                    {
                        // Stored controllers may be null, so disposal is null-conditional while
                        // the entry is removed in either case.
                        wireEditor?.Dispose();
                        m_wireEditors.Remove(id);
                    }
                }
            }

            for (int i = 0; i < m_wireCollection.Count; i++)
            {
                DefaultSettings wireItem = m_wireCollection[i];
                SerializedProperty wireProperty = wireItem.ReferenceProperty;
                if (m_wireEditors.TryGetValue(wireItem.Id, out PortTooltipController wireEditor))
                {
                    wireEditor.BindNode(wireProperty);
                }
                else
                {
                    CreateWireEditor(wireProperty);
                }
            }
        }

        /// <summary>
        /// The first item puts the status button on the toolbar, creating it on first use; later
        /// items only join the list.
        /// </summary>
        void AddErrorItem(ErrorItem errorItem)
        {
            if (m_errorItems.Count == 0)
            {
                if (m_errorStatus == null)
                {
                    m_errorStatus = new ToolbarButton(OnErrorStatusClicked)
                    {
                        tooltip = L10n.Tr(StringTable.GetString136()),
                        style = { flexShrink = 0f }
                    };
                    m_errorStatus.AddToClassList(StringTable.GetString43());
                    m_errorStatus.Add(new Image { image = MemberIcons.PropertyIcon });
                }
                GetEditorWindow().GetToolbarRightGroup().Add(m_errorStatus);
            }

            m_errorItems.Add(errorItem);
        }

        void ShowErrorWindow(Rect rect)
        {
            ErrorWindow.Show(rect, m_errorItems);
        }

        /// <summary>
        /// Removing the last item takes the button out of the toolbar but keeps the object for the
        /// next AddErrorItem.
        /// </summary>
        void RemoveErrorItem(ErrorItem errorItem)
        {
            m_errorItems.Remove(errorItem);
            if (m_errorItems.Count == 0)
            {
                if (m_errorStatus != null)
                {
                    m_errorStatus.RemoveFromHierarchy();
                }
            }
        }

        /// <summary>
        /// Asks every active wire controller to disconnect its wire, iterating over a copy so the
        /// set can change during the loop, then withdraws the shared wire error item.
        /// </summary>
        void DisconnectActiveWires()
        {
            foreach (PortTooltipController wireEditor in m_activeWireEditors.ToArray())
            {
                wireEditor.DisconnectWire();
            }

            if (m_wireErrorItem != null)
            {
                RemoveErrorItem(m_wireErrorItem);
            }
        }

        /// <summary>
        /// Going from zero to one active controller lists the shared wire error item; later
        /// controllers only join the set.
        /// </summary>
        internal void AddActiveWireEditor(PortTooltipController wireEditor)
        {
            if (m_activeWireEditors.Count == 0)
            {
                if (m_wireErrorItem == null)
                {
                    m_wireErrorItem = new ErrorListItem(this);
                }
                AddErrorItem(m_wireErrorItem);
            }

            m_activeWireEditors.Add(wireEditor);
        }

        /// <summary>
        /// When the last active controller leaves, the shared wire error item is withdrawn.
        /// </summary>
        internal void RemoveActiveWireEditor(PortTooltipController wireEditor)
        {
            m_activeWireEditors.Remove(wireEditor);
            if (m_activeWireEditors.Count == 0)
            {
                if (m_wireErrorItem != null)
                {
                    RemoveErrorItem(m_wireErrorItem);
                }
            }
        }

        /// <summary>
        /// Creates a controller for the wire's runtime type and registers it under the wire's id;
        /// Dictionary.Add throws if that id already has one. The wire's view goes into the graph's
        /// normal layer and its overlay into the overlay's edge layer.
        /// </summary>
        PortTooltipController CreateWireEditor(SerializedProperty wireProperty)
        {
            long id = wireProperty.managedReferenceId;
            Type wireType = wireProperty.managedReferenceValue.GetType();
            PortTooltipController wireEditor = PortTooltipController.CreateFor(this, wireType);
            wireEditor.BindNode(wireProperty);
            m_wireEditors.Add(id, wireEditor);

            WireView wireView = wireEditor.DragWire;
            m_view.GetNormalLayer().Add(wireView);
            OverlayLayer overlayLayer = wireEditor.NodeOverlay;
            m_overlay.EdgeLayer.Add(overlayLayer);

            return wireEditor;
        }

        /// <summary>
        /// Before a new wire is added, removes each existing wire on the given side of
        /// portConnector whose controller reports CanConnect for the new pairing. A controller is
        /// created for a wire that has none, and the scan runs from the end so removals do not
        /// shift unvisited items.
        /// </summary>
        void RemoveConflictingWires(PortConnector portConnector, PortType portType, PortConnector otherPortConnector, Type wireType)
        {
            long[] wireIds = portConnector.GetConnectedWireIds(portType);
            for (int i = m_wireCollection.Count - 1; i >= 0; i--)
            {
                DefaultSettings wireItem = m_wireCollection[i];
                if (!wireIds.Contains(wireItem.Id)) continue;

                if (!TryGetWireEditor(wireItem.Id, out PortTooltipController wireEditor))
                {
                    wireEditor = CreateWireEditor(wireItem.ReferenceProperty);
                }

                if (wireEditor.CanConnect(portConnector, portType, otherPortConnector, wireType))
                {
                    RemoveWireAt(i);
                }
            }
        }

        /// <summary>
        /// Adds a wire of wireType from portEdgeA's output to portEdgeB's input and returns its id.
        /// Conflicting wires at both ends are removed first. The new array element gets a fresh
        /// Wire instance, both connectors record its id, a controller is built and both connectors
        /// refresh. No Update or Apply is done here.
        /// </summary>
        internal long CreateWire(PortConnector portEdgeA, PortConnector portEdgeB, Type wireType)
        {
            RemoveConflictingWires(portEdgeA, PortType.Output, portEdgeB, wireType);
            RemoveConflictingWires(portEdgeB, PortType.Input, portEdgeA, wireType);

            // Postfix ++ returns the new element's index, as in AddNode.
            int nextIndex = m_wireProperty.arraySize++;
            using (PooledPropertyEditor<DefaultSettings>.Get(m_wireProperty.GetArrayElementAtIndex(nextIndex), out DefaultSettings wireItem))
            {
                Wire wire = Activator.CreateInstance(wireType) as Wire;
                wireItem.Reference = wire;
                long id = wireItem.Id;

                portEdgeA.ConnectWire(id, PortType.Output);
                portEdgeB.ConnectWire(id, PortType.Input);

                CreateWireEditor(wireItem.ReferenceProperty);

                portEdgeA.RefreshForEditor(this);
                portEdgeB.RefreshForEditor(this);

                return id;
            }
        }

        /// <summary>
        /// Removes the first wire with this id and reports whether one was found; invalid reference
        /// ids return false without scanning.
        /// </summary>
        internal bool RemoveWireById(long id)
        {
            if (!Core.SerializableTypes.IsValidReferenceId(id)) return false;

            bool removed = false;
            for (int i = 0; i < m_wireCollection.Count; i++)
            {
                DefaultSettings wireItem = m_wireCollection[i];
                if (wireItem.Id != id) continue;

                RemoveWireAt(i);
                removed = true;
                break;
            }

            return removed;
        }

        /// <summary>
        /// Removes every wire whose id is in ids, scanning from the end; an empty collection
        /// returns at once.
        /// </summary>
        internal void RemoveWiresById(ICollection<long> ids)
        {
            if (ids.Count == 0) return;

            for (int i = m_wireCollection.Count - 1; i >= 0; i--)
            {
                DefaultSettings wireItem = m_wireCollection[i];
                if (ids.Contains(wireItem.Id))
                {
                    RemoveWireAt(i);
                }
            }
        }

        /// <summary>
        /// Wraps RemoveWiresById in Update and ApplyModifiedProperties so the removal is written to
        /// the object as one change, which Unity records for undo.
        /// </summary>
        internal void RemoveWiresWithUndo(ICollection<long> ids)
        {
            if (ids.Count == 0) return;

            GetGraphProperty().serializedObject.Update();
            RemoveWiresById(ids);
            GetGraphProperty().serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// Removes every wire the connector holds on any side; ToList gives RemoveWiresWithUndo the
        /// count it needs for its empty check.
        /// </summary>
        internal void Disconnect(PortConnector portConnector)
        {
            RemoveWiresWithUndo(portConnector.EnumerateWireIds().ToList());
        }

        /// <summary>
        /// Single-id form of RemoveWiresWithUndo; invalid ids return false before any Update.
        /// </summary>
        internal bool RemoveWireWithUndo(long id)
        {
            if (!Core.SerializableTypes.IsValidReferenceId(id)) return false;

            GetGraphProperty().serializedObject.Update();

            bool result = RemoveWireById(id);

            GetGraphProperty().serializedObject.ApplyModifiedProperties();

            return result;
        }

        /// <summary>
        /// Builds, binds and registers the editor for the node at index. The editor type comes from
        /// the CustomNodeEditor attribute of the node type, falling back to NodeEditor, and a null
        /// node reference gets MissingNodeEditor. The editor is entered in the view, both id maps
        /// and its layer; Dictionary.Add throws if the id is already present.
        /// </summary>
        NodeEditor CreateNodeEditor(int index, NodeItem nodeItem)
        {
            Node node = nodeItem.ReferenceProperty.managedReferenceValue as Node;
            Type nodeType = node?.GetType();
            Type editorType = nodeType != null ? TypeAttributeCache<CustomNodeEditor, NodeEditor>.GetAttributedType(nodeType) ?? typeof(NodeEditor) : typeof(MissingNodeEditor);

            NodeEditor nodeEditor = Activator.CreateInstance(editorType) as NodeEditor;
            nodeEditor.Initialize(this);
            nodeEditor.BindNode(nodeItem);

            long id = nodeItem.Id;
            NodeElement nodeView = nodeEditor.GetNodeView();
            m_view.RegisterNodeView(id, nodeView);
            m_nodeIdToNodeEditor.Add(id, nodeEditor);
            m_nodeIdToIndex.Add(id, index);
            m_view.GetLayerElement(nodeEditor.GetLayer())?.Add(nodeView);

            // The state icon is added to the overlay layer unless the type has ClassOnlyAttribute;
            // missing nodes never get one.
            if (nodeType != null && !nodeType.IsDefined(typeof(Internal.ClassOnlyAttribute), true))
            {
                NodeStateIcon backgroundView = nodeEditor.GetNodeBackgroundView();
                m_overlay.GetLayer(nodeEditor.GetLayer())?.Add(backgroundView);
            }

            // Types marked with NodeTagAttribute, and missing nodes, are left out of the node
            // list.
            if (nodeType != null && !nodeType.IsDefined(typeof(Internal.NodeTagAttribute), true))
            {
                NodeListView.AddNode(nodeEditor);
            }

            return nodeEditor;
        }

        void CaptureImage()
        {
            m_view.CaptureImage();
        }

        /// <summary>
        /// Detaches everything Initialize added to the window; each part is checked for null, so
        /// the call works whether or not Initialize has run. The wire collection is disposed and
        /// set to null so a later Initialize does not dispose it again.
        /// </summary>
        internal void ReleaseViewElements()
        {
            if (m_liveTrackingToggle != null)
            {
                m_liveTrackingToggle.RemoveFromHierarchy();
            }
            if (m_captureButton != null)
            {
                m_captureButton.RemoveFromHierarchy();
            }
            if (m_zoomToolbar != null)
            {
                m_zoomToolbar.RemoveFromHierarchy();
            }
            if (NodeListView != null)
            {
                NodeListView.RemoveFromHierarchy();
            }
            if (m_blackboardView != null)
            {
                m_blackboardView.UnbindView();
                m_blackboardView.RemoveFromHierarchy();
            }
            if (m_overlayPane != null)
            {
                m_overlayPane.RemoveFromHierarchy();
            }
            if (m_view != null)
            {
                m_view.Unbind();
                m_view.ResetView();
                m_view.RemoveFromHierarchy();
            }
            if (m_wireCollection != null)
            {
                m_wireCollection.Dispose();
                m_wireCollection = null;
            }
        }

        void OnNodesChanged(SerializedProperty property) => RefreshNodes();

        void OnWiresChanged(SerializedProperty property) => RefreshWires();

        /// <summary>
        /// Shows a half-transparent white mask over the canvas, created once and stretched to its
        /// parent, and highlights exactly the editors in the filter result. Contains is called once
        /// per editor, so the cost grows with both counts.
        /// </summary>
        void OnFilterChanged(IEnumerable<NodeEditor> nodeEditors)
        {
            if (m_selectingNodeMask == null)
            {
                m_selectingNodeMask = new VisualElement { style = { backgroundColor = new Color(1f, 1f, 1f, 0.5f) } };
                m_selectingNodeMask.StretchToParentSize();
            }

            m_view.GetCanvasRoot().Add(m_selectingNodeMask);
            foreach (NodeEditor nodeEditor in m_nodeIdToNodeEditor.Values)
            {
                nodeEditor.SetHighlighted(nodeEditors.Contains(nodeEditor));
            }
        }

        /// <summary>
        /// Removes the mask and resets the opacity of every editor, undoing OnFilterChanged.
        /// </summary>
        void OnFilterCleared()
        {
            if (m_selectingNodeMask != null)
            {
                m_selectingNodeMask.RemoveFromHierarchy();
            }

            foreach (NodeEditor nodeEditor in m_nodeIdToNodeEditor.Values)
            {
                nodeEditor.ResetOpacity();
            }
        }

        /// <summary>
        /// Stores the new setting; switching it on also asks the view to clear highlights after a
        /// delay.
        /// </summary>
        void OnLiveTrackingChanged(ChangeEvent<bool> evt)
        {
            UserSettings.instance.SetLiveTracking(evt.newValue);
            if (evt.newValue)
            {
                m_view.ClearHighlightDelayed();
            }
        }

        /// <summary>
        /// The button's world bounds are converted to a screen rect so the error window opens
        /// beside the button.
        /// </summary>
        void OnErrorStatusClicked()
        {
            ShowErrorWindow(GUIUtility.GUIToScreenRect(m_errorStatus.worldBound));
        }

        /// <summary>
        /// Menu that records the naming mode and the binding in force. CreateItem builds component
        /// entries against NodeTypeInfo, so that field must be set before any entry is created, as
        /// CreateComponentMenu does before calling a ComponentMenuCreator.
        /// </summary>
        class CreateNodeMenu : AdvancedMenu, INodeMenuNameSource
        {
            MenuNameType m_menuNameType;

            public FieldBinding NodeTypeInfo;

            public MenuNameType GetMenuNameType() => m_menuNameType;

            public void SetMenuNameType(MenuNameType menuNameType) => m_menuNameType = menuNameType;

            public AdvancedMenuItem CreateItem(string name, Type type, ITypeMenuContext context)
            {
                return CreateItem(name, type, context, GetMenuNameType());
            }

            /// <summary>
            /// Names the entry by mode: Ajustment prefixes the given name with the binding's
            /// grouped path, DisplayName uses the component's menu name, NodeDisplayName uses the
            /// node's display name, and any other mode keeps the given name. The entry also gets
            /// the component's help, tooltip, icon and display name as subtitle, plus the node's
            /// name and style classes.
            /// </summary>
            public AdvancedMenuItem CreateItem(string name, Type type, ITypeMenuContext context, MenuNameType menuNameType)
            {
                TypeMenuInfo menuInfo = TypeMenuInfo.Get(type);
                TypeMenuEntry nodeEntry = TypeMenuEntry.GetMenuInfo(NodeTypeInfo.FieldType);
                switch (menuNameType)
                {
                    case MenuNameType.Ajustment:
                        name = NodeTypeInfo.FieldInfo.ToGroupedPath(name);
                        break;
                    case MenuNameType.DisplayName:
                        name = menuInfo.MenuName;
                        break;
                    case MenuNameType.NodeDisplayName:
                        name = nodeEntry.DisplayName;
                        break;
                }

                NodeComponentPropertyDrawer item = AddItem<NodeComponentPropertyDrawer>(name, type);
                item.Initialize(type, NodeTypeInfo);
                item.HelpUrl = menuInfo.HelpUrl;
                item.Tooltip = menuInfo.Description;
                item.Icon = MemberIcons.IconForMember(type);
                item.Subtitle = menuInfo.DisplayName;
                item.MenuContext = context;
                item.TypeName = nodeEntry.DisplayName;
                List<string> styleNames = NodeEditor.BuildClassList(NodeTypeInfo.FieldType);
                item.TypeStyleNames = styleNames.ToArray();
                return item;
            }
        }

        /// <summary>
        /// Error list entry for active wires: a label and a button that disconnects all active
        /// wires through the owner and then removes this entry from the window.
        /// </summary>
        class ErrorListItem : ErrorItem
        {
            public readonly GraphEditor Owner;

            public ErrorListItem(GraphEditor owner)
            {
                Owner = owner;
            }

            public override VisualElement CreateItemView(ErrorWindow window, int index)
            {
                VisualElement root = new VisualElement();
                Label label = new Label(L10n.Tr(StringTable.GetString558()));
                root.Add(label);
                Button button = new Button(() => OnDisconnectClicked(window))
                {
                    text = L10n.Tr(StringTable.GetString559())
                };
                root.Add(button);
                return root;
            }

            void OnDisconnectClicked(ErrorWindow window)
            {
                Owner.DisconnectActiveWires();
                window.RemoveItem(this);
            }
        }
    }
}
