/*
 * Provides an editor window for browsing and editing logic graphs. It can be opened from the menu,
 * by opening an asset, by selecting an object, or through OpenNode. Every route ends by assigning
 * the target field; its change callback resolves a player to its effective asset and hands the
 * result to SetTarget. SetTarget tears down the previous panels and builds side-panel tabs for
 * graphs, events and blackboards. Picking a graph source through SetActiveSource rebuilds the
 * GraphEditor and the breadcrumb. Static pending fields carry a requested object, graph key or
 * node across GetWindow, because a freshly created window picks them up in Awake.
 */
using System;
using LogicToolkit.Editors.Generator;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using UnityEditor;
using UnityEditor.Callbacks;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit.UnityEditorBridge;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace LogicToolkit.Editors
{
    using Generator;
    using App.Blackboard.Data;
    using Connectors;
    using Controls;
    using Localization;
    using Metadata;
    using PropertyDrawers;
    using Reflection;

    internal partial class LogicEditorWindow : EditorWindow, IHasCustomMenu
    {
        public const string DefaultWindowTitle = "Logic Editor";
        /// <summary>
        /// Computed once, when the class is first initialised, from a string-table entry passed
        /// through L10n.Tr. The same value is used for the tab title and for error messages.
        /// </summary>
        public static readonly string localizedTitle = L10n.Tr(StringTable.GetString461());

        /// <summary>
        /// These minimums clamp the panel sizes restored from UserSettings, so a stored zero or
        /// tiny size cannot collapse a pane until it is unusable.
        /// </summary>
        const float MinSidePanelWidth = 200f;
        const float MinGraphTreeHeight = 100f;
        const float MinBottomPanelHeight = 100f;

        /// <summary>
        /// The nested static class delays building the style until ShowButton first reads it. At
        /// that point the code is inside IMGUI drawing, where the string-to-GUIStyle conversion can
        /// look up the current skin.
        /// </summary>
        static class LockToggleStyles
        {
            /// <summary>
            /// Relies on GUIStyle's implicit conversion from a style name string.
            /// </summary>
            public static readonly GUIStyle ToggleStyle = StringTable.GetString638();
        }

        /// <summary>
        /// Opens the existing window, or creates one, without changing its target.
        /// </summary>
        [MenuItem("Window/Logic Toolkit/Logic Editor")]
        static void ShowWindow()
        {
            LogicEditorWindow window = GetWindow<LogicEditorWindow>();
            window.Show();
        }

        /// <summary>
        /// Returns false for objects that are not IGraphObject, so Unity falls back to its default
        /// open behaviour for them.
        /// </summary>
        [OnOpenAsset]
        static bool OnOpenAsset(int instanceID, int line)
        {
            Object uObject = EditorUtility.InstanceIDToObject(instanceID);
            return OpenGraphObject(uObject);
        }

        /// <summary>
        /// Hand-off slot for GetWindow. If GetWindow creates a new window, its Awake consumes and
        /// clears this field. If the field is still set after the call, the window already existed
        /// and the object must be applied directly.
        /// </summary>
        static Object s_PendingGraphObject;

        internal static bool OpenGraphObject(Object uObject)
        {
            // Only IGraphObject implementations are accepted; anything else reports not handled.
            IGraphObject graphObject = uObject as IGraphObject;
            if (graphObject is null)
                return false;

            s_PendingGraphObject = uObject;
            LogicEditorWindow window = GetWindow<LogicEditorWindow>();
            // A null value here means Awake already copied the object into a new window's
            // serialized state, so nothing more is done here.
            if (s_PendingGraphObject != null)
            {
                s_PendingGraphObject = null;
                window.SetGraphObject(graphObject);
            }

            return true;
        }

        /// <summary>
        /// Pending graph key and node for OpenNode. They follow the same hand-off as
        /// s_PendingGraphObject. A null key or node means it was already consumed, by Awake or by
        /// ShowGraphEditor.
        /// </summary>
        static InstanceReference? s_PendingGraphItemKey = default;
        static Node s_PendingNode = null;

        /// <summary>
        /// Opens the window on the node's player, selects the graph that contains the node, and
        /// pans the graph view to centre the node. Nodes without a player are ignored.
        /// </summary>
        internal static void OpenNode(Node node)
        {
            LogicPlayerBase player = node.Player;
            if (player == null)
                return;

            s_PendingGraphObject = player;
            int instanceId;
            long graphId;
            // A node inside a sub-graph is addressed through the component that owns the
            // sub-graph. The key pairs that component's host instance ID with the component's data
            // Id, instead of the player and the graph's own Id.
            if (node.NodeGraph.Owner is SubGraphObject subGraph)
            {
                instanceId = subGraph.GetOwnerComponent().Node.NodeGraph.Owner.GetInstanceID();
                graphId = subGraph.GetOwnerComponent().componentData.Id;
            }
            else
            {
                instanceId = player.GetInstanceID();
                graphId = node.NodeGraph.graphData.Id;
            }
            InstanceReference key = new InstanceReference(instanceId, graphId);
            s_PendingGraphItemKey = key;
            s_PendingNode = node;
            LogicEditorWindow window = GetWindow<LogicEditorWindow>();
            // Same check as in OpenGraphObject: a still-set slot means an existing window, so the
            // player is assigned through the target field.
            if (s_PendingGraphObject != null)
            {
                s_PendingGraphObject = null;
                window.SetGraphObject(player);
            }
            // The node is re-armed here, because setting the graph object can rebuild the editor.
            // ShowGraphEditor clears the slot once it frames the node.
            s_PendingNode = node;
            if (s_PendingGraphItemKey.HasValue)
            {
                s_PendingGraphItemKey = null;
                // Clearing the static before the call keeps a later-created window from
                // re-applying the same key in Awake.
                window.TryRevealGraphItem(key);
            }
            // If the current graph view already contains the node, it is framed immediately.
            // Otherwise the node stays pending until ShowGraphEditor builds a view that has it.
            if (s_PendingNode != null)
            {
                GraphView graphView = window.m_GraphEditor?.GetGraphView();
                if (graphView != null && graphView.TryGetNodeView(node.Id, out NodeElement nodeElement))
                {
                    s_PendingNode = null;
                    // The node's bounding box is converted into graph-view content space, so
                    // AnimateViewTo receives a content-space centre.
                    Rect bounds = graphView.LocalToContent(nodeElement, nodeElement.GetBoundingBox());
                    graphView.AnimateViewTo(bounds.center, Vector3.one);
                }
            }
        }

        internal BlackboardVariableListView GetInputsView() => m_InputsView;

        internal BlackboardVariableListView GetOutputsView() => m_OutputsView;

        /// <summary>
        /// Serialized so the chosen object survives domain reloads. It is filled from the pending
        /// slot in Awake and re-resolved after play-mode changes.
        /// </summary>
        [SerializeField]
        private Object _GraphObj;
        /// <summary>
        /// The last selected graph item key is persisted with the window. SetTarget uses it to
        /// restore the selection when a target is rebuilt.
        /// </summary>
        [SerializeField]
        private InstanceReference _SelectGraphItemKey;

        /// <summary>
        /// Moves pending static requests into this instance's serialized fields and clears them.
        /// This signals the opener that the request was consumed.
        /// </summary>
        void Awake()
        {
            if (s_PendingGraphObject != null)
            {
                _GraphObj = s_PendingGraphObject;
                s_PendingGraphObject = null;
            }
            if (s_PendingGraphItemKey.HasValue)
            {
                _SelectGraphItemKey = s_PendingGraphItemKey.Value;
                s_PendingGraphItemKey = null;
            }
        }

        /// <summary>
        /// Scope over this window's own SerializedObject. The target-field container binds to it,
        /// and it is disposed only in OnDestroy.
        /// </summary>
        SerializedObjectScope m_WindowScope;
        /// <summary>
        /// Scope for the current target asset or component. ClearPanels disposes it, and SetTarget
        /// re-acquires it.
        /// </summary>
        SerializedObjectScope m_TargetScope;
        /// <summary>
        /// Scope for the LogicPlayer when the target field holds a player rather than an asset.
        /// UnbindPlayer disposes it.
        /// </summary>
        SerializedObjectScope m_PlayerScope;
        TextButton m_CreateButton;
        ObjectFieldElement m_TargetField;
        internal VisualElement mainContent;
        VisualElement m_EmptyStatePanel;
        BlackboardVariableListView m_InputsView;
        BlackboardVariableListView m_OutputsView;
        DataLinkListView m_DataLinkView;
        GraphEditor m_GraphEditor;
        LogicPlayer m_Player;
        /// <summary>
        /// Static, so it applies to every open window at once. While it is true, no window follows
        /// the editor selection, whatever its own lock state.
        /// </summary>
        internal static bool selectionLocked = false;
        PropertyTreePanel m_GraphTree;
        ItemListView m_GraphList;
        DataItemListView m_EventsView;
        SerializedPropertyBinding<Object> m_PlayerBinding;
        ForwardingBinding<InstanceReference, InstanceReferenceProperty> m_GraphItemKeyBinding;
        ToggleItemList m_Breadcrumb;
        /// <summary>
        /// The graph source shown in the editor. When it is a GraphEntry, this window is subscribed
        /// to its events until DetachActiveSource runs.
        /// </summary>
        IComponentSource m_ActiveSource = null;
        TwoPaneSplitView m_MainSplitView;
        ToolbarButton m_LeftButton;
        EnumToolbarField<SidePanelTabType> m_SidePanelTabs;
        VisualElement m_BottomPanel;
        VisualElement m_TabsRight;
        ToolbarButton m_NoticeButton;

        /// <summary>
        /// The window scope is acquired only once, because OnEnable runs again after domain
        /// reloads. BuildLayout relies on this scope being present.
        /// </summary>
        void OnEnable()
        {
            titleContent = new GUIContent(localizedTitle, MemberIcons.NumberIcon);
            if (m_WindowScope == null)
            {
                m_WindowScope = SerializedObjectCache.Acquire(this);
            }
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
        }

        void OnDisable()
        {
            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
        }

        /// <summary>
        /// Unity's overloaded == returns true for an object whose native side is gone while the
        /// managed reference remains. Only in that case is the object looked up again by its
        /// instance ID. The method returns true even if that lookup also yields null, and false for
        /// a true null or a live object.
        /// </summary>
        static bool TryRestoreObject(ref Object obj)
        {
            if (obj == null && !ReferenceEquals(obj, null))
            {
                int instanceId = obj.GetInstanceID();
                if (instanceId != 0)
                {
                    obj = EditorUtility.InstanceIDToObject(instanceId);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Play-mode transitions can leave stale object references. The window re-resolves them,
        /// moves the ready callback to the player now behind the player scope, and then drops the
        /// target if it no longer exists.
        /// </summary>
        void OnPlayModeStateChanged(PlayModeStateChange state)
        {
            TryRestoreObject(ref _GraphObj);
            if (m_TargetField != null)
            {
                Object value = m_TargetField.value;
                if (TryRestoreObject(ref value))
                {
                    // SetValueWithoutNotify avoids firing OnTargetChanged, which would rebuild
                    // every panel just to swap in the same object.
                    m_TargetField.SetValueWithoutNotify(value);
                }
            }
            if (m_PlayerScope != null)
            {
                LogicPlayer player = m_PlayerScope.SerializedObject.targetObject as LogicPlayer;
                // Work is done only when the scope's player differs from the cached reference.
                // This avoids adding a second ready callback to the same player.
                if (!ReferenceEquals(m_Player, player))
                {
                    if (!(m_Player is null))
                    {
                        m_Player.RemoveReadyCallback(RefreshFromPlayer);
                        m_Player = null;
                    }
                    m_Player = player;
                    if (!(m_Player is null))
                    {
                        m_Player.AddReadyCallback(RefreshFromPlayer);
                    }
                    RefreshFromPlayer();
                }
            }
            ValidateTarget();
        }

        /// <summary>
        /// Undoes everything OnTargetChanged set up for a player: the property binding, the ready
        /// callback, and the player scope. It is safe to call when nothing is bound.
        /// </summary>
        void UnbindPlayer()
        {
            if (m_PlayerBinding != null)
            {
                m_PlayerBinding.Unbind();
                m_PlayerBinding = null;
            }
            if (!(m_Player is null))
            {
                m_Player.RemoveReadyCallback(RefreshFromPlayer);
                m_Player = null;
            }
            if (m_PlayerScope != null)
            {
                m_PlayerScope.Dispose();
                m_PlayerScope = null;
            }
        }

        void DisposeWindowScope()
        {
            if (m_WindowScope != null)
            {
                m_WindowScope.Dispose();
                m_WindowScope = null;
            }
        }

        /// <summary>
        /// Removes every target-specific side-panel view and disposes the target scope. Tab
        /// contents are cleared, but the tab bar and the breadcrumb element stay in place for the
        /// next target.
        /// </summary>
        void ClearPanels()
        {
            if (m_GraphTree != null)
            {
                // The tree is reloaded before it is detached.
                m_GraphTree.Reload();
                m_GraphTree.RemoveFromHierarchy();
                m_GraphTree = null;
            }
            if (m_GraphList != null)
            {
                m_GraphList.RemoveFromHierarchy();
                m_GraphList = null;
            }
            if (m_Breadcrumb != null)
            {
                m_Breadcrumb.ClearItems();
                m_Breadcrumb.style.display = DisplayStyle.None;
            }
            if (m_InputsView != null)
            {
                m_InputsView.RemoveFromHierarchy();
                m_InputsView = null;
            }
            if (m_OutputsView != null)
            {
                m_OutputsView.RemoveFromHierarchy();
                m_OutputsView = null;
            }
            if (m_DataLinkView != null)
            {
                m_DataLinkView.ResetViews();
                m_DataLinkView.RemoveFromHierarchy();
                m_DataLinkView = null;
            }
            if (m_EventsView != null)
            {
                m_EventsView.RemoveFromHierarchy();
                m_EventsView = null;
            }
            if (m_SidePanelTabs != null)
            {
                m_SidePanelTabs.ClearOptionContents();
            }
            if (m_TargetScope != null)
            {
                m_TargetScope.Dispose();
                m_TargetScope = null;
            }
        }

        /// <summary>
        /// Teardown order is the graph editor, which uses the panels and scopes, then the panels
        /// and target scope, then the player, and last the window's own scope.
        /// </summary>
        void OnDestroy()
        {
            DisposeGraphEditor();
            ClearPanels();
            UnbindPlayer();
            DisposeWindowScope();
        }

        /// <summary>
        /// Reading propertyPath throws on a SerializedProperty that is no longer valid. Any
        /// exception is treated as invalid.
        /// </summary>
        static bool IsPropertyValid(SerializedProperty property)
        {
            try
            {
                string path = property.propertyPath;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The active graph entry's scope was disposed, so its editor can no longer be used; only
        /// the editor is dropped.
        /// </summary>
        void OnScopeDisposed()
        {
            DisposeGraphEditor();
        }

        /// <summary>
        /// Rebuilds the editor for the same source after its sub-graph has been replaced.
        /// </summary>
        void OnSubGraphChanged()
        {
            DisposeGraphEditor();
            ShowGraphEditor(m_ActiveSource);
        }

        /// <summary>
        /// When the tree model changes, the window walks from the active source up through its
        /// parents and re-selects the nearest one still present. If none remains, it falls back to
        /// the tree's own selected key.
        /// </summary>
        void OnTreeChanged()
        {
            IComponentSource source = m_ActiveSource;
            InstanceReference key;
            while (source != null)
            {
                if (m_GraphTree.ViewModel.TryGetItem(source.Target, out NodeTreeController.NodeTreeItem item)
                    && TryRevealGraphItem(item.Target))
                {
                    return;
                }
                if (source is NodeTreeController.NodeTreeItem treeItem)
                {
                    source = treeItem.parent;
                }
                else
                {
                    source = null;
                }
            }
            key = m_GraphTree.GetSelectedKey();
            TryRevealGraphItem(key);
        }

        internal Object GetSelectedTarget()
        {
            return m_TargetScope?.SerializedObject.targetObject;
        }

        /// <summary>
        /// Clears the target and returns true when its object has been destroyed. With a player
        /// bound, a dead player also clears the field, while a dead asset clears only the panels.
        /// Without a player, a dead target clears both.
        /// </summary>
        bool ValidateTarget()
        {
            if (m_PlayerScope != null)
            {
                if (m_PlayerScope.SerializedObject.targetObject == null)
                {
                    // Assigning the field fires OnTargetChanged, which unbinds the dead player.
                    // SetTarget(null) then clears the panels directly as well.
                    m_TargetField.value = null;
                    SetTarget(null);
                    return true;
                }
                else if (m_TargetScope != null && m_TargetScope.SerializedObject.targetObject == null)
                {
                    SetTarget(null);
                    return true;
                }
                return false;
            }
            else if (m_TargetScope != null && m_TargetScope.SerializedObject.targetObject == null)
            {
                m_TargetField.value = null;
                SetTarget(null);
                return true;
            }
            return false;
        }

        private void OnHierarchyChange()
        {
            ValidateTarget();
        }

        private void OnProjectChange()
        {
            ValidateTarget();
        }

        /// <summary>
        /// Draws the lock toggle into the given rect. The lock flips only when the change check
        /// reports a user edit and the new value differs.
        /// </summary>
        private void ShowButton(Rect r)
        {
            EditorGUI.BeginChangeCheck();
            bool locked = GUI.Toggle(r, _IsLocked, GUIContent.none, LockToggleStyles.ToggleStyle);
            if (EditorGUI.EndChangeCheck())
            {
                if (locked != _IsLocked)
                {
                    ToggleLock();
                }
            }
        }

        /// <summary>
        /// Adds the lock entry to the window's context menu, shown checked while the window is
        /// locked.
        /// </summary>
        public void AddItemsToMenu(GenericMenu menu)
        {
            menu.AddItem(EditorGUIUtility.TrTextContent(StringTable.GetString444()), _IsLocked, ToggleLock);
        }

        void ToggleLock()
        {
            _IsLocked = !_IsLocked;
        }

        /// <summary>
        /// The window follows the editor selection only while neither the per-window lock nor the
        /// shared selectionLocked flag is set, and only after BuildLayout has created the target
        /// field.
        /// </summary>
        void OnSelectionChange()
        {
            if (!(_IsLocked || selectionLocked) && m_TargetField != null)
            {
            }
            else
            {
                return;
            }

            Object selected = Selection.activeObject;
            if (selected == null)
                return;

            // These asset types are skipped when they have no asset path, so objects not saved in
            // the project are never shown.
            if (selected is LogicAsset || selected is FunctionGraphAssetBase)
            {
                if (string.IsNullOrEmpty(AssetDatabase.GetAssetPath(selected)))
                {
                    return;
                }
            }

            // For a GameObject selection, the first IGraphObject component on it is used. A
            // GameObject without one leaves graphObject null, and SetGraphObject then does
            // nothing.
            IGraphObject graphObject = selected as IGraphObject;
            if (graphObject is null)
            {
                GameObject go = selected as GameObject;
                if (!(go is null))
                {
                    graphObject = go.GetComponent<IGraphObject>();
                }
            }

            SetGraphObject(graphObject);
        }

        /// <summary>
        /// Ignores null, and objects Unity reports as destroyed. Otherwise it assigns the target
        /// field, whose change callback runs OnTargetChanged and rebuilds the window.
        /// </summary>
        internal void SetGraphObject(IGraphObject graphObject)
        {
            if (graphObject is null)
            {
                return;
            }

            Object uObject = graphObject as Object;
            if (uObject == null)
            {
                return;
            }

            m_TargetField.value = uObject;
        }

        /// <summary>
        /// If any stylesheet fails to load, an error naming the window is logged and no layout is
        /// built. In that case the target field stays null and the selection and open paths assign
        /// nothing.
        /// </summary>
        void CreateGUI()
        {
            if (!StyleSheetLoader.ApplyStyleSheets(rootVisualElement) ||
                !StyleSheetLoader.ApplyStyleSheet(rootVisualElement, StringTable.GetString139()))
            {
                Debug.LogError(string.Format(L10n.Tr(StringTable.GetString37()), localizedTitle));
                return;
            }

            BuildLayout();
        }

        /// <summary>
        /// Releases the editor's view elements and drops the reference. ShowGraphEditor replaces
        /// the editor without releasing it, so callers run this first.
        /// </summary>
        internal void DisposeGraphEditor()
        {
            if (m_GraphEditor != null)
            {
                m_GraphEditor.ReleaseViewElements();
                m_GraphEditor = null;
            }
        }

        /// <summary>
        /// Assumes a target with a graph tree is loaded, because m_GraphTree is used without a null
        /// check.
        /// </summary>
        internal NodeTreeController GetGraphTree() => m_GraphTree.ViewModel;

        internal SerializedList<NameEditor> GetGraphListItems() => m_GraphList?.GetItems();

        /// <summary>
        /// Unsubscribes from the active GraphEntry, so a replaced source cannot call back into this
        /// window.
        /// </summary>
        void DetachActiveSource()
        {
            if (m_ActiveSource != null)
            {
                if (m_ActiveSource is NodeTreeController.GraphEntry entry)
                {
                    entry.ScopeDisposed -= OnScopeDisposed;
                    entry.SubGraphChanged -= OnSubGraphChanged;
                }
                m_ActiveSource = null;
            }
        }

        /// <summary>
        /// A TargetFieldNameAttribute on the target's type overrides the default field name from
        /// the string table.
        /// </summary>
        public static SerializedProperty FindTargetFieldProperty(SerializedObject serializedObject)
        {
            Object target = serializedObject.targetObject;
            TargetFieldNameAttribute attribute = Core.AttributeCache.GetAttribute<TargetFieldNameAttribute>(target.GetType());
            string fieldName = attribute?.FieldName ?? StringTable.GetString151();
            return serializedObject.FindProperty(fieldName);
        }

        /// <summary>
        /// Same lookup as FindTargetFieldProperty, but with a different default field name for
        /// function graph assets.
        /// </summary>
        public static SerializedProperty FindTargetAltProperty(SerializedObject serializedObject)
        {
            Object target = serializedObject.targetObject;
            TargetFieldNameAttribute attribute = Core.AttributeCache.GetAttribute<TargetFieldNameAttribute>(target.GetType());
            string fieldName = attribute?.FieldName ?? StringTable.GetString117();
            return serializedObject.FindProperty(fieldName);
        }

        /// <summary>
        /// While the key change came from the binding, the serialized field is left to the binding.
        /// After OnBecameInvisible resets the flag, it is written directly. The value is always
        /// forwarded to the binding.
        /// </summary>
        void SetSelectedGraphItemKey(InstanceReference key)
        {
            if (!m_KeyFromBinding)
            {
                _SelectGraphItemKey = key;
            }
            m_GraphItemKeyBinding.SetValue(key);
        }

        void OnBecameInvisible()
        {
            m_KeyFromBinding = false;
        }

        /// <summary>
        /// Rebuilds the side panels and the editor for a target. The same live target returns at
        /// once. Any other target tears everything down and shows the empty state, then builds
        /// graph views for controller hosts or function graph assets. Other object types get no
        /// graph view and keep the empty panel.
        /// </summary>
        void SetTarget(Object target)
        {
            if (m_TargetScope != null && m_TargetScope.SerializedObject.targetObject != null && m_TargetScope.SerializedObject.targetObject == target)
            {
                return;
            }

            // Order matters: unsubscribe the source first, then release the editor that uses it,
            // and only then remove the panels and dispose the target scope that they read from.
            DetachActiveSource();
            DisposeGraphEditor();
            ClearPanels();
            ShowGraphEditor(null);
            if (target == null)
            {
                SetSelectedGraphItemKey(default);
                return;
            }

            m_TargetScope = SerializedObjectCache.Acquire(target);
            if (target is Core.IControllerHost)
            {
                SerializedProperty controllerProperty = FindTargetFieldProperty(m_TargetScope.SerializedObject);
                if (controllerProperty != null)
                {
                    // Vertical split with the graph tree as the fixed pane. Its height comes from
                    // UserSettings, never below MinGraphTreeHeight.
                    TwoPaneSplitView graphsSplitView = new TwoPaneSplitView(0, Mathf.Max(ScriptableSingleton<UserSettings>.instance.GetGraphTreePanelHeight(), MinGraphTreeHeight), TwoPaneSplitViewOrientation.Vertical);
                    m_SidePanelTabs.SetOptionContent(SidePanelTabType.Graphs, graphsSplitView);
                    VisualElement graphListContainer = new VisualElement { style = { minHeight = 100f, flexGrow = 1f } };
                    TitledPane graphListPane = new TitledPane(L10n.Tr(StringTable.GetString445()));
                    graphListContainer.Add(graphListPane);
                    SerializedProperty graphsProperty = controllerProperty.FindPropertyRelative(LogicController.GetGraphsPropertyPath());
                    SerializedProperty graphValuesProperty = graphsProperty.FindPropertyRelative(Internal.IdentifiedList<long, Internal.NodeGraphData>.Label());
                    m_GraphList = new ItemListView(this, graphValuesProperty);
                    m_GraphList.AddChangedListener(SetActiveSource);
                    graphListPane.Add(m_GraphList);
                    SerializedProperty rootGraphProperty = controllerProperty.FindPropertyRelative(LogicController.GetRootGraphPropertyPath());
                    // The tree receives the list's items along with its own root graph property.
                    // Both widgets report their picks to SetActiveSource.
                    m_GraphTree = new PropertyTreePanel(rootGraphProperty, m_GraphList.GetItems(), SetActiveSource) { style = { minHeight = MinGraphTreeHeight } };
                    m_GraphTree.ViewModel.Changed += OnTreeChanged;
                    // The tree height is saved on every geometry change, so the split size is
                    // restored the next time it is built.
                    m_GraphTree.RegisterCallback<GeometryChangedEvent>(evt => ScriptableSingleton<UserSettings>.instance.SetGraphTreePanelHeight(evt.newRect.height));
                    graphsSplitView.Add(m_GraphTree);
                    graphsSplitView.Add(graphListContainer);

                    ScrollView eventsScrollView = new ScrollView();
                    m_EventsView = LogicObjectEditor.CreateDisplayNameField(controllerProperty);
                    eventsScrollView.Add(m_EventsView);
                    EventInterfaceListDrawer eventInterfaces = LogicObjectEditor.CreateFieldSection(controllerProperty);
                    eventsScrollView.Add(eventInterfaces);
                    m_SidePanelTabs.SetOptionContent(SidePanelTabType.Events, eventsScrollView);

                    // The Blackboard tab holds its own nested tabs for root variables, private
                    // variables and data links. Its chosen tab is persisted in UserSettings.
                    EnumToolbarField<BlackboardSource> blackboardTabs = new EnumToolbarField<BlackboardSource> { style = { flexGrow = 1f } };
                    blackboardTabs.RegisterValueChangedCallback(evt => ScriptableSingleton<UserSettings>.instance.SetBlackboardTabType(evt.newValue));
                    blackboardTabs.SetValueWithoutNotify(ScriptableSingleton<UserSettings>.instance.GetBlackboardTabType());
                    m_SidePanelTabs.SetOptionContent(SidePanelTabType.Blackboard, blackboardTabs);
                    m_InputsView = new BlackboardVariableListView(controllerProperty.FindPropertyRelative(LogicController.GetBlackboardPropertyName()), true, StringTable.GetString0(), false) { style = { flexGrow = 1f } };
                    m_InputsView.Source = BlackboardSource.Root;
                    blackboardTabs.SetOptionContent(BlackboardSource.Root, m_InputsView);
                    m_OutputsView = new BlackboardVariableListView(controllerProperty.FindPropertyRelative(LogicController.BackupBlackboardPropertyName()), true, StringTable.GetString0(), false) { style = { flexGrow = 1f } };
                    m_OutputsView.Source = BlackboardSource.Private;
                    blackboardTabs.SetOptionContent(BlackboardSource.Private, m_OutputsView);
                    m_DataLinkView = new DataLinkListView(controllerProperty.FindPropertyRelative(LogicController.DataLinkPropertyName())) { style = { flexGrow = 1f } };
                    blackboardTabs.SetOptionContent(BlackboardSource.DataLink, m_DataLinkView);

                    m_Breadcrumb.style.display = DisplayStyle.Flex;
                    // Restores the persisted graph item if the new target contains it. Otherwise
                    // the tree's current selection becomes the stored key.
                    InstanceReference selectedKey = _SelectGraphItemKey;
                    if (!ContainsGraphItem(selectedKey))
                    {
                        SetSelectedGraphItemKey(m_GraphTree.GetSelectedKey());
                    }
                    else
                    {
                        TryRevealGraphItem(selectedKey);
                    }
                }
                else
                {
                    SetSelectedGraphItemKey(default);
                }
            }
            else if (target is LogicToolkit.FunctionGraphAssetBase)
            {
                SerializedProperty graphProperty = FindTargetAltProperty(m_TargetScope.SerializedObject);
                if (graphProperty != null)
                {
                    VisualElement graphsContainer = new VisualElement();
                    m_SidePanelTabs.SetOptionContent(SidePanelTabType.Graphs, graphsContainer);
                    // Function graph assets have no separate graph list, so null is passed for the
                    // list items and only the tree is shown.
                    m_GraphTree = new PropertyTreePanel(graphProperty, null, SetActiveSource);
                    m_GraphTree.ViewModel.Changed += OnTreeChanged;
                    graphsContainer.Add(m_GraphTree);
                    InstanceReference selectedKey = _SelectGraphItemKey;
                    if (!ContainsGraphItem(selectedKey))
                    {
                        SetSelectedGraphItemKey(m_GraphTree.GetSelectedKey());
                    }
                    else
                    {
                        TryRevealGraphItem(selectedKey);
                    }
                    m_Breadcrumb.style.display = DisplayStyle.Flex;
                    // This target type sets no Events content, so an Events tab carried over from
                    // a previous target is switched to Graphs.
                    if (m_SidePanelTabs.value == SidePanelTabType.Events)
                    {
                        m_SidePanelTabs.value = SidePanelTabType.Graphs;
                    }
                }
                else
                {
                    SetSelectedGraphItemKey(default);
                }
            }
        }

        /// <summary>
        /// The target field may hold a player rather than a graph asset. In that case the window
        /// listens to the player's ready event and to its graph property, and edits the player's
        /// effective asset instead.
        /// </summary>
        void OnTargetChanged(ChangeEvent<Object> evt)
        {
            UnbindPlayer();
            Object target = evt.newValue;
            if (target is LogicPlayer player)
            {
                m_Player = player;
                m_Player.AddReadyCallback(RefreshFromPlayer);
                m_PlayerScope = SerializedObjectCache.Acquire(player);
                SerializedProperty graphProperty = m_PlayerScope.SerializedObject.FindProperty(StringTable.GetString153());
                m_PlayerBinding = new SerializedPropertyBinding<Object>(graphProperty, OnPlayerGraphChanged);
                // The binding is added as a manipulator on the root element, so it tracks the
                // property while the root is in a panel.
                rootVisualElement.AddManipulator(m_PlayerBinding);
                target = player.GetEffectiveAsset();
            }
            SetTarget(target);
        }

        void OnPlayerGraphChanged(Object value)
        {
            RefreshFromPlayer();
        }

        /// <summary>
        /// Re-targets the window when the player's effective asset may have changed. SetTarget
        /// returns early when the asset is the same live object.
        /// </summary>
        void RefreshFromPlayer()
        {
            if (m_Player == null)
                return;

            SetTarget(m_Player.GetEffectiveAsset());
        }

        /// <summary>
        /// A null source means the root tree item. Selecting in the tree clears the list selection
        /// and the other way round, so only one widget shows a selection. Then the key, the editor
        /// and the breadcrumb are refreshed in that order.
        /// </summary>
        void SetActiveSource(IComponentSource source)
        {
            DetachActiveSource();
            if (source == null)
            {
                source = m_GraphTree.ViewModel.RootItem();
            }
            if (source is NodeTreeController.NodeTreeItem)
            {
                if (m_GraphList != null)
                {
                    m_GraphList.ClearSelection();
                }
            }
            else
            {
                m_GraphTree.ClearSelection();
            }
            m_ActiveSource = source;
            if (m_ActiveSource is NodeTreeController.GraphEntry entry)
            {
                entry.ScopeDisposed += OnScopeDisposed;
                entry.SubGraphChanged += OnSubGraphChanged;
            }
            SetSelectedGraphItemKey(source.Target);
            DisposeGraphEditor();
            ShowGraphEditor(m_ActiveSource);
            RefreshBreadcrumb();
        }

        /// <summary>
        /// Lists the active source followed by each ancestor up to the root. For example, a node
        /// item C whose parent is B, whose parent is root A, yields C, B, A. Non-tree sources yield
        /// a single item.
        /// </summary>
        void RefreshBreadcrumb()
        {
            if (m_Breadcrumb == null)
                return;

            m_Breadcrumb.ClearItems();
            IComponentSource source = m_ActiveSource;
            while (source != null)
            {
                m_Breadcrumb.AddItem(source);
                if (source is NodeTreeController.NodeTreeItem treeItem)
                {
                    source = treeItem.parent;
                }
                else
                {
                    source = null;
                }
            }
        }

        /// <summary>
        /// The tree is checked before the list; a key found in either counts.
        /// </summary>
        bool ContainsGraphItem(InstanceReference key)
        {
            if (m_GraphTree != null)
            {
                if (m_GraphTree.ContainsItem(key))
                {
                    return true;
                }
            }
            if (m_GraphList != null)
            {
                if (m_GraphList.ContainsItem(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the tree first and then the list, and returns true as soon as one of them selects
        /// the key.
        /// </summary>
        internal bool TryRevealGraphItem(InstanceReference key)
        {
            if (m_GraphTree != null)
            {
                if (m_GraphTree.SelectItem(key))
                {
                    return true;
                }
            }
            if (m_GraphList != null)
            {
                if (m_GraphList.SelectItem(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the graph list linearly and shows the first item whose Id matches. It returns
        /// false when there is no list, for example on function graph assets.
        /// </summary>
        internal bool SelectGraphById(long id)
        {
            SerializedList<NameEditor> items = GetGraphListItems();
            if (items == null)
            {
                return false;
            }
            foreach (NameEditor item in items)
            {
                if (item.Id == id)
                {
                    return TryShowGraph(item.Target);
                }
            }
            return false;
        }

        /// <summary>
        /// Switches to the Graphs tab even if the highlight then fails.
        /// </summary>
        internal bool TryShowGraph(InstanceReference key)
        {
            if (m_GraphList != null)
            {
                m_SidePanelTabs.value = SidePanelTabType.Graphs;
                if (m_GraphList.HighlightItem(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Switches to the Events tab and returns true only if the events view revealed the item.
        /// </summary>
        internal bool SelectEventById(UniqueId id)
        {
            if (m_EventsView != null)
            {
                m_SidePanelTabs.value = SidePanelTabType.Events;
                if (m_EventsView.TryRevealItem(id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the Blackboard tab and the variable's source tab, then selects the variable by Id.
        /// Data links are first selected by their unique id, and their header list then selects the
        /// variable.
        /// </summary>
        internal void SelectBlackboardItem(VariableReferenceProperty variable)
        {
            BlackboardSource source = variable.BlackboardSource;
            m_SidePanelTabs.value = SidePanelTabType.Blackboard;
            BlackboardVariableListView listView = null;
            VisualElement content = m_SidePanelTabs.GetOptionContent(SidePanelTabType.Blackboard);
            if (content is EnumToolbarField<BlackboardSource> blackboardTabs)
            {
                blackboardTabs.value = variable.BlackboardSource;
                VisualElement sourceContent = blackboardTabs.GetOptionContent(source);
                if (sourceContent is DataLinkListView dataLinkView)
                {
                    UniqueId uniqueId = variable.UniqueId;
                    dataLinkView.SelectById(uniqueId);
                    listView = dataLinkView.GetLinkHeader();
                }
                else
                {
                    listView = sourceContent as BlackboardVariableListView;
                }
            }
            else
            {
                // Handles a Blackboard tab whose content is a single list view rather than nested
                // tabs.
                listView = content as BlackboardVariableListView;
            }
            if (listView != null)
            {
                long id = variable.Id;
                listView.SelectVariableById(id);
            }
        }

        /// <summary>
        /// Marks the key as coming from the binding, so SetSelectedGraphItemKey stops writing the
        /// serialized field, and then selects that item.
        /// </summary>
        void OnSelectedGraphItemKeyChanged(InstanceReference key)
        {
            m_KeyFromBinding = true;
            TryRevealGraphItem(key);
        }

        /// <summary>
        /// With a graph property, the empty-state panel is removed and a new GraphEditor is built.
        /// Without one, the empty-state panel is shown at the top of mainContent, above the
        /// breadcrumb. The panel is created once and reused.
        /// </summary>
        void ShowGraphEditor(IComponentSource source)
        {
            SerializedProperty graphProperty = source?.GetGraphObject().ReferenceProperty;
            if (graphProperty != null)
            {
                if (m_EmptyStatePanel != null)
                {
                    m_EmptyStatePanel.RemoveFromHierarchy();
                }
                m_GraphEditor = new GraphEditor();
                m_GraphEditor.Initialize(this, source);
                // Finishes a pending OpenNode request once the new view holds the node. Framing
                // waits for the node's first geometry pass, because its bounding box is not laid
                // out before then.
                if (s_PendingNode != null)
                {
                    long nodeId = s_PendingNode.Id;
                    GraphView graphView = m_GraphEditor.GetGraphView();
                    if (graphView != null && graphView.TryGetNodeView(nodeId, out NodeElement nodeElement))
                    {
                        s_PendingNode = null;
                        nodeElement.RegisterCallbackOnce<GeometryChangedEvent>(evt =>
                        {
                            Rect bounds = graphView.LocalToContent(nodeElement, nodeElement.GetBoundingBox());
                            graphView.AnimateViewTo(bounds.center, Vector3.one);
                        });
                    }
                }
            }
            else
            {
                if (m_EmptyStatePanel == null)
                {
                    m_EmptyStatePanel = new EmptyStatePanel(this);
                }
                // A null panel means the element is detached, which prevents inserting it twice.
                if (m_EmptyStatePanel.panel == null)
                {
                    mainContent.Insert(0, m_EmptyStatePanel);
                }
            }
        }

        public VisualElement GetBottomPanel() => m_BottomPanel;

        internal EnumToolbarField<SidePanelTabType> GetSidePanelTabs() => m_SidePanelTabs;

        internal VisualElement GetToolbarRightGroup() => m_TabsRight;

        internal ToggleItemList GetBreadcrumbBar() => m_Breadcrumb;

        /// <summary>
        /// Builds the static frame. On the left is the side panel, split into tabs and a bottom
        /// panel. On the right are the header toolbar and mainContent. Pane sizes, the open side
        /// panel and the chosen tab are restored from UserSettings and saved on change.
        /// </summary>
        void BuildLayout()
        {
            VisualElement root = rootVisualElement;
            m_MainSplitView = new TwoPaneSplitView();
            root.Add(m_MainSplitView);

            VisualElement leftVersticalContainer = new VisualElement { style = { minWidth = MinSidePanelWidth } };
            leftVersticalContainer.RegisterCallback<GeometryChangedEvent>(evt => ScriptableSingleton<UserSettings>.instance.SetSidePanelWidth(evt.newRect.width));
            m_MainSplitView.Add(leftVersticalContainer);
            // Fixed pane index 1 makes the bottom panel the fixed-size child. Its height is
            // restored from settings, never below MinBottomPanelHeight.
            TwoPaneSplitView subBodyContainer = new TwoPaneSplitView(1, Mathf.Max(ScriptableSingleton<UserSettings>.instance.GetSidePanelFooterHeight(), MinBottomPanelHeight), TwoPaneSplitViewOrientation.Vertical);
            leftVersticalContainer.Add(subBodyContainer);

            m_SidePanelTabs = new EnumToolbarField<SidePanelTabType>
            {
                style =
                {
                    flexGrow = 1f,
                    minHeight = 220f,
                }
            };
            m_SidePanelTabs.RegisterValueChangedCallback(evt => ScriptableSingleton<UserSettings>.instance.SetSidePanelTabType(evt.newValue));
            m_SidePanelTabs.SetValueWithoutNotify(ScriptableSingleton<UserSettings>.instance.GetSidePanelTabType());
            subBodyContainer.Add(m_SidePanelTabs);
            m_SidePanelTabs.GetToolbar().Add(new ToolbarSpacer { flex = true });
            // The close button on the tab bar and m_LeftButton in the header act as a pair. Each
            // one stores the open state and then reapplies it, so exactly one of them is visible
            // at a time.
            ToolbarButton l = new ToolbarButton(() =>
            {
                ScriptableSingleton<UserSettings>.instance.SetOpenedSidePanel(false);
                SetSidePanelVisible(ScriptableSingleton<UserSettings>.instance.GetOpenedSidePanel());
            }) { style = { flexShrink = 0f } };
            l.AddToClassList(StringTable.GetString43());
            Image leftButtonClose = new Image { image = EditorGUIUtility.FindTexture(StringTable.GetString446()) };
            l.Add(leftButtonClose);
            m_SidePanelTabs.GetToolbar().Add(l);

            m_BottomPanel = new VisualElement { style = { minHeight = MinBottomPanelHeight } };
            m_BottomPanel.RegisterCallback<GeometryChangedEvent>(evt => ScriptableSingleton<UserSettings>.instance.SetSidePanelFooterHeight(evt.newRect.height));
            subBodyContainer.Add(m_BottomPanel);
            // right editor container
            VisualElement rightVersticalContainer = new VisualElement { style = { minWidth = 150f } };
            m_MainSplitView.Add(rightVersticalContainer);
            // Set after both panes are added; the left pane's width is restored from settings,
            // never below MinSidePanelWidth.
            m_MainSplitView.fixedPaneInitialDimension = Mathf.Max(ScriptableSingleton<UserSettings>.instance.GetSidePanelWidth(), MinSidePanelWidth);

            //right header container
            Toolbar hearderContainer = new Toolbar();
            rightVersticalContainer.Add(hearderContainer);
            m_LeftButton = new ToolbarButton(() =>
            {
                ScriptableSingleton<UserSettings>.instance.SetOpenedSidePanel(true);
                SetSidePanelVisible(ScriptableSingleton<UserSettings>.instance.GetOpenedSidePanel());
            }) { style = { flexShrink = 0f } };
            m_LeftButton.AddToClassList(StringTable.GetString43());
            Image leftButton = new Image { image = EditorGUIUtility.FindTexture(StringTable.GetString447()) };
            m_LeftButton.Add(leftButton);
            hearderContainer.Add(m_LeftButton);
            m_CreateButton = new TextButton { tooltip = L10n.Tr(StringTable.GetString448()), style = { flexShrink = 0f } };
            m_CreateButton.AddToClassList(StringTable.GetString42());
            m_CreateButton.AddToClassList(StringTable.GetString43());
            m_CreateButton.RegisterCallback<ClickEvent>(OnCreateButtonClicked);
            hearderContainer.Add(m_CreateButton);
            VisualElement targetContainer = new VisualElement { style = { flexDirection = FlexDirection.Row } };
            hearderContainer.Add(targetContainer);
            m_TargetField = new ObjectFieldElement(StringTable.GetString0()) { bindingPath = StringTable.GetString449() };
            // Restricts the field to IGraphObject objects. Its change callback is the single entry
            // point that retargets the window.
            m_TargetField.SetObjectType(typeof(IGraphObject));
            m_TargetField.style.maxWidth = 200f;
            m_TargetField.style.flexShrink = 1f;
            m_TargetField.RegisterValueChangedCallback(OnTargetChanged);
            targetContainer.Add(m_TargetField);
            SerializedProperty e = m_WindowScope.SerializedObject.FindProperty(StringTable.GetString450());
            // Forwards changes of the window's serialized selection key to
            // OnSelectedGraphItemKeyChanged, and lets SetSelectedGraphItemKey push values back.
            m_GraphItemKeyBinding = new ForwardingBinding<InstanceReference, InstanceReferenceProperty>(new InstanceReferenceProperty(e), OnSelectedGraphItemKeyChanged);
            targetContainer.AddManipulator(m_GraphItemKeyBinding);
            hearderContainer.Add(new ToolbarSpacer { flex = true });
            m_TabsRight = new VisualElement { style = { flexDirection = FlexDirection.Row } };
            hearderContainer.Add(m_TabsRight);
            // Hidden until CheckForUpdateAsync finds a newer version.
            m_NoticeButton = new ToolbarButton(ShowUpdateNotification) { tooltip = L10n.Tr(StringTable.GetString451()), style = { flexShrink = 0f, display = DisplayStyle.None } };
            m_NoticeButton.AddToClassList(StringTable.GetString43());
            m_NoticeButton.Add(new Image { image = MemberIcons.AttributeIcon, tintColor = EditorGUIUtility.isProSkin ? new Color(0.77f, 0.77f, 0.77f, 1) : new Color(0.33f, 0.33f, 0.33f, 1) });
            hearderContainer.Add(m_NoticeButton);

            ToolbarMenu settingsMenu = new ToolbarMenu();
            settingsMenu.AddToClassList(StringTable.GetString452());
            settingsMenu.menu.AppendAction(ScriptGeneratorWindow.LocalizedTitle, _ => ScriptGeneratorWindow.OpenWindow());
            settingsMenu.menu.AppendAction(BlackboardDataLinkViewer.LocalizedTitle, _ => BlackboardDataLinkViewer.ShowWindow());
            settingsMenu.menu.AppendSeparator();
            settingsMenu.menu.AppendAction(L10n.Tr(StringTable.GetString453()), _ => { SettingsService.OpenProjectSettings(LogicToolkitSettingsProvider.GetProviderPath()); });
            settingsMenu.menu.AppendSeparator();
            settingsMenu.menu.AppendAction(L10n.Tr(StringTable.GetString454()), _ => AssetPackageInfo.OpenAssetStore());
            settingsMenu.menu.AppendAction(L10n.Tr(StringTable.GetString455()), _ => AssetPackageInfo.OpenPackageManager());
            settingsMenu.menu.AppendSeparator();
            settingsMenu.menu.AppendAction(L10n.Tr(StringTable.GetString456()), _ => Help.BrowseURL(AssetPackageInfo.SiteUrl));
            settingsMenu.menu.AppendAction(L10n.Tr(StringTable.GetString457()), _ => Help.BrowseURL(AssetPackageInfo.DocumentationUrl));
            // The release-note link adds the package version, with one substring replaced by
            // another from the string table.
            settingsMenu.menu.AppendAction(L10n.Tr(StringTable.GetString458()), _ => Help.BrowseURL(AssetPackageInfo.ReleaseNoteUrl + AssetPackageInfo.PackageInfo.version.Replace(StringTable.GetString298(), StringTable.GetString642())));
            settingsMenu.menu.AppendAction(L10n.Tr(StringTable.GetString459()), _ => Help.BrowseURL(AssetPackageInfo.SupportForumUrl));
            hearderContainer.Add(settingsMenu);

            mainContent = new VisualElement { style = { flexGrow = 1f } };
            rightVersticalContainer.Add(mainContent);
            // Hidden until SetTarget finds a target with a graph property.
            m_Breadcrumb = new ToggleItemList { style = { display = DisplayStyle.None } };

            m_Breadcrumb.SelectionChanged += SetActiveSource;

            mainContent.Add(m_Breadcrumb);

            // Binds the target field and the key binding to this window's own serialized
            // properties. This relies on OnEnable having acquired m_WindowScope.
            targetContainer.Bind(m_WindowScope.SerializedObject);
            SetSidePanelVisible(ScriptableSingleton<UserSettings>.instance.GetOpenedSidePanel());
            CheckForUpdateAsync();
        }

        /// <summary>
        /// Runs fire-and-forget after the layout is built. The notice button is shown only when a
        /// version is returned that is newer than the current one. A null result, or no newer
        /// version, hides it.
        /// </summary>
        async void CheckForUpdateAsync()
        {
            var updateCheck = AssetUpdateCheck.Instance;
            UpdateInfo result;
            {
                result = await updateCheck.GetUpdateInfo();
            }
            Version latest = result?.GetVersion();
            if (latest != null && AssetPackageInfo.CurrentVersion < latest)
            {
                m_NoticeButton.style.display = DisplayStyle.Flex;
            }
            else
            {
                m_NoticeButton.style.display = DisplayStyle.None;
            }
        }

        void ShowUpdateNotification()
        {
            UpdateNotificationWindow.CheckForUpdate();
        }

        /// <summary>
        /// Collapsing child 0 hides the side panel, and the header button that reopens it is shown
        /// only while it is collapsed.
        /// </summary>
        void SetSidePanelVisible(bool value)
        {
            if (value)
            {
                m_MainSplitView.UnCollapse();
                m_LeftButton.style.display = DisplayStyle.None;
            }
            else
            {
                m_MainSplitView.CollapseChild(0);
                m_LeftButton.style.display = DisplayStyle.Flex;
            }
        }
        void OnCreateButtonClicked(ClickEvent evt)
        {
            VisualElement visualElement = evt.target as VisualElement;
            ShowCreateMenu(visualElement.worldBound);
        }
        /// <summary>
        /// The element's world bounds are converted to screen space, so the type menu opens at the
        /// clicked button.
        /// </summary>
        void ShowCreateMenu(Rect rect)
        {
            rect = GUIUtility.GUIToScreenRect(rect);
            TypeSelectionMenu.ShowMenu(rect, L10n.Tr(StringTable.GetString460()), type => CreateGraphObject(type));
        }
        /// <summary>
        /// Component types get a new GameObject, which is opened through its IGraphObject
        /// component. ScriptableObject types get a new asset, which is selected and opened. Other
        /// types are ignored, and a failed creation or a missing IGraphObject leaves the target
        /// unchanged.
        /// </summary>
        void CreateGraphObject(Type type)
        {
            if (type.IsSubclassOf(typeof(Component)))
            {
                GameObject go = GameObjectFactory.CreateTypeGameObject(type, null);
                if (go != null)
                {
                    var components = go.GetComponent<IGraphObject>();
                    SetGraphObject(components);
                }
            }
            else if (type.IsSubclassOf(typeof(ScriptableObject)))
            {
                Object so = AssetUtility.CreateAsset(type, null);
                if (so != null)
                {
                    Selection.activeObject = so;
                    SetGraphObject(so as IGraphObject);
                }
            }
        }

        /// <summary>
        /// Set once a key arrives from the binding, and reset when the window becomes invisible.
        /// SetSelectedGraphItemKey uses it to decide who writes the serialized key.
        /// </summary>
        bool m_KeyFromBinding = false;
        [SerializeField]
        bool _IsLocked = false;

        /// <summary>
        /// Shown in mainContent while no graph is open. It offers a create button and, when a
        /// GameObject is selected, a button that attaches a player to it or opens its existing one.
        /// </summary>
        class EmptyStatePanel : VisualElement
        {
            LogicEditorWindow m_Window;
            Button m_AttachButton;

            public EmptyStatePanel(LogicEditorWindow window)
            {
                m_Window = window;
                style.flexGrow = 1f;
                style.overflow = Overflow.Hidden;
                style.alignItems = Align.Center;
                style.justifyContent = Justify.Center;
                Label label = new Label { text = L10n.Tr(StringTable.GetString639()), style = { paddingBottom = 10f } };
                Add(label);
                Button createButton = new Button { text = L10n.Tr(StringTable.GetString113()) };
                createButton.RegisterCallback<ClickEvent>(window.OnCreateButtonClicked);
                Add(createButton);
                m_AttachButton = new Button(AttachToSelection) { style = { display = DisplayStyle.None } };
                Add(m_AttachButton);
                RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
                RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            }

            /// <summary>
            /// Editor events are subscribed only while the panel is attached, and OnDetachFromPanel
            /// removes them. Hidden panels therefore receive no selection or hierarchy callbacks.
            /// </summary>
            void OnAttachToPanel(AttachToPanelEvent evt)
            {
                Selection.selectionChanged += RefreshAttachButton;
                EditorApplication.hierarchyChanged += RefreshAttachButton;
                RefreshAttachButton();
            }

            void OnDetachFromPanel(DetachFromPanelEvent evt)
            {
                Selection.selectionChanged -= RefreshAttachButton;
                EditorApplication.hierarchyChanged -= RefreshAttachButton;
            }

            /// <summary>
            /// The label depends on whether the selected GameObject already has a LogicPlayerBase.
            /// Without a GameObject selection, the button is hidden.
            /// </summary>
            void RefreshAttachButton()
            {
                GameObject selected = Selection.activeGameObject;
                if (selected != null)
                {
                    LogicPlayerBase player = selected.GetComponent<LogicPlayerBase>();
                    if (player == null)
                    {
                        m_AttachButton.text = string.Format(L10n.Tr(StringTable.GetString640()), selected.name);
                    }
                    else
                    {
                        m_AttachButton.text = string.Format(L10n.Tr(StringTable.GetString641()), selected.name, ObjectNames.GetInspectorTitle(player, false));
                    }
                    m_AttachButton.style.display = DisplayStyle.Flex;
                }
                else
                {
                    m_AttachButton.style.display = DisplayStyle.None;
                }
            }

            /// <summary>
            /// Adds a LogicBehavior through Undo when the GameObject has no player, so the addition
            /// can be undone. Then the player is opened in the owning window.
            /// </summary>
            void AttachToSelection()
            {
                GameObject selected = Selection.activeGameObject;
                if (selected != null)
                {
                    LogicPlayerBase player = selected.GetComponent<LogicPlayerBase>();
                    if (player == null)
                    {
                        player = Undo.AddComponent<LogicBehavior>(selected);
                    }
                    m_Window.SetGraphObject(player);
                }
            }
        }
    }
}
