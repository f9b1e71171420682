/*
 * Builds the right-click menu for a node graph view and binds editor shortcuts to the same
 * actions. The constructor registers each action with the base ContextMenuManager. Each action
 * gets an enable check: a graph editor selection test, one of this class's predicates, or none.
 * Most actions also get a key string. Each static shortcut handler casts the shortcut context to
 * NodeGraphMenu and calls ExecuteItemByKey with the key the constructor gave the matching item, so
 * a menu click and a key press end in the same instance method. The arrow-key clutch shortcuts
 * skip the menu and drive keyboard moves on the graph view through Execute.
 */
namespace Connectors
{
    using LogicToolkit.Editors;
    using Localization;
    using Metadata;
    using Reflection;
    using UnityEngine;
    using UnityEngine.UIElements;
    using UnityEditor;
    using UnityEditor.ShortcutManagement;

    internal class NodeGraphMenu : ContextMenuManager
    {
        public const string CreateNodeLabel = "Create Node";

        public const string CreateGroupNodeLabel = "Create Group Node";

        public const string CreateCommentNodeLabel = "Create Comment Node";

        public const string ShowSelectedCommentsLabel = "Show Comments of selected nodes";

        public const string HideSelectedCommentsLabel = "Hide Comments of selected nodes";

        public const string ShowAllCommentsLabel = "Show All Comments";

        public const string HideAllCommentsLabel = "Hide All Comments";

        public const string FrameAllLabel = "Frame All";

        public const string ScreenShotLabel = "Screen Shot";

        public const string ToggleBreakPointLabel = "Toggle Break Point of selected nodes";

        public const string DisableAllBreakPointsLabel = "Disable All Break Points";

        /// <summary>
        /// Shortcut ids used by the Shortcut attributes below. The slash-separated path groups them
        /// under one category in Unity's Shortcuts window, so renaming one changes where users find
        /// and rebind it.
        /// </summary>
        public const string CreateNodeMenuPath = "Logic Toolkit/Create Node";
        public const string CreateGroupNodeMenuPath = "Logic Toolkit/Create Group Node";
        public const string CreateCommentNodeMenuPath = "Logic Toolkit/Create Comment Node";
        public const string ShowSelectedCommentsMenuPath = "Logic Toolkit/Show Comments of selected nodes";
        public const string HideSelectedCommentsMenuPath = "Logic Toolkit/Hide Comments of selected nodes";
        public const string ShowAllCommentsMenuPath = "Logic Toolkit/Show All Comments";
        public const string HideAllCommentsMenuPath = "Logic Toolkit/Hide All Comments";
        public const string FrameAllMenuPath = "Logic Toolkit/Frame All";
        public const string ScreenShotMenuPath = "Logic Toolkit/Screen Shot";
        public const string ToggleBreakPointMenuPath = "Logic Toolkit/Toggle Break Point of selected nodes";
        public const string DisableAllBreakPointsMenuPath = "Logic Toolkit/Disable All Break Points";

        /// <summary>
        /// Both are set once in the constructor. The editor is taken from the view, and its methods
        /// are handed to AddMenuAction as callbacks and enable checks.
        /// </summary>
        readonly GraphView graphView;
        readonly GraphEditor graphEditor;
        /// <summary>
        /// Passes a set of StringTable strings through the editor's L10n.Tr lookup and discards the
        /// results. Several of them are item names that the constructor gives to AddMenuAction.
        /// </summary>
        static void RegisterLabels()
        {
            L10n.Tr(StringTable.GetString707());
            L10n.Tr(StringTable.GetString708());
            L10n.Tr(StringTable.GetString709());
            L10n.Tr(StringTable.GetString710());
            L10n.Tr(StringTable.GetString711());
            L10n.Tr(StringTable.GetString712());
            L10n.Tr(StringTable.GetString713());
            L10n.Tr(StringTable.GetString262());
            L10n.Tr(StringTable.GetString134());
            L10n.Tr(StringTable.GetString714());
            L10n.Tr(StringTable.GetString715());
        }

        /// <summary>
        /// graphEditor must be assigned before any AddMenuAction call, because its methods are read
        /// as delegates while the items are being registered.
        /// </summary>
        public NodeGraphMenu(GraphView _graphView)
        {
            graphView = _graphView;
            graphEditor = graphView.GetGraphEditor();

            // Cut is gated by CanCopySelection while Copy is gated by SelectionHasNodes, so the
            // two items can differ in enabled state for the same selection.
            AddMenuAction(StringTable.GetString229(), Cut, graphEditor.CanCopySelection, StringTable.GetString229(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString230(), Copy, graphEditor.SelectionHasNodes, StringTable.GetString230(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString583(), Paste, graphEditor.CanPasteNodes, StringTable.GetString583(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddSeparator(null);
            // The key string passed here, GetString716, is the one CreateValue hands to
            // ExecuteItemByKey. Each keyed item below is paired with its handler in the same way,
            // so changing a key on one side means changing it on the other.
            AddMenuAction(StringTable.GetString707(), CreateMenu, null, null, StringTable.GetString716(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            // These two items pass a null name, unlike the create item above. The G and C
            // shortcuts still reach them through their key strings.
            AddMenuAction(null, CreateGroupMenu, null, null, StringTable.GetString717(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(null, CreateNodeCommentMenu, null, null, StringTable.GetString718(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString125(), Delete, graphEditor.SelectionHasEditableNodes, StringTable.GetString125(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddSeparator(null);
            AddMenuAction(StringTable.GetString262(), FrameAll, null, null, StringTable.GetString719(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString134(), ScreenShot, null, null, StringTable.GetString720(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddSeparator(null);
            // The four comment items show or hide through node enabling on the view. The first two
            // act on the selection and are gated by CanAddValue, so they need at least one
            // selected node. The last two act on every node and have no condition.
            AddMenuAction(StringTable.GetString710(), ShowAllComments, CanAddValue, null, StringTable.GetString721(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString711(), HideAllComments, CanAddValue, null, StringTable.GetString722(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString712(), ShowAllCommentsInGraph, null, null, StringTable.GetString723(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString713(), HideAllCommentsInGraph, null, null, StringTable.GetString724(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddSeparator(null);
            // Enabled only when CanAddBreakpoints finds an execute-type node editor among the
            // selected nodes.
            AddMenuAction(StringTable.GetString714(), ToggleBreakPoint, CanAddBreakpoints, null, StringTable.GetString725(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString715(), DisableAllBreakpoints, null, null, StringTable.GetString726(), DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            // These last three items pass null in the key slot, so none of the shortcut handlers
            // below can trigger them.
            AddMenuAction(null, SoftDelete, CanAddValue, StringTable.GetString388(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(null, RemoveStaleNodes, null, StringTable.GetString727(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(null, FrameSelection, null, StringTable.GetString728(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
        }
        /// <summary>
        /// True when at least one node is selected. Several selection-based items use it as their
        /// enable check.
        /// </summary>
        bool CanAddValue()
        {
            return graphView.GetSelectedNodeCount() > 0;
        }
        /// <summary>
        /// Walks the selection in order and returns true at the first node whose editor is an
        /// ExecuteNodeEditor. Selected ids with no node view are skipped. Example: with three nodes
        /// selected and only the second an execute node, the loop ends after two passes with true.
        /// An empty selection returns false.
        /// </summary>
        bool CanAddBreakpoints()
        {
            for (int i = 0; i < graphView.GetSelectedNodeCount(); i++)
            {
                long id = graphView.GetSelectedNodeIdAt(i);
                if (graphView.TryGetNodeView(id, out NodeElement node))
                {
                    if (node.GetEditor() is ExecuteNodeEditor)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Clutch shortcuts call this twice, with Begin on key press and End on release, so every
        /// BeginKeyboardMove for a key is followed by an EndKeyboardMove for the same key.
        /// </summary>
        void Execute(MoveKeys key, ShortcutStage stage)
        {
            switch (stage)
            {
                case ShortcutStage.Begin:
                    graphView.BeginKeyboardMove(key);
                    break;
                case ShortcutStage.End:
                    graphView.EndKeyboardMove(key);
                    break;
            }
        }
        /// <summary>
        /// Space runs the create item by key. The context is the NodeGraphMenu instance that the
        /// shortcut manager passes as the active context for this type.
        /// </summary>
        [Shortcut(CreateNodeMenuPath, typeof(NodeGraphMenu), KeyCode.Space)]
        static void CreateValue(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString716());
        }
        [Shortcut(CreateGroupNodeMenuPath, typeof(NodeGraphMenu), KeyCode.G)]
        static void CreateVariable(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString717());
        }
        [Shortcut(CreateCommentNodeMenuPath, typeof(NodeGraphMenu), KeyCode.C)]
        static void CreateComment(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString718());
        }
        /// <summary>
        /// K and L with the Action modifier (Ctrl on Windows, Cmd on macOS) show or hide for the
        /// selection. Adding Shift in the two handlers further down acts on every node in the graph
        /// instead.
        /// </summary>
        [Shortcut(ShowSelectedCommentsMenuPath, typeof(NodeGraphMenu), KeyCode.K, ShortcutModifiers.Action)]
        static void ShowAllCommentCommand(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString721());
        }
        [Shortcut(HideSelectedCommentsMenuPath, typeof(NodeGraphMenu), KeyCode.L, ShortcutModifiers.Action)]
        static void HideAllCommentCommand(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString722());
        }
        [Shortcut(ShowAllCommentsMenuPath, typeof(NodeGraphMenu), KeyCode.K, ShortcutModifiers.Action | ShortcutModifiers.Shift)]
        static void ShowAllCommentCommandInGraph(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString723());
        }
        [Shortcut(HideAllCommentsMenuPath, typeof(NodeGraphMenu), KeyCode.L, ShortcutModifiers.Action | ShortcutModifiers.Shift)]
        static void HideAllCommentInGraphCommand(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString724());
        }
        [Shortcut(FrameAllMenuPath, typeof(NodeGraphMenu), KeyCode.Home)]
        static void FrameAllCommand(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString719());
        }
        [Shortcut(ScreenShotMenuPath, typeof(NodeGraphMenu), KeyCode.P, ShortcutModifiers.Shift)]
        static void ScreenShotCommand(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString720());
        }
        /// <summary>
        /// F9 alone toggles breakpoint state, and Alt+F9 runs the disable-all item.
        /// </summary>
        [Shortcut(ToggleBreakPointMenuPath, typeof(NodeGraphMenu), KeyCode.F9)]
        static void ToggleBreakpointCommand(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString725());
        }
        [Shortcut(DisableAllBreakPointsMenuPath, typeof(NodeGraphMenu), KeyCode.F9, ShortcutModifiers.Alt)]
        static void DisableAllBreakpointsCommand(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.ExecuteItemByKey(StringTable.GetString726());
        }
        /// <summary>
        /// A clutch shortcut stays active while the arrow is held. ReserveModifiers lets Alt and
        /// Shift be held alongside it without the binding being treated as a different shortcut.
        /// </summary>
        [ClutchShortcut("Logic Toolkit/Node Move Up", typeof(NodeGraphMenu), KeyCode.UpArrow)]
        [ReserveModifiers(ShortcutModifiers.Alt | ShortcutModifiers.Shift)]
        static void NodeMoveUp(ShortcutArguments args) 
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.Execute(MoveKeys.Up, args.stage);
        }
        [ClutchShortcut("Logic Toolkit/Node Move Down", typeof(NodeGraphMenu), KeyCode.DownArrow)]
        [ReserveModifiers(ShortcutModifiers.Alt | ShortcutModifiers.Shift)]
        static void NodeMoveDown(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.Execute(MoveKeys.Down, args.stage);
        }
        [ClutchShortcut("Logic Toolkit/Node Move Left", typeof(NodeGraphMenu), KeyCode.LeftArrow)]
        [ReserveModifiers(ShortcutModifiers.Alt | ShortcutModifiers.Shift)]
        static void NodeMoveLeft(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.Execute(MoveKeys.Left, args.stage);
        }
        [ClutchShortcut("Logic Toolkit/Node Move Right", typeof(NodeGraphMenu), KeyCode.RightArrow)]
        [ReserveModifiers(ShortcutModifiers.Alt | ShortcutModifiers.Shift)]
        static void NodeMoveRight(ShortcutArguments args)
        {
            NodeGraphMenu graphViewMenu = args.context as NodeGraphMenu;
            graphViewMenu.Execute(MoveKeys.Right, args.stage);
        }
        #region Menu
        void Cut(Vector2 _position)
        {
            graphEditor.CutSelection();
        }
        void Copy(Vector2 _position)
        {
            graphEditor.CopySelection();
        }
        /// <summary>
        /// The menu position comes in world space and is converted into graph content coordinates,
        /// so pasted nodes land under the cursor whatever the current pan and zoom.
        /// </summary>
        void Paste(Vector2 _position)
        {
            Vector2 localVec = graphView.WorldToContent(_position);
            graphEditor.PasteNodes(localVec);
        }
        /// <summary>
        /// Unlike Paste, this passes the raw world-space position to the create menu.
        /// </summary>
        void CreateMenu(Vector2 _position)
        {
            graphEditor.ShowCreateMenu(_position, null, MenuNameType.Ajustment, null);
        }
        /// <summary>
        /// The work runs once on a later editor update, after this callback returns. The content
        /// conversion happens inside the deferred call, so it uses the view transform in effect at
        /// that moment.
        /// </summary>
        void CreateGroupMenu(Vector2 _position)
        {
            EditorApplication.delayCall += () =>
            {
                Vector2 localVec = graphView.WorldToContent(_position);
                graphEditor.CreateGroupAround(localVec);
            };
        }

        void CreateNodeCommentMenu(Vector2 _position)
        {
            EditorApplication.delayCall += () =>
            {
                Vector2 localVec = graphView.WorldToContent(_position);
                graphEditor.CreateCommentAt(localVec);
            };
        }
        void Delete(Vector2 _position)
        {
            graphEditor.DeleteSelection();
        }
        void FrameAll(Vector2 _position)
        {
            graphView.ZoomToContent();
        }
        void ScreenShot(Vector2 _position)
        {
            graphView.CaptureImage();
        }
        /// <summary>
        /// Acts only on the selected nodes, by enabling them on the view. The InGraph variants
        /// below do the same for every node.
        /// </summary>
        void ShowAllComments(Vector2 _position)
        {
            graphView.SetSelectedNodesEnabled(true);
        }
        void HideAllComments(Vector2 _position)
        {
            graphView.SetSelectedNodesEnabled(false);
        }
        void ShowAllCommentsInGraph(Vector2 _position)
        {
            graphView.SetAllNodesEnabled(true);
        }
        void HideAllCommentsInGraph(Vector2 _position)
        {
            graphView.SetAllNodesEnabled(false);
        }
        /// <summary>
        /// The position is ignored, and the view's execute-node state update does the toggling.
        /// </summary>
        void ToggleBreakPoint(Vector2 _position)
        {
            graphView.UpdateExecuteNodeStates();
        }
        void DisableAllBreakpoints(Vector2 _position)
        {
            graphView.ResetExecuteNodes();
        }
        /// <summary>
        /// Deletes through the same graph editor call as Delete, and is gated on there being a
        /// selection.
        /// </summary>
        void SoftDelete(Vector2 _position)
        {
            graphEditor.DeleteSelection();
        }
        void RemoveStaleNodes(Vector2 _position)
        {
            graphView.RemoveStaleNodes();
        }
        void FrameSelection(Vector2 _position)
        {
            graphView.FrameSelection();
        }
        #endregion
    }
}
