/*
 * Draws and drives the canvas of a node-graph editor. It builds a layered UI Toolkit tree,
 * installs the pan, zoom, marquee, menu and drag-drop manipulators, and keeps registries of node
 * views by id and of port fields. Pan and zoom live on maskContainer's transform. Its position is
 * in scaled pixels, while the "view offset" is the unscaled content point at the top-left corner.
 * Every change that goes through SetPosition or SetScale refreshes the grid, raises events and is
 * saved to TransformCache under transformKey. Node geometry changes resume a scheduled bounds
 * pass, which recomputes content bounds, the pan limit and the clamped zoom. Keyboard moves, edge
 * scrolling during drags and animated framing each run on their own scheduled item, which is
 * paused and resumed after it is first created.
 */
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.UIElements;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using PropertyDrawers;
using Reflection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    // 负责画布主体内容
    internal class GraphView : BindableElement
    {
        // 类名=========开始==========
        /// <summary>
        /// 容器类名
        /// </summary>
        public static readonly string GraphViewClassName = StringTable.GetString177();
        /// <summary>
        /// 内容容器类名
        /// </summary>
        public static readonly string GraphViewSelectedClassName = GraphViewClassName + StringTable.GetString178();
        /// <summary>
        /// 说明层类名
        /// </summary>
        public static readonly string GraphViewGridClassName = GraphViewClassName + StringTable.GetString56();
        /// <summary>
        /// 图标类名
        /// </summary>
        public static readonly string GraphViewIconClassName = GraphViewClassName + StringTable.GetString179();
        /// <summary>
        /// 网格类名
        /// </summary>
        public static readonly string GraphViewGroupClassName = GraphViewClassName + StringTable.GetString180();
        /// <summary>
        /// 悬停类名
        /// </summary>
        public static readonly string GraphViewHoverClassName = GraphViewClassName + StringTable.GetString181();
        // 类名=========结束==========

        /// <summary>
        /// 内容可活动的最大范围
        /// </summary>
        public static readonly Rect ContentLimits = new Rect(-5000f, -5000f, 10000f, 10000f);
        /// <summary>
        /// 最小缩放倍率
        /// </summary>
        public static readonly float MinZoom = 0.3f;
        /// <summary>
        /// 最大倍数为2倍放大
        /// </summary>
        public static readonly float MaxZoom = 2f;

        /// <summary>
        /// 内容区域外延
        /// </summary>
        private static readonly RectOffset BoundingBoxPadding = new RectOffset(100, 100, 100, 100);

        /// <summary>
        /// 上次保存图像的目录
        /// </summary>
        private static string lastImageDirectory = StringTable.GetString0();

        /// <summary>
        /// 容器
        /// </summary>
        private VisualElement container;

        /// <summary>
        /// 内容容器
        /// </summary>
        private VisualElement maskContainer;

        /// <summary>
        /// 分组层容器
        /// </summary>
        private VisualElement groupContainer;

        /// <summary>
        /// 普通层容器
        /// </summary>
        private VisualElement normalContainer;

        /// <summary>
        /// 节点层容器
        /// </summary>
        private VisualElement nodeContainer;

        /// <summary>
        /// 覆盖层容器
        /// </summary>
        private VisualElement overlayContainer;

        /// <summary>
        /// 网格
        /// </summary>
        private GridBackground gridBackground;

        // 说明文本和图像
        private Label labelTips;
        /// <summary>
        /// The icon and label of the tips layer. PopulateFromGraph sets them from the graph type's
        /// icon and menu display name, and ResetView clears only the label text.
        /// </summary>
        private Image imageTips;

        /// <summary>
        /// HUD容器
        /// </summary>
        private VisualElement hudContainer;

        /// <summary>
        /// 编辑器
        /// </summary>
        private GraphEditor graphEditor;

        /// <summary>
        /// 节点id与节点视图
        /// </summary>
        private Dictionary<long, NodeElement> nodeContainerDict = new Dictionary<long, NodeElement>();
        /// <summary>
        /// 连接端口字段列表
        /// </summary>
        private List<PortField> portFieldList = new List<PortField>();
        /// <summary>
        /// 运行中高亮的节点id
        /// </summary>
        private HashSet<long> assertExecutionFocusIds = new HashSet<long>();
        /// <summary>
        /// 视图变换缓存键
        /// </summary>
        private InstanceReference transformKey = default;

        /// <summary>
        /// 节点将要移动。已选中的节点字典
        /// </summary>
        private Dictionary<NodeElement, RectInt> willMoveNodeDict = new Dictionary<NodeElement, RectInt>();

        /// <summary>
        /// 节点已移动。已选中的节点初始位置字典
        /// </summary>
        private Dictionary<NodeElement, RectInt> movedNodeDict = new Dictionary<NodeElement, RectInt>();

        /// <summary>
        /// 快捷移动定时器
        /// </summary>
        private IVisualElementScheduledItem shortcutMoveScheduledItem;

        /// <summary>
        /// 当前移动按键
        /// </summary>
        private MoveKeys moveKeys = MoveKeys.None;

        /// <summary>
        /// 当前按键修饰
        /// </summary>
        private EventModifiers eventModifiers = EventModifiers.None;

        /// <summary>
        /// 键盘操作对齐状态
        /// </summary>
        private SnapState shortcutSnapState = SnapState.On;

        /// <summary>
        /// 快捷移动的累计位移
        /// </summary>
        private Vector2 shortcutMoveTotalTranslation;

        /// <summary>
        /// 快捷移动速度
        /// </summary>
        private const float moveSpeed = 500f;

        // 渐变相关
        private IVisualElementScheduledItem boundingBoxScheduledItem;

        /// <summary>
        /// 渐变起始缩放大小
        /// </summary>
        private Vector3 focusingStartScale;

        /// <summary>
        /// 渐变结束缩放大小
        /// </summary>
        private Vector3 focusingEndScale;

        /// <summary>
        /// 聚焦起始中心点
        /// </summary>
        private Vector2 focusingStartCenterPoint;

        /// <summary>
        /// 聚焦结束中心点
        /// </summary>
        private Vector2 focusingEndCenterPoint;

        /// <summary>
        /// 聚焦速度，用于平滑
        /// </summary>
        private float focusVelocity;

        /// <summary>
        /// 聚焦时间
        /// </summary>
        private float focusingTime;

        /// <summary>
        /// 聚焦定时器
        /// </summary>
        private IVisualElementScheduledItem focusingScheduledItem;

        /// <summary>
        /// 内容边界是否已计算
        /// </summary>
        private bool boundingBoxCalculated;

        /// <summary>
        /// 内容边界
        /// </summary>
        private Rect boundingBox;

        /// <summary>
        /// 内容边界变化事件
        /// </summary>
        private Action onBoundingBoxChange;

        /// <summary>
        /// 内容可活动边界
        /// </summary>
        private Rect boundingBoxMovementLimit;

        /// <summary>
        /// 上次聚焦的节点id
        /// </summary>
        private HashSet<long> boundingBoxCacheDict;

        /// <summary>
        /// 端口字段监听器
        /// </summary>
        private List<IPortFieldListener> portFieldListeners = new List<IPortFieldListener>();

        /// <summary>
        /// 鼠标捕获目标
        /// </summary>
        private VisualElement mouseCaptureTarget;

        /// <summary>
        /// 鼠标移动定时器
        /// </summary>
        private IVisualElementScheduledItem mouseMoveScheduledItem;

        /// <summary>
        /// 边缘滚动的位移
        /// </summary>
        private Vector2 movingWindowTotalDelta = Vector2.zero;

        /// <summary>
        /// 按下拖动事件执行中
        /// </summary>
        private bool dragReferencesExecuting = false;
        /// <summary>
        /// 拖动已进入内部区域
        /// </summary>
        private bool dragOutOfBoundsCalc = false;

        /// <summary>
        /// 选中的节点id
        /// </summary>
        private List<long> selectedNodeIds = new List<long>();

        /// <summary>
        /// 选择变化事件
        /// </summary>
        private Action onSelectionChanged;

        /// <summary>
        /// 等待将视图移动到内容中心
        /// </summary>
        private bool resetPositionPending;

        /// <summary>
        /// 布局变化事件
        /// </summary>
        private Action onLayoutChanged;

        /// <summary>
        /// 变换变化事件
        /// </summary>
        private Action onTransformChanged;

        /// <summary>
        /// 缩放变化事件
        /// </summary>
        private Action onScaleChanged;

        // 事件
        public override VisualElement contentContainer => maskContainer;

        /// <summary>
        /// 容器
        /// </summary>
        public VisualElement GetCanvasRoot() => container;

        /// <summary>
        /// 普通层容器
        /// </summary>
        public VisualElement GetNormalLayer() => normalContainer;

        /// <summary>
        /// 覆盖层容器
        /// </summary>
        public VisualElement GetOverlayLayer() => overlayContainer;

        public GraphEditor GetGraphEditor() => graphEditor;

        /// <summary>
        /// Builds the tree in drawing order: the fixed container with the grid and tips layer, then
        /// maskContainer holding the four transformed layers, then the hidden HUD and the corner
        /// button. Every layer ignores picking, so only this view and the node elements receive
        /// pointer events. Because contentContainer returns maskContainer, a plain Add from other
        /// code lands in the transformed content, which is why hierarchy.Add is used here to place
        /// siblings outside it.
        /// </summary>
        public GraphView(GraphEditor graphEditor)
        {
            this.graphEditor = graphEditor;

            // 添加容器类名
            AddToClassList(GraphViewClassName);
            // 可聚焦
            focusable = true;

            // This container is stretched over the view but is not transformed, so the grid and
            // the tips stay fixed while the content pans and zooms above them.
            container = new VisualElement()
            {
                pickingMode = PickingMode.Ignore
            };
            container.StretchToParentSize();
            hierarchy.Add(container);

            // The grid is given this view; RefreshLayout later feeds it the zoom factor and the
            // visible content rectangle so its lines follow the pan and zoom.
            gridBackground = new GridBackground(this)
            {
                pickingMode = PickingMode.Ignore
            };
            gridBackground.AddToClassList(GraphViewGroupClassName);
            container.Add(gridBackground);

            // 说明层
            var maskLayer = new VisualElement()
            {
                pickingMode = PickingMode.Ignore
            };
            maskLayer.AddToClassList(GraphViewGridClassName);
            container.Add(maskLayer);

            // 图表说明
            imageTips = new Image()
            {
                pickingMode = PickingMode.Ignore,
                scaleMode = ScaleMode.ScaleToFit,
            };
            imageTips.AddToClassList(GraphViewIconClassName);
            maskLayer.Add(imageTips);

            // 文本说明
            labelTips = new Label() { pickingMode = PickingMode.Ignore };
            maskLayer.Add(labelTips);

            // 容器
            maskContainer = new VisualElement()
            {
                pickingMode = PickingMode.Ignore,
                usageHints = UsageHints.GroupTransform
            };
            // maskContainer carries the pan and zoom transform returned by GetViewTransform. The
            // GroupTransform usage hint lets that transform apply to the whole subtree as a group,
            // so panning does not re-tessellate each child.
            maskContainer.AddToClassList(GraphViewSelectedClassName);
            hierarchy.Add(maskContainer);

            // HUD层
            hudContainer = new VisualElement()
            {
                pickingMode = PickingMode.Ignore,
                style =
                {
                    display = DisplayStyle.None
                }
            };
            // The HUD stays hidden until an edge-scroll drag has first been inside the inner area.
            // MoveWindowEventCallback shows it at that point and EndEdgeScroll hides it again.
            hudContainer.AddToClassList(StringTable.GetString172());
            hierarchy.Add(hudContainer);

            // Four absolutely positioned layers inside maskContainer, drawn in the order they are
            // added: groups, then normal content, then nodes, then the overlay on top.
            // GetLayerElement maps NodeLayer.Group to groupContainer and NodeLayer.Normal to
            // nodeContainer.
            groupContainer = new VisualElement()
            {
                pickingMode = PickingMode.Ignore,
                style =
                {
                    position = Position.Absolute,
                }
            };
            maskContainer.Add(groupContainer);
            normalContainer = new VisualElement()
            {
                pickingMode = PickingMode.Ignore,
                style =
                {
                    position = Position.Absolute,
                }
            };
            maskContainer.Add(normalContainer);
            nodeContainer = new VisualElement()
            {
                pickingMode = PickingMode.Ignore,
                style =
                {
                    position = Position.Absolute,
                }
            };
            maskContainer.Add(nodeContainer);
            overlayContainer = new VisualElement()
            {
                pickingMode = PickingMode.Ignore,
                style =
                {
                    position = Position.Absolute,
                }
            };
            maskContainer.Add(overlayContainer);

            // The button is a direct hierarchy child and not inside maskContainer, so it stays 16
            // pixels from the bottom-left corner whatever the pan or zoom.
            var openAssetStoreButton = new Button(AssetPackageInfo.OpenAssetStore)
            {
                text = StringTable.GetString173(),
                style =
                {
                    position = Position.Absolute,
                    bottom = 16,
                    left = 16,
                    fontSize = 20,
                    unityFontStyleAndWeight = FontStyle.Bold,
                }
            };
            hierarchy.Add(openAssetStoreButton);

            // 安装平移与缩放处理
            this.AddManipulator(new ZoomPanManipulator(ApplyPanTranslation));
            // Pan manipulators report pixel deltas to ApplyPanTranslation, which converts them to
            // content units. Wheel zoom goes to ApplyZoomDelta, which keeps the point under the
            // cursor fixed. Zoom shortcuts use ApplyCenteredZoom, which zooms around the view
            // centre.
            this.AddManipulator(new PanZoomManipulator(maskContainer, ApplyZoomDelta));
            this.AddManipulator(new MarqueeSelector(this));
            this.AddManipulator(new PanKeyboardManipulator(ApplyPanTranslation));
            this.AddManipulator(new ZoomShortcuts(ApplyCenteredZoom));
            this.AddManipulator(new NodeGraphMenu(this));
            // 当大小发生变化时注册事件处理
            RegisterCallback<GeometryChangedEvent>(ViewGeometryChangedEventHandler);

            // Drag enter starts edge scrolling, and both leave and exited end it. Updated and
            // perform share one handler, which only creates anything on a DragPerformEvent and
            // otherwise just sets the drag visual mode.
            RegisterCallback<DragEnterEvent>(PanelDragEnterEventHandler);
            RegisterCallback<DragLeaveEvent>(PanelDragLeaveEventHandler);
            RegisterCallback<DragExitedEvent>(PanelDragLeaveEventHandler);
            RegisterCallback<DragUpdatedEvent>(PanelDragUpdatedEventHandler);
            RegisterCallback<DragPerformEvent>(PanelDragUpdatedEventHandler);

            // 安装插入节点处理
            this.AddManipulator(new DragDropManipulator(graphEditor, InsertNodeHandle));
            // 安装插入NodeInspectorModel节点处理
            this.AddManipulator(new DropTargetManipulator(InsertNodeInspectorModelNodeHandle, Array.Empty<Type>()));

            // Function-node drops are accepted only when the edited graph is a LogicGraph.
            if (graphEditor.GetNodeGraph() is LogicGraph)
            {
                // 安装插入函数节点处理
                this.AddManipulator(new PropertyDrawers.DropTargetManipulator(InsertFunctionNodeHandle));
            }

            // 捕获阶段的事件
            RegisterCallback<DragUpdatedEvent>(PanelDragUpdatedEventHandler, TrickleDown.TrickleDown);
            // Blur is listened for in the trickle-down phase, so losing focus ends a keyboard move
            // even when focus had been on a child element.
            RegisterCallback<BlurEvent>(ViewBlurEventHandler, TrickleDown.TrickleDown);
            RegisterCallback<KeyDownEvent>(KeyDownEventHandler);
            RegisterCallback<KeyUpEvent>(KeyUpEventHandler);
            // The bounds updater is created once with an Until condition that is never met, so it
            // never finishes, and it is paused right away. ScheduleBoundsUpdate resumes it and
            // UpdateBoundingBox pauses it again, so many geometry events in one frame collapse
            // into a single recompute.
            boundingBoxScheduledItem = schedule.Execute(BoundingBoxUpdateCallback)
                .Until(() => false);
            boundingBoxScheduledItem.Pause();
            // 鼠标按下事件
            RegisterCallback<MouseDownEvent>(MouseDownEventCallback);
        }

        /// <summary>
        /// 是否有节点正在移动
        /// </summary>
        private bool IsNodesMoving => willMoveNodeDict.Count > 0;

        /// 键盘按下事件处理
        private void KeyDownEventHandler(KeyDownEvent e)
        {
            // Modifiers are stored on every key event because BeginKeyboardMove, called by the
            // keyboard manipulator, reads Alt and Shift from this field rather than from an event.
            eventModifiers = e.modifiers;

            // Shift matters only while a keyboard move is running. Pressing it while the state is
            // On switches to Off, and ShortcutMoveUpdateHandler then stops snapping to the grid.
            if (shortcutMoveScheduledItem != null)
            {
                if (shortcutMoveScheduledItem.isActive)
                {
                    if (e.shiftKey)
                    {
                        if (shortcutSnapState == SnapState.On)
                        {
                            shortcutSnapState = SnapState.Off;
                        }
                    }
                }
            }
        }

        /// 键盘抬起事件处理
        private void KeyUpEventHandler(KeyUpEvent e)
        {
            // Any key release without Shift held sets snapping back to On, from either Off or
            // InitOn, so a later Shift press can turn it off again.
            eventModifiers = e.modifiers;

            if (shortcutMoveScheduledItem != null)
            {
                if (shortcutMoveScheduledItem.isActive)
                {
                    if (!e.shiftKey)
                    {
                        shortcutSnapState = SnapState.On;
                    }
                }
            }
        }
        #region 增加快捷移动

        /// <summary>
        /// 收集与节点相连的节点
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="followOutputs">沿输出端口收集，否则沿输入端口</param>
        /// <param name="select">是否同时选中</param>
        private void CollectConnectedNodes(NodeElement node, bool followOutputs, bool select)
        {
            // 初始化状态列表
            var hashSet = new HashSet<NodeElement>();
            // An iterative depth-first walk. The hash set holds the start node and every node
            // already reached, so wire cycles end the walk. The start node is not added to the
            // move dictionaries here because CollectMovingNodes has already added it.
            var stack = new Stack<NodeElement>();

            // 将节点添加到hashSet中
            hashSet.Add(node);
            // 将节点压入栈中
            stack.Push(node);
            while (stack.Count > 0)
            {
                var topNode = stack.Pop();
                // 循环处理端口
                for (int i = 0; i < topNode.GetPortCount(); i++)
                {
                    var portField = topNode.GetPort(i);
                    var portConnector = portField.PortConnector;
                    // Only ports facing the followed direction are walked: Input ports are skipped
                    // when following outputs, and Output ports are skipped when following inputs.
                    if (followOutputs)
                    {
                        if (portConnector.PortType == PortType.Input)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (portConnector.PortType == PortType.Output)
                        {
                            continue;
                        }
                    }
                    // Each wire on that side leads to the port at its far end. When following
                    // outputs the far end is the wire's input port, otherwise its output port, and
                    // that port's node view is the neighbour.
                    foreach (var wireId in portConnector.GetConnectedWireIds(followOutputs ? PortType.Output : PortType.Input))
                    {
                        if (graphEditor.TryGetWireEditor(wireId, out var wire))
                        {
                            // 连线另一端的端口
                            var otherPort = followOutputs ? wire.InputPortField : wire.OutputPortField;

                            var second = otherPort.GetNodeView();
                            // A newly reached node records its current bounds in both
                            // dictionaries, so it moves with the selection and can be restored,
                            // and it is pushed so its own neighbours are walked too.
                            if (hashSet.Add(second))
                            {
                                willMoveNodeDict[second] = movedNodeDict[second] = second.GetLayoutBounds();
                                if (select)
                                {
                                    SetSelection(second.GetEditor().Id, second, true);
                                }
                                // 添加节点到栈中
                                stack.Push(second);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 放置移动按键
        /// </summary>
        /// <param name="keys">按键</param>
        internal void BeginKeyboardMove(MoveKeys keys)
        {
            // Keys build up as a bit mask. Pressing a second direction while a move runs only adds
            // its bit, and ToDirection turns the combined mask into one diagonal direction.
            moveKeys |= keys;

            // When nodes are already collected for a move, the key is only recorded. The running
            // move keeps its node set and picks up the new direction on the next tick.
            if (IsNodesMoving)
            {
                return;
            }

            // On first use the item is created to run every tick until MoveKeysReleased reports no
            // keys held. Later moves resume the same item instead of creating another. Alt adds
            // the nodes reached through outputs and Shift the nodes reached through inputs, and
            // the selection itself is not changed.
            if (shortcutMoveScheduledItem == null)
            {
                shortcutMoveTotalTranslation = Vector2.zero;

                CollectMovingNodes((eventModifiers & EventModifiers.Alt) != 0,
                    (eventModifiers & EventModifiers.Shift) != 0, false);

                // A Shift held to choose input nodes gives InitOn, which is not On, so it does not
                // turn snapping off. Only a later Shift press after release, which went through
                // KeyUp's reset to On, turns it off.
                shortcutSnapState = (eventModifiers & EventModifiers.Shift) != 0 ? SnapState.InitOn : SnapState.On;
                shortcutMoveScheduledItem = schedule.Execute(ShortcutMoveUpdateHandler)
                    .Until(MoveKeysReleased);
            }
            else if (!shortcutMoveScheduledItem.isActive)
            {
                shortcutMoveTotalTranslation = Vector2.zero;

                CollectMovingNodes((eventModifiers & EventModifiers.Alt) != 0,
                    (eventModifiers & EventModifiers.Shift) != 0, false);

                // Same start-up as the first-use branch: reset the total, recollect the nodes with
                // the current Alt and Shift, choose the snap state, then resume the paused item.
                shortcutSnapState = (eventModifiers & EventModifiers.Shift) != 0 ? SnapState.InitOn : SnapState.On;
                shortcutMoveScheduledItem.Resume();
            }
        }

        /// 窗口失去焦点事件处理
        private void ViewBlurEventHandler(BlurEvent blurEvent)
        {
            // 清除快捷键状态，取消定时器
            if (shortcutMoveScheduledItem != null && shortcutMoveScheduledItem.isActive)
            {
                // Clears the keys and the total, pauses the item and empties the move
                // dictionaries. The nodes stay wherever the last tick left them and are not
                // restored.
                moveKeys = MoveKeys.None;
                shortcutMoveTotalTranslation = Vector2.zero;
                shortcutMoveScheduledItem.Pause();
                ResetDragState();
            }
        }

        /// 更新移动定时器执行
        private void ShortcutMoveUpdateHandler(TimerState status)
        {
            // The held-key direction is normalized so that diagonal moves are not faster.
            // deltaTime is in milliseconds, so at 500 units a second a 16 ms tick adds 8 content
            // units.
            var distance = MoveKeysExtensions.ToDirection(moveKeys);
            var moveDirection = distance.normalized;
            var moveDistance = moveDirection * moveSpeed * status.deltaTime / 1000f;
            // The total is added to the start rectangles stored in willMoveNodeDict rather than
            // stepping from the last position. Snapping therefore rounds the whole offset, and
            // small per-tick steps are not lost to snapping.
            shortcutMoveTotalTranslation += moveDistance;

            MoveSelectedNodes(shortcutMoveTotalTranslation,
                shortcutSnapState != SnapState.Off);
            // e is the visible content rectangle. For each moving node the code measures how far
            // it sticks out past the left or top edge (negative) and past the right or bottom edge
            // (positive). Only the edge in the current direction counts, and the largest amount
            // over all nodes scrolls the view. For example, when moving right with a node's xMax
            // at 1030 and the visible xMax at 1000, the offset grows by 30.
            var e = LocalToContent(this, new Rect(Vector2.zero, layout.size));
            Vector2 overflowTranslation = Vector2.zero;
            foreach (var k in willMoveNodeDict)
            {
                var node = k.Key;
                var boundRect = node.GetLayoutBounds();
                var underflowTranslation = Vector2.Min(
                    (Vector2)boundRect.min - e.min, Vector2.zero);
                var nodeOverflowTranslation = Vector2.Max(
                    (Vector2)boundRect.max - e.max, Vector2.zero);
                if (moveDirection.x < 0)
                {
                    overflowTranslation.x = Mathf.Min(
                        underflowTranslation.x,
                        overflowTranslation.x);
                }
                else if (moveDirection.x > 0)
                {
                    overflowTranslation.x = Mathf.Max(
                        nodeOverflowTranslation.x,
                        overflowTranslation.x);
                }

                if (moveDirection.y < 0)
                {
                    overflowTranslation.y = Mathf.Min(
                        underflowTranslation.y,
                        overflowTranslation.y);
                }
                else if (moveDirection.y > 0)
                {
                    overflowTranslation.y = Mathf.Max(
                        nodeOverflowTranslation.y,
                        overflowTranslation.y);
                }
            }

            // SetViewOffset clamps to the pan limit, so edge-following stops where the content
            // limits end.
            SetViewOffset(GetViewOffset() + overflowTranslation);
        }

        /// 清除移动按键
        internal void EndKeyboardMove(MoveKeys keys)
        {
            // Released keys are removed from the mask. Once none are left, ResetDragState empties
            // the dictionaries and pauses the move, and the nodes keep their new positions.
            moveKeys &= ~keys;
            if (moveKeys == MoveKeys.None)
            {
                if (shortcutMoveScheduledItem != null)
                {
                    if (shortcutMoveScheduledItem.isActive)
                    {
                        ResetDragState();
                    }
                }
            }
        }

        /// <summary>
        /// 收集将要移动的节点
        /// </summary>
        /// <param name="includeOutputs">包含输出方向相连的节点</param>
        /// <param name="includeInputs">包含输入方向相连的节点</param>
        /// <param name="select">是否重新选中这些节点</param>
        internal void CollectMovingNodes(bool includeOutputs, bool includeInputs, bool select = false)
        {
            // Both dictionaries start with the same rectangles. willMoveNodeDict is the base for
            // MoveSelectedNodes, and movedNodeDict holds the originals for RestoreNodeRects.
            willMoveNodeDict.Clear();
            movedNodeDict.Clear();

            // With select set, the loop walks a copy while the live list is emptied. Only the
            // nodes re-added below through SetSelection, the old selection plus any connected
            // nodes, end up selected, and one change event is raised at the end.
            var ids = selectedNodeIds;
            if (select)
            {
                ids = new List<long>(selectedNodeIds);
                selectedNodeIds.Clear();
            }

            foreach (var id in ids)
            {
                if (!TryGetNodeView(id, out var node))
                {
                    continue;
                }
                if (node.GetEditor() == null)
                {
                    continue;
                }
                // Skips a node already added through an earlier selected node's connections, so
                // its start rectangle is not recorded twice.
                if (movedNodeDict.ContainsKey(node))
                {
                    continue;
                }

                willMoveNodeDict[node] = movedNodeDict[node] = node.GetLayoutBounds();
                if (select)
                {
                    SetSelection(id, node, true);
                }

                // When following connections, only the node and its walked chain are added.
                // Otherwise every view returned by the node's editor is added, so an editor with
                // several views moves all of them together.
                if (includeOutputs || includeInputs)
                {
                    if (includeOutputs)
                    {
                        CollectConnectedNodes(node, true, select);
                    }
                    if (includeInputs)
                    {
                        CollectConnectedNodes(node, false, select);
                    }
                }
                else
                {
                    foreach (var viewNode in node.GetEditor().GetNodeViews())
                    {
                        willMoveNodeDict[viewNode] = movedNodeDict[viewNode] = viewNode.GetLayoutBounds();
                    }
                }
            }

            if (select)
            {
                onSelectionChanged?.Invoke();
            }
        }

        /// 将要移动节点移动到目标坐标
        internal void MoveSelectedNodes(Vector2 point, bool snapToGrid)
        {
            // Each node is placed at its start rectangle plus the rounded total offset, optionally
            // snapped, then synced. ApplyModifiedProperties runs once after the loop, so all node
            // positions reach the serialized graph in one apply.
            foreach (var pair in willMoveNodeDict)
            {
                var node = pair.Key;
                RectInt rect = pair.Value;
                rect.position += Vector2Int.RoundToInt(point);
                if (snapToGrid)
                {
                    rect.position = GridBackground.SnapToGridPoint(rect.position);
                }
                node.SetBoundsAndSync(rect);
            }
            GetGraphEditor().GetGraphProperty().serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// 恢复节点到移动前的位置
        /// </summary>
        internal void RestoreNodeRects()
        {
            // Puts every collected node back at the rectangle recorded when the move started,
            // which undoes a move in progress, then applies the serialized changes once.
            foreach (var pair in movedNodeDict)
            {
                pair.Key.SetBoundsAndSync(pair.Value);
            }
            GetGraphEditor().GetGraphProperty().serializedObject.ApplyModifiedProperties();
        }

        /// <summary>
        /// 将要移动节点更新清除
        /// </summary>
        internal void ResetDragState()
        {
            // Emptying the dictionaries makes IsNodesMoving false. If a keyboard move is active,
            // its total is reset and its item is paused until the next BeginKeyboardMove.
            willMoveNodeDict.Clear();
            movedNodeDict.Clear();

            if (shortcutMoveScheduledItem != null)
            {
                if (shortcutMoveScheduledItem.isActive)
                {
                    shortcutMoveTotalTranslation = Vector2.zero;
                    shortcutMoveScheduledItem.Pause();
                }
            }
        }
        #endregion

        #region 聚焦目标容器
        /// <summary>
        /// 聚焦到选中内容
        /// </summary>
        public void FrameSelection()
        {
            // Centres on the selected nodes at scale 1, because no fitting zoom is asked for.
            FrameNodes(selectedNodeIds, false);
        }

        /// <summary>
        /// 缩放到全部内容
        /// </summary>
        public void ZoomToContent()
        {
            // Animates to the centre of the last computed content bounds, at the largest scale up
            // to 1 that fits those bounds plus their padding in the view.
            float scale = GetFitScale();
            AnimateViewTo(boundingBox.center, new Vector3(scale, scale, 1f));
        }

        /// <summary>
        /// 聚焦到结果id
        /// </summary>
        /// <param name="ids">ids</param>
        /// <param name="isScale">是否为缩放</param>
        public void FrameNodes(List<long> ids, bool isScale = false)
        {
            // An empty id list returns at once, and ids that have no registered view are skipped.
            // The minimum and maximum build the union of the node bounds in content space.
            if (ids.Count == 0)
            {
                return;
            }
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);

            foreach (var netId in ids)
            {
                if (TryGetNodeView(netId, out var node))
                {
                    var rect = LocalToContent(node, node.GetBoundingBox());

                    min = Vector2.Min(min, rect.min);
                    max = Vector2.Max(max, rect.max);
                }
            }

            // 两个位置取中；当需要缩放时
            Vector2 midVector2 = (min + max) * 0.5f;
            Vector3 scale = Vector3.one;
            if (isScale)
            {
                // The fitting scale is the smaller of the width and height ratios, capped at 1,
                // then clamped. For example, a view of 800×600 and an extent of 1600×400 gives
                // ratios of 0.5 and 1.5, so the scale is 0.5.
                var extent = max - min;
                var x = layout.width / extent.x;
                var y = layout.height / extent.y;
                var s = ClampZoom(Mathf.Min(Mathf.Min(x, y), 1f));
                scale.x = s;
                scale.y = s;
            }

            AnimateViewTo(midVector2, scale);
        }

        /// <summary>
        /// 应用聚焦节点
        /// </summary>
        /// <param name="element"></param>
        public void FrameElement(VisualElement element)
        {
            // Centres the view on any element's bounds, converted into content space, at scale 1.
            var rect = LocalToContent(element, element.GetBoundingBox());
            var midVector2 = (rect.min + rect.max) * 0.5f;

            AnimateViewTo(midVector2, Vector3.one);
        }

        /// <summary>
        /// 聚焦节点id
        /// </summary>
        /// <param name="ids">id集合</param>
        /// <param name="isScale">是否为缩放</param>
        internal void FrameNodeSet(HashSet<long> ids, bool isScale = false)
        {
            // Same framing as FrameNodes but for a set. Live tracking uses it with isScale set, so
            // the highlighted nodes are also fitted.
            if (ids.Count == 0)
            {
                return;
            }
            // 最小结果和最大结果
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);

            foreach (var netId in ids)
            {
                if (TryGetNodeView(netId, out var node))
                {
                    var rect = LocalToContent(node, node.GetBoundingBox());

                    min = Vector2.Min(min, rect.min);
                    max = Vector2.Max(max, rect.max);
                }
            }

            // 两个位置取中；当需要缩放时
            Vector2 midVector2 = (min + max) * 0.5f;
            Vector3 scale = Vector3.one;
            if (isScale)
            {
                var extent = max - min;
                var x = layout.width / extent.x;
                var y = layout.height / extent.y;
                var s = ClampZoom(Mathf.Min(Mathf.Min(x, y), 1f));
                scale.x = s;
                scale.y = s;
            }

            AnimateViewTo(midVector2, scale);
        }

        /// <summary>
        /// 应用聚焦内容
        /// </summary>
        /// <param name="center">中心位置</param>
        /// <param name="scale">缩放大小</param>
        public void AnimateViewTo(Vector2 center, Vector3 scale)
        {
            // The animation starts from the current scale and the content point now at the view
            // centre (offset plus half the visible content size). It then eases centre and scale
            // together, so the framed point stays centred throughout.
            focusingStartScale = GetScale();
            focusingEndScale = scale;

            var size = LocalToContent(this, layout).size;
            focusingStartCenterPoint = GetViewOffset() + size * 0.5f;
            focusingEndCenterPoint = center;
            focusVelocity = 0f;
            focusingTime = 0f;

            // One focusing item is reused. Resume restarts a paused animation with the new end
            // points, and pan, zoom and edge scrolling pause it to give manual input priority.
            if (focusingScheduledItem != null)
            {
                // 恢复
                focusingScheduledItem.Resume();
            }
            else
            {
                focusingScheduledItem = schedule.Execute(FocusUpdateHandler)
                    .Until(() => false);
            }
        }

        /// 执行聚焦更新处理
        private void FocusUpdateHandler(TimerState obj)
        {
            // focusingTime eases from 0 toward 1 with SmoothDamp, using a 0.05 s smooth time and
            // deltaTime converted from milliseconds. Because SmoothDamp only approaches its
            // target, the Approximately check lets the animation finish and snap to the exact end.
            focusingTime = Mathf.SmoothDamp(focusingTime, 1, ref focusVelocity, 0.05f, float.PositiveInfinity, obj.deltaTime / 1000f);
            if (focusingTime >= 1f || Mathf.Approximately(focusingTime, 1))
            {
                // On the last tick the exact end scale and centre are applied, and the item is
                // paused until the next AnimateViewTo.
                SetScale(focusingEndScale);
                var size = LocalToContent(this, layout).size;
                SetViewOffset(focusingEndCenterPoint - size * 0.5f);
                focusingScheduledItem.Pause();
            }
            else
            {
                // The scale is set first because the visible content size depends on it. The
                // offset is then worked out from the new size, which keeps the interpolated centre
                // in the middle of the view.
                SetScale(Vector3.Lerp(focusingStartScale, focusingEndScale, focusingTime));
                var size = LocalToContent(this, layout).size;
                SetViewOffset(Vector2.Lerp(focusingStartCenterPoint, focusingEndCenterPoint, focusingTime) - size * 0.5f);
            }
        }
        #endregion

        #region 节点字段跟踪
        /// <summary>
        /// 内容边界是否已计算
        /// </summary>
        public bool GetIsFitted() => boundingBoxCalculated;

        private void SetIsFitted(bool value) => boundingBoxCalculated = value;

        /// <summary>
        /// 内容边界
        /// </summary>
        public Rect GetContentBounds() => boundingBox;

        /// 内容边界更新事件处理
        public void AddBoundsChangedHandler(Action action)
        {
            onBoundingBoxChange += action;
        }

        /// 移除内容边界更新事件处理
        public void RemoveBoundsChangedHandler(Action action)
        {
            onBoundingBoxChange -= action;
        }

        /// <summary>
        /// 设置节点状态
        /// </summary>
        /// <param name="id">节点id</param>
        /// <param name="state">启动状态</param>
        internal void SetNodeHighlight(long id, bool state)
        {
            // HashSet Add and Remove report whether the set actually changed. Only a real change
            // may trigger refocusing, and only when live tracking is on and the graph is not
            // stopped.
            bool modify = false;
            if (state)
            {
                modify = assertExecutionFocusIds.Add(id);
            }
            else
            {
                modify = assertExecutionFocusIds.Remove(id);
            }

            if (modify && ScriptableSingleton<UserSettings>.instance.GetLiveTracking() && graphEditor.GetNodeGraph().PlayState != PlayState.Stopped)
            {
                // 在下一个空闲帧聚焦
                EditorApplication.delayCall -= FocusActiveNodes;
                // Removing before adding leaves at most one pending delayCall, however many
                // highlights change before the editor's next idle call.
                EditorApplication.delayCall += FocusActiveNodes;
            }
        }

        /// <summary>
        /// 立即聚焦运行中的节点
        /// </summary>
        internal void ClearHighlightDelayed()
        {
            // Cancels the pending call and forgets the last framed set, so the immediate
            // FocusActiveNodes call frames the current set even when it has not changed.
            EditorApplication.delayCall -= FocusActiveNodes;
            boundingBoxCacheDict = null;
            FocusActiveNodes();
        }

        /// 聚焦运行中的节点
        private void FocusActiveNodes()
        {
            // boundingBoxCacheDict records the set that was last framed. Framing happens only when
            // the current highlighted set differs from it, so toggling back to the same set does
            // not start the animation again.
            if (ScriptableSingleton<UserSettings>.instance.GetLiveTracking() &&
                graphEditor.GetNodeGraph().PlayState != PlayState.Stopped &&
                assertExecutionFocusIds.Count > 0 &&
                (boundingBoxCacheDict == null || !boundingBoxCacheDict.SetEquals(assertExecutionFocusIds)))
            {
                if (boundingBoxCacheDict != null)
                {
                    boundingBoxCacheDict.Clear();
                }
                else
                {
                    boundingBoxCacheDict = new HashSet<long>();
                }

                // 逐一插入node节点id
                foreach (var item in assertExecutionFocusIds)
                {
                    boundingBoxCacheDict.Add(item);
                }

                // The active nodes are framed with fitting zoom.
                FrameNodeSet(assertExecutionFocusIds, true);
            }
        }

        /// 跟踪子节点
        internal void RegisterNodeView(long netId, NodeElement nodeElement)
        {
            // 回调几何图形更改事件
            nodeElement.RegisterCallback<GeometryChangedEvent>(NodeGeometryChangedEventHandler);
            // The geometry callback is registered before the view enters the dictionary, so any
            // layout change of this node schedules a bounds update. Dictionary.Add throws on a
            // duplicate id. A node that implements IActivatable seeds its highlight from its
            // current IsActive.
            nodeContainerDict.Add(netId, nodeElement);
            if (nodeElement.GetBoundProperty().Node is Internal.IActivatable activeNode)
            {
                SetNodeHighlight(netId, activeNode.IsActive);
            }
        }

        /// 取消跟踪子节点
        internal void UnregisterNodeView(long netId)
        {
            // An unknown id does nothing. Otherwise the callback is removed, the node's highlight
            // id is dropped (which may trigger refocusing), and a bounds update is queued because
            // the content has shrunk.
            if (nodeContainerDict.TryGetValue(netId, out var nodeElement))
            {
                nodeElement.UnregisterCallback<GeometryChangedEvent>(NodeGeometryChangedEventHandler);
                nodeContainerDict.Remove(netId);
                SetNodeHighlight(netId, false);
                ScheduleBoundsUpdate();
            }
        }

        /// 节点布局变化处理
        private void NodeGeometryChangedEventHandler(GeometryChangedEvent evt)
        {
            // Any node layout change only resumes the shared bounds item. The recompute itself
            // happens once on the next scheduler tick.
            ScheduleBoundsUpdate();
        }

        /// <summary>
        /// 计划更新内容边界
        /// </summary>
        internal void ScheduleBoundsUpdate()
        {
            // Resume is skipped when the item is already running, so repeated requests in one
            // frame cost nothing.
            if (!boundingBoxScheduledItem.isActive)
            {
                boundingBoxScheduledItem.Resume();
            }
        }

        /// <summary>
        /// 计算内容边界，边界变化时返回true
        /// </summary>
        private bool UpdateBoundingBox()
        {
            // The updater pauses itself first, so it runs once per ScheduleBoundsUpdate. With no
            // nodes the rectangle stays at its default of zero position and size.
            boundingBoxScheduledItem.Pause();
            Rect rect = default;
            if (nodeContainerDict.Count != 0)
            {
                rect.min = new Vector2(float.MaxValue, float.MaxValue);
                rect.max = new Vector2(float.MinValue, float.MinValue);
                foreach (var node in nodeContainerDict.Values)
                {
                    var nodeRect = LocalToContent(node, node.GetBoundingBox());
                    rect.min = Vector2.Min(rect.min, nodeRect.min);
                    rect.max = Vector2.Max(rect.max, nodeRect.max);
                }
            }

            // The first pass is always applied, because the fitted flag is still false. Later
            // passes are applied only when the rectangle changed. Applying updates the pan limit
            // and re-clamps the scale, since GetFitScale depends on the bounds, then raises the
            // bounds event. The true result tells callers this work is done.
            if (!GetIsFitted() || boundingBox != rect)
            {
                SetIsFitted(true);
                boundingBox = rect;
                UpdateMovementLimit();
                SetScale(ClampScale(GetScale()));
                onBoundingBoxChange?.Invoke();
                return true;
            }
            return false;
        }

        /// 内容边界支撑的视图框
        private void UpdateMovementLimit()
        {
            // The pan limit is the content bounds grown by one visible content size on each side,
            // then cut to ContentLimits. For example, bounds of (0,0)–(400,300) with 800×600
            // visible give a limit of (-800,-600)–(1200,900).
            var size = LocalToContent(this, layout).size;
            Rect movementLimit = default;
            movementLimit.min = Vector2.Max(boundingBox.min - size, ContentLimits.min);
            movementLimit.max = Vector2.Min(boundingBox.max + size, ContentLimits.max);

            // 如果与当前范围不相同
            if (boundingBoxMovementLimit != movementLimit)
            {
                boundingBoxMovementLimit = movementLimit;

                // PopulateFromGraph sets resetPositionPending when no transform was cached. The
                // first limit change then centres the view on the content; any other limit change
                // only re-clamps the current position.
                if (resetPositionPending)
                {
                    resetPositionPending = false;
                    SetViewOffset(boundingBox.center - size * 0.5f);
                }
                else
                {
                    SetPosition(ClampPosition(GetPosition()));
                }
            }
        }

        /// <summary>
        /// 布局几何变化处理
        /// </summary>
        private void ViewGeometryChangedEventHandler(GeometryChangedEvent evt)
        {
            // The layout is refreshed first so the grid matches the new size. If the bounds were
            // never computed and UpdateBoundingBox applies them, the pan limit has already been
            // updated inside it, so the second update is skipped.
            RefreshLayout();

            // 内容边界未计算时先计算，计算时已更新了可活动边界
            if (!GetIsFitted() && UpdateBoundingBox())
            {
                return;
            }

            UpdateMovementLimit();
        }

        /// <summary>
        /// 端口字段中心获取位置
        /// </summary>
        /// <param name="portField">端口字段</param>
        /// <returns>位置</returns>
        internal Vector2 ResolvePortAnchor(PortField portField)
        {
            var visual = portField.GetDisplayElement();

            // When the port's display element is visible itself, its centre is the anchor.
            // Otherwise the nearest visible ancestor is used, anchored at its vertical centre and
            // 8 units inside its right edge for outputs or its left edge for inputs.
            var source = SearchUtility.FindVisibleAncestor(visual);
            if (source == visual)
            {
                return LocalToContent(visual.parent, visual.layout.center);
            }
            // 端口输出则取目标最大边界
            if (portField.PortConnector.PortType == PortType.Output)
            {
                return LocalToContent(source.parent, new Vector2(
                    source.layout.xMax - 8f,
                    source.layout.center.y));
            }

            // 端口输入则取目标最小边界
            return LocalToContent(source.parent, new Vector2(
                source.layout.xMin + 8f,
                source.layout.center.y));
        }

        /// <summary>
        /// 添加端口字段监听器
        /// </summary>
        internal void AddPortFieldListener(IPortFieldListener listener)
        {
            portFieldListeners.Add(listener);
        }

        /// <summary>
        /// 移除端口字段监听器
        /// </summary>
        internal void RemovePortFieldListener(IPortFieldListener listener)
        {
            portFieldListeners.Remove(listener);
        }

        /// <summary>
        /// 端口字段跟踪
        /// </summary>
        /// <param name="childPortField"></param>
        internal void AddPortField(PortField childPortField)
        {
            // The port is added to the list before listeners are told, so a listener can already
            // find it through the lookup methods.
            portFieldList.Add(childPortField);
            NotifyPortAdded(childPortField);
        }

        /// <summary>
        /// 通知监听器端口已添加
        /// </summary>
        internal void NotifyPortAdded(PortField portField)
        {
            // Listeners are called from last to first, so a listener that removes itself inside
            // HandlePortField does not cause another to be skipped. The boolean each one returns
            // is ignored here.
            for (int i = portFieldListeners.Count - 1; i >= 0; i--)
            {
                portFieldListeners[i].HandlePortField(portField);
            }
        }

        /// <summary>
        /// Removal only drops the port from the lookup list; listeners are not notified.
        /// </summary>
        internal void RemovePortField(PortField childPortField)
        {
            portFieldList.Remove(childPortField);
        }

        /// <summary>
        /// 按名称查找端口字段对象
        /// </summary>
        /// <param name="propertyPath">名称</param>
        /// <returns>端口字段对象</returns>
        internal PortField FindPortFieldByPath(string propertyPath)
        {
            // A linear search through every tracked port. Any exception thrown while reading a
            // port's property path is swallowed and that port is skipped, and null is returned
            // when nothing matches.
            foreach (var portField in portFieldList)
            {
                try
                {
                    if (portField.Property.propertyPath == propertyPath)
                    {
                        return portField;
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// 按连线id获取端口字段
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="inputSource">输入来源</param>
        /// <param name="outputDestination">输出目的</param>
        internal void FindPortsForConnection(long id, out PortField inputSource, out PortField outputDestination)
        {
            // Both outputs start as null and stay null if no port holds the wire. A port is tested
            // for the output side only when it does not hold the wire as input, and a later match
            // overwrites an earlier one.
            inputSource = null;
            outputDestination = null;
            foreach (var portField in portFieldList)
            {
                if (portField.PortConnector == null)
                {
                    continue;
                }
                // 检查输入端是否包含连线
                if (portField.PortConnector.ContainsWire(PortType.Input, id))
                {
                    inputSource = portField;
                }
                else
                {
                    // 检查输出端是否包含连线
                    if (portField.PortConnector.ContainsWire(PortType.Output, id))
                    {
                        outputDestination = portField;
                    }
                }
            }
        }

        /// <summary>
        /// 设置选中节点的高亮
        /// </summary>
        /// <param name="apply"></param>
        internal void SetSelectedNodesEnabled(bool apply)
        {
            // Only selected ids that still have a registered view are changed.
            foreach (var id in selectedNodeIds)
            {
                if (TryGetNodeView(id, out var node))
                {
                    node.SetHighlighted(apply);
                }
            }
        }

        /// <summary>
        /// 设置全部节点的高亮
        /// </summary>
        /// <param name="apply"></param>
        internal void SetAllNodesEnabled(bool apply)
        {
            foreach (var node in nodeContainerDict.Values)
            {
                node.SetHighlighted(apply);
            }
        }

        /// <summary>
        /// 更新选中执行节点的启用状态
        /// </summary>
        internal void UpdateExecuteNodeStates()
        {
            // One selected execute node that is disabled makes the whole group enabled; otherwise
            // the whole group is disabled. For example, one enabled and one disabled node both
            // become enabled, and two enabled nodes both become disabled.
            bool edit = false;
            var editExecuteNodes = new List<ExecuteNodeEditor>();
            foreach (var id in selectedNodeIds)
            {
                if (TryGetNodeView(id, out var node))
                {
                    if (node.GetEditor() is ExecuteNodeEditor executeNode)
                    {
                        editExecuteNodes.Add(executeNode);

                        if (!edit)
                        {
                            if (!executeNode.IsEnabled)
                            {
                                edit = true;
                            }
                        }
                    }
                }
            }

            foreach (var executeNode in editExecuteNodes)
            {
                executeNode.SetEnabled(edit);
            }
        }

        /// <summary>
        /// 重置执行节点执行状态
        /// </summary>
        internal void ResetExecuteNodes()
        {
            // Disables every execute node in the graph, selected or not.
            foreach (var node in nodeContainerDict.Values)
            {
                if (node.GetEditor() is ExecuteNodeEditor executeNode)
                {
                    executeNode.SetEnabled(false);
                }
            }
        }

        /// <summary>
        /// 插入包含类型名称的节点
        /// </summary>
        /// <param name="evnt">可拖动拖放事件</param>
        /// <param name="payload">拖动数据</param>
        private void InsertNodeHandle(DragPerformEvent evnt, DragPayload payload)
        {
            // The drag payload becomes an assignor snapshot, and the creation menu opens at the
            // drop point so the user can choose what node to create from it.
            VariableReferenceAssignor assignor = payload.ToSnapshot();
            graphEditor.ShowCreateMenu(evnt.mousePosition, assignor, MenuNameType.DisplayName, null);
        }

        /// <summary>
        /// 插入NodeInspectorModel节点
        /// </summary>
        /// <param name="evnt">可拖动拖放事件</param>
        /// <param name="node">节点类型</param>
        /// <param name="type">inspectorModel类型</param>
        private void InsertNodeInspectorModelNodeHandle(DragPerformEvent evnt, Internal.FunctionGraphReference node, Type type)
        {
            // Builds an assignor carrying the dragged function reference and its target type, then
            // opens the creation menu at the drop point.
            var assignor = new FunctionFieldAssignor()
            {
                Editor = graphEditor,
                Function = node,
                TargetType = type
            };
            graphEditor.ShowCreateMenu(evnt.mousePosition, assignor, MenuNameType.DisplayName, null);
        }

        /// <summary>
        /// 插入函数节点
        /// </summary>
        /// <param name="evnt">可拖动拖放事件</param>
        /// <param name="context">拖放数据</param>
        private void InsertFunctionNodeHandle(DragPerformEvent evnt, DragDropContext context)
        {
            // The dropped context's asset and target are passed to an EventFieldAssignor for the
            // creation menu.
            var assignor = new EventFieldAssignor()
            {
                graphEditor = graphEditor,
                graphAsset = context.Asset,
                target = context.Target
            };
            graphEditor.ShowCreateMenu(evnt.mousePosition, assignor, MenuNameType.DisplayName, null);
        }

        /// 面板拖动进入事件处理
        private void PanelDragEnterEventHandler(DragEnterEvent evnt)
        {
            // Enter only starts edge scrolling; what is accepted is decided in the update handler.
            BeginEdgeScroll();
        }

        /// 面板拖动离开事件处理
        private void PanelDragLeaveEventHandler(DragLeaveEvent evnt)
        {
            EndEdgeScroll();
        }

        /// 面板拖动离开事件处理
        private void PanelDragLeaveEventHandler(DragExitedEvent evnt)
        {
            EndEdgeScroll();
        }

        /// 面板拖动更新事件处理
        private void PanelDragUpdatedEventHandler(IDragAndDropEvent evnt)
        {
            // Called for both update and perform events. On perform it creates the node or opens a
            // menu and accepts the drag; on update it only sets the Generic visual mode.
            var eventBase = evnt as EventBase;

            // A drag over a node is left to that node unless its value type has
            // Internal.FlowTagAttribute. A node with a null value also keeps the drag.
            if (eventBase.target != this &&
                eventBase.target is VisualElement targetView)
            {
                // 如果target不是本身
                var firstOfType = targetView.GetFirstOfType<NodeElement>();
                if (firstOfType != null)
                {
                    var value = firstOfType.GetBoundProperty().Node?.GetType();

                    if (value == null ||
                        !value.IsDefined(typeof(Internal.FlowTagAttribute), true))
                    {
                        return;
                    }
                }
            }
            // Nothing is dragged when objectReferences is null or empty. Otherwise only the first
            // dragged object is considered.
            if (DragAndDrop.objectReferences == null || DragAndDrop.objectReferences.Length == 0)
            {
                return;
            }

            UnityEngine.Object obj = DragAndDrop.objectReferences[0];
            var nodeGraphSerializedProperty = GetGraphEditor().GetGraphProperty();

            // Objects that AreInSameScene rejects against the graph's owning object are ignored.
            if (!AssetUtility.AreInSameScene(nodeGraphSerializedProperty.serializedObject.targetObject, obj))
            {
                return;
            }

            // Scripts are handled by class type. A concrete, creatable and valid Node subclass is
            // added directly at the drop point. A NodeComponent subclass opens a menu for that
            // exact type. Abstract classes, the two base types and other scripts are ignored.
            if (obj is MonoScript monoScript)
            {
                var classType = monoScript.GetClass();
                if (classType == null ||
                    classType.IsAbstract)
                {
                    return;
                }

                if (typeof(LogicToolkit.Node).IsAssignableFrom(classType))
                {
                    if (classType == typeof(LogicToolkit.Node))
                    {
                        return;
                    }

                    if (!graphEditor.IsCreatableNodeType(classType, null))
                    {
                        return;
                    }

                    if (!graphEditor.ValidateNodeTypeForCreation(classType, false))
                    {
                        return;
                    }

                    // 需要显示创建菜单的类型不直接创建
                    var groupInfo = FieldGroupInfo.GetFor(classType);
                    // Types whose field group asks for a creation menu are not created directly
                    // here, and the event is left to other handlers.
                    if (groupInfo.IsValid() && groupInfo.Group.ShowCreateMenu)
                    {
                        return;
                    }

                    if (evnt is DragPerformEvent dragPerformEvent)
                    {
                        // 获取对象坐标转置为内容空间
                        var localMousePosition = WorldToContent(dragPerformEvent.mousePosition);

                        // The mouse position is in world (panel) space. WorldToContent maps it
                        // through maskContainer's transform, so the node lands under the cursor at
                        // any pan or zoom.
                        graphEditor.AddNodeAtPosition(localMousePosition, classType, true, null);
                        DragAndDrop.AcceptDrag();
                    }
                    else
                    {
                        DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                    }
                }
                else if (typeof(LogicToolkit.NodeComponent).IsAssignableFrom(classType))
                {
                    if (classType == typeof(LogicToolkit.NodeComponent))
                    {
                        return;
                    }
                    // Subclasses of ExtendedComponent are excluded from the component menu.
                    if (typeof(LogicToolkit.ExtendedComponent).IsAssignableFrom(classType))
                    {
                        return;
                    }

                    if (evnt is DragPerformEvent dragPerformEvent)
                    {
                        var assignor = new ExactTypeFieldAssignor()
                        {
                            TargetType = classType
                        };
                        graphEditor.ShowCreateMenu(dragPerformEvent.mousePosition, assignor, MenuNameType.DisplayName, null);
                        DragAndDrop.AcceptDrag();
                    }
                    else
                    {
                        DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Any other object opens a menu. Event interface assets use their own assignor
                // with unprocessed names, and every other object is wrapped in an
                // ObjectFieldAssignor with the Ajustment naming.
                if (evnt is DragPerformEvent dragPerformEvent)
                {
                    // 如果为事件接口资源
                    if (obj is EventInterfaceAsset eventInterfaceAsset)
                    {
                        var assignor = new EventInterfaceFieldAssignor(eventInterfaceAsset);
                        graphEditor.ShowCreateMenu(dragPerformEvent.mousePosition, assignor, MenuNameType.Unprocessed, null);
                    }
                    else
                    {
                        var assignor = new ObjectFieldAssignor()
                        {
                            Obj = obj
                        };
                        graphEditor.ShowCreateMenu(dragPerformEvent.mousePosition, assignor, MenuNameType.Ajustment, null);
                    }

                    DragAndDrop.AcceptDrag();
                }
                else
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                }
            }

            // Propagation is stopped only after the drag was handled. Every early return leaves
            // the event for other handlers.
            eventBase.StopPropagation();
        }

        #endregion

        #region 对象拖动视觉处理
        /// <summary>
        /// 开始拖动时的边缘滚动
        /// </summary>
        public void BeginEdgeScroll()
        {
            // The executing flag makes Begin and End safe to call repeatedly, because enter, leave
            // and exit can arrive more than once per drag.
            if (dragReferencesExecuting)
            {
                return;
            }

            // The capture callbacks move the mouse-move listener to whichever element captures the
            // mouse, so edge scrolling keeps reading the pointer during captured drags. The
            // out-of-bounds latch is reset so scrolling waits until the pointer has been inside
            // the inner area.
            RegisterCallback<MouseCaptureEvent>(MouseCaptureEventCallback);
            RegisterCallback<MouseCaptureOutEvent>(MouseCaptureOutEventCallback);
            SetMouseCaptureTarget(this);
            // The toolbar is disabled for the drag and enabled again in EndEdgeScroll.
            GetGraphEditor().GetEditorWindow().GetToolbarRightGroup().SetEnabled(false);
            dragOutOfBoundsCalc = false;

            dragReferencesExecuting = true;
        }

        /// 结束拖动时的边缘滚动
        public void EndEdgeScroll()
        {
            if (!dragReferencesExecuting)
            {
                return;
            }

            // Undoes Begin: detaches the capture callbacks, stops any scroll, hides the HUD,
            // re-enables the toolbar and detaches the mouse-move listener, which also pauses the
            // scroll timer.
            UnregisterCallback<MouseCaptureEvent>(MouseCaptureEventCallback);
            UnregisterCallback<MouseCaptureOutEvent>(MouseCaptureOutEventCallback);
            movingWindowTotalDelta = Vector2.zero;
            hudContainer.style.display = DisplayStyle.None;
            GetGraphEditor().GetEditorWindow().GetToolbarRightGroup().SetEnabled(true);
            SetMouseCaptureTarget(null);

            dragReferencesExecuting = false;
        }

        /// <summary>
        /// 设置鼠标捕获目标
        /// </summary>
        /// <param name="target">鼠标捕获目标</param>
        private void SetMouseCaptureTarget(VisualElement target)
        {
            // The trickle-down mouse-move listener is moved from the old target to the new one.
            // The scroll timer pauses on detach and is resumed, or created on first use, on
            // attach, so a null target leaves it paused.
            if (mouseCaptureTarget != null)
            {
                mouseCaptureTarget.UnregisterCallback<MouseMoveEvent>(MoveWindowEventCallback, TrickleDown.TrickleDown);

                if (mouseMoveScheduledItem != null)
                {
                    mouseMoveScheduledItem.Pause();
                }
            }

            mouseCaptureTarget = target;
            if (mouseCaptureTarget != null)
            {
                mouseCaptureTarget.RegisterCallback<MouseMoveEvent>(MoveWindowEventCallback, TrickleDown.TrickleDown);
                if (mouseMoveScheduledItem != null)
                {
                    mouseMoveScheduledItem.Resume();
                }
                else
                {
                    mouseMoveScheduledItem = schedule.Execute(MouseMoveUpdateCallback)
                        .Until(() => false);
                }
            }
        }

        /// <summary>
        /// 基于计时器更新鼠标移动更新回调
        /// </summary>
        private void MouseMoveUpdateCallback(TimerState timerState)
        {
            // movingWindowTotalDelta has a length of at most 1 and is multiplied by the
            // millisecond deltaTime. Full-strength scrolling to the right for a 16 ms tick
            // therefore moves the offset 16 content units. While the graph is playing, scrolling
            // passes false to SetUserSettingsValue, and any framing animation is paused.
            if (movingWindowTotalDelta.sqrMagnitude > 0f)
            {
                Vector2 totalTranslation = movingWindowTotalDelta * timerState.deltaTime;
                SetViewOffset(GetViewOffset() + totalTranslation);

                if (GetGraphEditor().GetNodeGraph().PlayState != PlayState.Stopped)
                {
                    GetGraphEditor().SetUserSettingsValue(false);
                }

                focusingScheduledItem?.Pause();
            }
        }

        /// <summary>
        /// 鼠标捕获事件回调
        /// </summary>
        private void MouseCaptureEventCallback(MouseCaptureEvent evnt)
        {
            // The listener follows the new captor, whose mouse moves drive edge scrolling from now
            // on.
            SetMouseCaptureTarget(evnt.target as VisualElement);
        }

        /// <summary>
        /// 鼠标捕获丢失事件回调
        /// </summary>
        private void MouseCaptureOutEventCallback(MouseCaptureOutEvent evnt)
        {
            // With capture lost, no element is listened to and the scroll speed is zeroed, so the
            // timer stops moving the view.
            SetMouseCaptureTarget(null);
            movingWindowTotalDelta = Vector2.zero;
        }

        /// 移动窗口事件回调
        private void MoveWindowEventCallback(IMouseEvent evnt)
        {
            var eventBase = evnt as EventBase;
            VisualElement visualElement = eventBase.currentTarget as VisualElement;
            // The pointer is converted to this view's coordinates. Inside a 20-pixel band at an
            // edge, the scroll vector points outward by how deep the pointer is in that band. For
            // example, with a width of 800 and x at 795 the x step is 795 − 780 = 15, later
            // clamped to a length of 1.
            Vector2 localMousePosition = visualElement.ChangeCoordinatesTo(this, evnt.localMousePosition);
            Vector2 totalTranslation = Vector2.zero;
            float epSilon = 20f;
            bool inside = true;
            if (localMousePosition.x <= epSilon)
            {
                totalTranslation.x = localMousePosition.x - epSilon;
                inside = false;
            }
            else if (localMousePosition.x >= layout.width - epSilon)
            {
                totalTranslation.x = localMousePosition.x - (layout.width - epSilon);
                inside = false;
            }

            if (localMousePosition.y <= epSilon)
            {
                totalTranslation.y = localMousePosition.y - epSilon;
                inside = false;
            }
            else if (localMousePosition.y >= layout.height - epSilon)
            {
                totalTranslation.y = localMousePosition.y - (layout.height - epSilon);
                inside = false;
            }

            // A one-way latch: scrolling is enabled only after the pointer has been inside the
            // inner area once since BeginEdgeScroll, so a drag that enters across an edge does not
            // scroll at once. The HUD appears when the latch closes.
            if (!dragOutOfBoundsCalc)
            {
                dragOutOfBoundsCalc = inside;
                if (dragOutOfBoundsCalc)
                {
                    hudContainer.style.display = DisplayStyle.Flex;
                }
            }

            if (dragOutOfBoundsCalc)
            {
                // The length is clamped to 1, so deeper positions past the band do not scroll
                // faster than full speed.
                movingWindowTotalDelta = Vector2.ClampMagnitude(totalTranslation, 1f);
            }
            else
            {
                movingWindowTotalDelta = Vector2.zero;
            }
        }
        #endregion

        #region 选择管理
        /// <summary>
        /// 通知选择变化
        /// </summary>
        private void NotifySelectionChanged()
        {
            // Any selection change cancels a move in progress by emptying its dictionaries before
            // listeners are told.
            if (IsNodesMoving)
            {
                ResetDragState();
            }
            onSelectionChanged?.Invoke();
        }

        /// <summary>
        /// 选中全部未选中的节点
        /// </summary>
        internal void RemoveStaleNodes()
        {
            // Adds every registered node not yet selected to the selection, then raises one change
            // event.
            foreach (var pair in nodeContainerDict)
            {
                if (!selectedNodeIds.Contains(pair.Key))
                {
                    SetSelection(pair.Key, pair.Value, true);
                }
            }
            NotifySelectionChanged();
        }

        /// <summary>
        /// 选中的节点id
        /// </summary>
        public IEnumerable<long> GetSelectedNodeIds()
        {
            // Returns the live list, so callers see later selection changes and should not change
            // the selection while enumerating it.
            return selectedNodeIds;
        }

        /// <summary>
        /// 选中的节点数量
        /// </summary>
        public int GetSelectedNodeCount()
        {
            return selectedNodeIds.Count;
        }

        /// <summary>
        /// 按序号获取选中的节点id
        /// </summary>
        public long GetSelectedNodeIdAt(int index)
        {
            // Indexes the selection list directly, so an index out of range throws.
            return selectedNodeIds[index];
        }

        /// <summary>
        /// 缩放修饰键
        /// </summary>
        internal static EventModifiers GetZoomModifier()
        {
            // Command is the zoom modifier on the macOS editor and player, and Control on every
            // other platform.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                return EventModifiers.Command;
            }
            return EventModifiers.Control;
        }

        /// 添加选择变化事件处理
        public void AddSelectionChangedHandler(Action action)
        {
            onSelectionChanged += action;
        }

        /// 移除选择变化事件处理
        public void RemoveSelectionChangedHandler(Action action)
        {
            onSelectionChanged -= action;
        }

        /// <summary>
        /// 清除选中节点
        /// </summary>
        private void ClearSelection()
        {
            // Clears each editor's Selected flag where a view still exists, then empties the list.
            // No event is raised here; ClearSelectionAndNotify adds that.
            foreach (var id in selectedNodeIds)
            {
                if (TryGetNodeView(id, out var node))
                {
                    node.GetEditor().Selected = false;
                }
            }
            selectedNodeIds.Clear();
        }

        /// <summary>
        /// 清除选中节点并通知
        /// </summary>
        public void ClearSelectionAndNotify()
        {
            ClearSelection();
            NotifySelectionChanged();
        }

        /// <summary>
        /// 节点是否选中
        /// </summary>
        public bool IsNodeSelected(long id)
        {
            return selectedNodeIds.Contains(id);
        }

        /// <summary>
        /// 与矩形相交的节点
        /// </summary>
        internal IEnumerable<NodeElement> GetNodesInRect(Rect rect)
        {
            // A lazy iterator: each enumeration re-tests every node's content rectangle against
            // the given rectangle.
            foreach (var pair in nodeContainerDict)
            {
                if (rect.Overlaps(pair.Value.GetContentRect()))
                {
                    yield return pair.Value;
                }
            }
        }

        /// <summary>
        /// 与矩形相交的节点id
        /// </summary>
        public IEnumerable<long> GetNodeIdsInRect(Rect rect)
        {
            foreach (var pair in nodeContainerDict)
            {
                if (rect.Overlaps(pair.Value.GetContentRect()))
                {
                    yield return pair.Key;
                }
            }
        }

        /// <summary>
        /// 框选节点
        /// </summary>
        /// <param name="rect">框选矩形</param>
        /// <param name="subtract">从选择中移除</param>
        /// <param name="additive">追加到选择</param>
        public void SelectNodesInRect(Rect rect, bool subtract, bool additive)
        {
            // ids is lazy, so each Contains call below enumerates all nodes again. Without
            // subtract or additive, selected ids outside the rectangle are first dropped, giving a
            // replace. Subtract then removes the ids in the rectangle; otherwise they are added
            // without duplicates. One event follows at the end.
            var ids = GetNodeIdsInRect(rect);
            if (!subtract && !additive)
            {
                for (int i = selectedNodeIds.Count - 1; i >= 0; i--)
                {
                    long id = selectedNodeIds[i];
                    if (!ids.Contains(id))
                    {
                        selectedNodeIds.RemoveAt(i);
                        if (TryGetNodeView(id, out var node))
                        {
                            node.GetEditor().Selected = false;
                        }
                    }
                }
            }

            foreach (var id in ids)
            {
                if (subtract)
                {
                    if (selectedNodeIds.Remove(id))
                    {
                        if (TryGetNodeView(id, out var node))
                        {
                            node.GetEditor().Selected = false;
                        }
                    }
                }
                else
                {
                    if (!selectedNodeIds.Contains(id))
                    {
                        selectedNodeIds.Add(id);
                        if (TryGetNodeView(id, out var node))
                        {
                            node.GetEditor().Selected = true;
                        }
                    }
                }
            }
            NotifySelectionChanged();
        }

        /// <summary>
        /// 按id选中节点
        /// </summary>
        public void SetNodeSelected(long id, bool toggle)
        {
            // An id with no registered view is ignored and raises no event.
            if (TryGetNodeView(id, out var node))
            {
                ToggleNodeSelection(node, toggle);
            }
        }

        /// <summary>
        /// 设置节点选中状态
        /// </summary>
        private void SetSelection(long id, NodeElement node, bool selected)
        {
            // The list never holds an id twice. The editor's Selected flag is set even when the
            // list did not change, and callers raise the change event themselves.
            if (selected)
            {
                if (!selectedNodeIds.Contains(id))
                {
                    selectedNodeIds.Add(id);
                }
            }
            else
            {
                selectedNodeIds.Remove(id);
            }
            node.GetEditor().Selected = selected;
        }

        /// <summary>
        /// 点击选中节点
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="toggle">切换选中状态</param>
        internal void ToggleNodeSelection(NodeElement node, bool toggle)
        {
            // Toggle flips this node's selection. A plain click on an unselected node replaces the
            // selection with it. A plain click on a node already selected keeps the whole current
            // selection. An event is raised in every case.
            long id = node.GetBoundProperty().Id;
            if (toggle)
            {
                if (selectedNodeIds.Contains(id))
                {
                    SetSelection(id, node, false);
                }
                else
                {
                    SetSelection(id, node, true);
                }
            }
            else if (!selectedNodeIds.Contains(id))
            {
                ClearSelection();
                SetSelection(id, node, true);
            }
            NotifySelectionChanged();
        }

        /// <summary>
        /// 按id获取节点视图
        /// </summary>
        internal bool TryGetNodeView(long id, out NodeElement node)
        {
            return nodeContainerDict.TryGetValue(id, out node);
        }

        /// <summary>
        /// 获取节点层容器
        /// </summary>
        internal VisualElement GetLayerElement(NodeLayer layer)
        {
            // NodeLayer.Normal maps to the node layer and Group to the group layer; any other
            // value returns null.
            switch (layer)
            {
                case NodeLayer.Normal:
                    return nodeContainer;
                case NodeLayer.Group:
                    return groupContainer;
            }
            return null;
        }
        #endregion

        #region 视图重置
        /// 移除全部节点视图
        private void RemoveAllNodeViews()
        {
            // Each view is taken out of the visual tree and the id map is cleared; highlight ids
            // and port lists are left as they are.
            foreach (var node in nodeContainerDict.Values)
            {
                node.RemoveFromHierarchy();
            }

            nodeContainerDict.Clear();
        }

        /// <summary>
        /// 重置窗口
        /// </summary>
        public void ResetView()
        {
            // Clears the tips label, drops all node views and empties the selection list without
            // raising a selection event.
            labelTips.text = StringTable.GetString0();
            RemoveAllNodeViews();
            selectedNodeIds.Clear();
        }

        /// <summary>
        /// 根据图表来源填充视图
        /// </summary>
        /// <param name="source">图表来源</param>
        internal void PopulateFromGraph(IComponentSource source)
        {
            // After the reset, the cache key is cleared and is replaced by source.Target only when
            // the graph property exists. A cached transform is restored. Otherwise the view starts
            // at the origin at scale 1 with resetPositionPending set, so the first pan-limit
            // change centres it on the content. The position is written straight to the transform,
            // bypassing clamping and saving.
            SerializedProperty property = source.GetGraphObject().ReferenceProperty;
            ResetView();
            transformKey = InstanceReference.Empty;
            if (property != null)
            {
                transformKey = source.Target;
                var nodeGraph = property.managedReferenceValue as NodeGraph;
                // A null managed reference gives a null type, which is passed on to the menu-info
                // and icon lookups.
                var type = nodeGraph?.GetType();
                var menuInfo = TypeMenuInfo.Get(type);
                imageTips.image = MemberIcons.IconForMember(type);
                labelTips.text = menuInfo.DisplayName;
                if (ScriptableSingleton<TransformCache>.instance.TryGetTransform(transformKey, out var state))
                {
                    GetViewTransform().position = state.Position;
                    SetScale(state.Scale);
                }
                else
                {
                    resetPositionPending = true;
                    GetViewTransform().position = Vector3.zero;
                    SetScale(Vector3.one);
                }
            }
        }
        #endregion

        #region 视图变换
        /// 添加布局变化事件处理
        internal void AddLayoutChangedHandler(Action action)
        {
            onLayoutChanged += action;
        }

        /// 移除布局变化事件处理
        internal void RemoveLayoutChangedHandler(Action action)
        {
            onLayoutChanged -= action;
        }

        /// <summary>
        /// 刷新网格布局
        /// </summary>
        internal void RefreshLayout()
        {
            // The grid receives the horizontal zoom and the visible content rectangle, then layout
            // listeners such as overlays are told.
            gridBackground.SetZoomScale(GetScale().x);
            gridBackground.SetViewRect(LocalToContent(this, new Rect(Vector2.zero, layout.size)));
            onLayoutChanged?.Invoke();
        }

        /// <summary>
        /// 内容变换
        /// </summary>
        public ITransform GetViewTransform()
        {
            return maskContainer.transform;
        }

        /// 添加变换变化事件处理
        public void AddTransformChangedHandler(Action action)
        {
            onTransformChanged += action;
        }

        /// 移除变换变化事件处理
        public void RemoveTransformChangedHandler(Action action)
        {
            onTransformChanged -= action;
        }

        /// 添加缩放变化事件处理
        public void AddScaleChangedHandler(Action action)
        {
            onScaleChanged += action;
        }

        /// 移除缩放变化事件处理
        public void RemoveScaleChangedHandler(Action action)
        {
            onScaleChanged -= action;
        }

        /// <summary>
        /// 内容位置
        /// </summary>
        public Vector3 GetPosition()
        {
            return GetViewTransform().position;
        }

        /// 赋值位置
        public void SetPosition(Vector3 position)
        {
            // The position is rounded to whole pixels. Only an actual change refreshes the grid,
            // raises the transform event and saves to the cache, so repeated equal writes cost
            // nothing.
            Vector3 rounded = position;
            rounded.x = Mathf.Round(rounded.x);
            rounded.y = Mathf.Round(rounded.y);
            rounded.z = Mathf.Round(rounded.z);
            if (GetViewTransform().position != rounded)
            {
                GetViewTransform().position = rounded;
                RefreshLayout();
                onTransformChanged?.Invoke();
                SaveTransform();
            }
        }

        /// 保存视图变换
        private void SaveTransform()
        {
            // When no state exists for the current key, a new one is created and registered first.
            // The current position and scale are then stored on it.
            if (!ScriptableSingleton<TransformCache>.instance.TryGetTransform(transformKey, out var state))
            {
                state = new TransformState();
                ScriptableSingleton<TransformCache>.instance.SetTransform(transformKey, state);
            }
            state.Position = GetViewTransform().position;
            state.Scale = GetViewTransform().scale;
        }

        /// <summary>
        /// 限制位置在可活动边界内
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector3 ClampPosition(Vector3 position)
        {
            // The pan limit is in content units, so it is scaled into pixels and its far edge is
            // pulled in by the view size. Since position is the negative of the top-left pixel, x
            // is clamped between −xMax and −xMin. For example, at scale 1 a limit of −800 to 1200
            // with a width of 800 keeps position.x between −400 and 800.
            Rect value = boundingBoxMovementLimit;
            value.min = Vector2.Scale(value.min, GetScale());
            value.max = Vector2.Scale(value.max, GetScale());
            value.max -= layout.size;
            position.x = Mathf.Clamp(position.x, -value.xMax, -value.xMin);
            position.y = Mathf.Clamp(position.y, -value.yMax, -value.yMin);
            return position;
        }

        /// <summary>
        /// 限制矩形在内容范围内
        /// </summary>
        public static RectInt ClampRect(RectInt rect)
        {
            // Shifts the rectangle, keeping its size, so it lies inside ContentLimits: x stays
            // between −5000 and 5000 minus the width.
            rect.x = Mathf.Clamp(rect.x, (int)ContentLimits.xMin, (int)ContentLimits.xMax - rect.width);
            rect.y = Mathf.Clamp(rect.y, (int)ContentLimits.yMin, (int)ContentLimits.yMax - rect.height);
            return rect;
        }

        /// <summary>
        /// 内容缩放
        /// </summary>
        public Vector3 GetScale()
        {
            return GetViewTransform().scale;
        }

        /// 赋值缩放
        public void SetScale(Vector3 scale)
        {
            // Only a changed scale refreshes the grid, raises the scale and transform events and
            // saves the new transform.
            if (GetViewTransform().scale != scale)
            {
                GetViewTransform().scale = scale;
                RefreshLayout();
                onScaleChanged?.Invoke();
                onTransformChanged?.Invoke();
                SaveTransform();
            }
        }

        /// <summary>
        /// 视图偏移
        /// </summary>
        public Vector2 GetViewOffset()
        {
            // The offset is −position ÷ scale. For example, a position of (−200,−100) at scale 0.5
            // gives an offset of (400,200), the content point at the top-left corner.
            return OffsetFromPosition(GetPosition());
        }

        /// <summary>
        /// 设置视图偏移
        /// </summary>
        public void SetViewOffset(Vector2 offset)
        {
            // The offset is turned back into a pixel position, clamped to the pan limit and
            // applied, so every offset-based move respects the limit.
            SetPosition(ClampPosition(PositionFromOffset(offset)));
        }

        /// <summary>
        /// 视图中心
        /// </summary>
        public Vector2 GetViewCenter()
        {
            // The view's own centre converted into content space, used as the pivot for centred
            // zoom.
            return LocalToContent(this, layout.center);
        }

        /// 由内容位置计算视图偏移
        private Vector2 OffsetFromPosition(Vector2 position)
        {
            Vector3 scale = GetScale();
            return -Vector3.Scale(position, new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z));
        }

        /// 由视图偏移计算内容位置
        private Vector2 PositionFromOffset(Vector2 offset)
        {
            Vector3 scale = GetScale();
            return -Vector3.Scale(offset, scale);
        }

        /// <summary>
        /// 内容坐标转换到目标元素
        /// </summary>
        /// <param name="to">到目标元素</param>
        /// <param name="position">位置</param>
        /// <returns>位置</returns>
        public Vector2 ContentToLocal(VisualElement to, Vector2 position)
        {
            // These converters skip the conversion when the element is maskContainer itself, since
            // content space is maskContainer's local space.
            if (maskContainer != to)
            {
                position = maskContainer.ChangeCoordinatesTo(to, position);
            }
            return position;
        }

        /// <summary>
        /// 内容矩形转换到目标元素
        /// </summary>
        /// <param name="to">到目标元素</param>
        /// <param name="rect">矩形值</param>
        /// <returns>矩形值</returns>
        public Rect ContentToLocal(VisualElement to, Rect rect)
        {
            if (maskContainer != to)
            {
                rect = maskContainer.ChangeCoordinatesTo(to, rect);
            }
            return rect;
        }

        /// <summary>
        /// 元素坐标转换到内容空间
        /// </summary>
        /// <param name="from">来源元素</param>
        /// <param name="position">位置</param>
        /// <returns>位置</returns>
        public Vector2 LocalToContent(VisualElement from, Vector2 position)
        {
            if (maskContainer != from)
            {
                position = from.ChangeCoordinatesTo(maskContainer, position);
            }
            return position;
        }

        /// <summary>
        /// 元素矩形转换到内容空间
        /// </summary>
        /// <param name="from">来源元素</param>
        /// <param name="rect">矩形值</param>
        /// <returns>矩形值</returns>
        public Rect LocalToContent(VisualElement from, Rect rect)
        {
            if (maskContainer != from)
            {
                rect = from.ChangeCoordinatesTo(maskContainer, rect);
            }
            return rect;
        }

        /// <summary>
        /// 将世界坐标转换为内容空间
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Vector2 WorldToContent(Vector2 point)
        {
            // World-space points, such as drop positions, are mapped through maskContainer's full
            // transform into content coordinates.
            return maskContainer.WorldToLocal(point);
        }

        /// <summary>
        /// 将世界矩形转换为内容空间
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public Rect WorldToContent(Rect rect)
        {
            return maskContainer.WorldToLocal(rect);
        }

        /// <summary>
        /// 将内容矩形转换为世界空间
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public Rect ContentToWorld(Rect rect)
        {
            return maskContainer.LocalToWorld(rect);
        }

        /// 应用平移
        private void ApplyPanTranslation(Vector2 delta)
        {
            // Pixel deltas are divided by the scale to get content units. For example, a 10-pixel
            // drag at scale 0.5 changes the offset by 20. Panning during play passes false to
            // SetUserSettingsValue and pauses any framing animation.
            Vector3 scale = GetScale();
            delta = Vector2.Scale(delta, new Vector2(1f / scale.x, 1f / scale.y));
            SetViewOffset(GetViewOffset() + delta);
            if (GetGraphEditor().GetNodeGraph().PlayState != PlayState.Stopped)
            {
                GetGraphEditor().SetUserSettingsValue(false);
            }
            focusingScheduledItem?.Pause();
        }

        /// 可容纳全部内容的缩放
        private float GetFitScale()
        {
            // The largest scale up to 1 at which the content bounds plus 100 units on each side
            // fit the view. For example, an 800×600 view with 1000×400 bounds gives 1200×600
            // padded, so the scale is min(0.667, 1, 1) = 0.667.
            Vector2 size = layout.size;
            Rect content = BoundingBoxPadding.Add(boundingBox);
            Vector2 contentSize = content.size;
            float scale = 1f;
            scale = Mathf.Min(size.x / contentSize.x, scale);
            scale = Mathf.Min(size.y / contentSize.y, scale);
            return scale;
        }

        /// 限制缩放倍率
        private float ClampZoom(float zoom)
        {
            // The lower bound is the smaller of the fit scale and 0.3, so large content can still
            // be zoomed out until it fits. The upper bound is 2. A fit scale of 0.1 allows 0.1 to
            // 2, and a fit scale of 0.8 allows 0.3 to 2.
            return Mathf.Clamp(zoom, Mathf.Min(GetFitScale(), MinZoom), MaxZoom);
        }

        /// 限制缩放
        private Vector3 ClampScale(Vector3 scale)
        {
            // Only the x component is clamped and used for both axes, with z set to 1, so the zoom
            // stays uniform.
            float zoom = ClampZoom(scale.x);
            return new Vector3(zoom, zoom, 1f);
        }

        /// <summary>
        /// 以某点为中心设置缩放
        /// </summary>
        /// <param name="point">位置</param>
        /// <param name="zoom">缩放倍率</param>
        internal void SetZoomAt(Vector2 point, float zoom)
        {
            // Keeps the content point fixed on screen, because its screen position is position +
            // point × scale. For example, with point x 100, scale 1 and position 0 the point is at
            // 100. The base is 0 + 100 = 100; after zooming to 2 the position becomes 100 − 200 =
            // −100, and −100 + 200 is still 100.
            zoom = ClampZoom(zoom);
            Vector3 position = GetPosition() - (Vector3)PositionFromOffset(point);
            SetScale(new Vector3(zoom, zoom, 1f));
            SetPosition(ClampPosition(position + (Vector3)PositionFromOffset(point)));
            UpdateMovementLimit();
            focusingScheduledItem?.Pause();
        }

        /// <summary>
        /// 以某点为中心增减缩放
        /// </summary>
        /// <param name="point">位置</param>
        /// <param name="increment">增幅</param>
        private void ApplyZoomDelta(Vector2 point, float increment)
        {
            float oldRate = GetScale().x;
            // The clamped target minus the current scale gives the step actually added, so the new
            // scale lands inside the limits. The pivot formula is the same as in SetZoomAt, and z
            // is left unchanged.
            float finalRate = ClampZoom(oldRate + increment) - oldRate;
            Vector3 oldPosition = GetPosition() - (Vector3)PositionFromOffset(point);
            SetScale(GetScale() + new Vector3(finalRate, finalRate, 0f));
            SetPosition(ClampPosition(oldPosition + (Vector3)PositionFromOffset(point)));
            UpdateMovementLimit();
            focusingScheduledItem?.Pause();
        }

        /// <summary>
        /// 以视图中心增减缩放
        /// </summary>
        /// <param name="increment">增幅</param>
        private void ApplyCenteredZoom(float increment)
        {
            // Uses the visible centre as the pivot, so shortcut zooms keep the middle of the view
            // fixed.
            ApplyZoomDelta(GetViewCenter(), increment);
        }
        #endregion

        /// <summary>
        /// 将全部内容保存为图像
        /// </summary>
        internal void CaptureImage()
        {
            // Every node's highlight is switched on during the capture and off afterwards, and the
            // bounds are recomputed immediately instead of waiting for the scheduled pass.
            foreach (var node in nodeContainerDict.Values)
            {
                node.GetHighlight().IsActive = true;
            }
            UpdateBoundingBox();

            // The capture area is the content bounds plus 100 units on each side, floored to whole
            // units. If either side exceeds the GPU's maximum texture size, an error is logged and
            // nothing is captured.
            Rect rect = new RectOffset(100, 100, 100, 100).Add(GetContentBounds());
            rect.x = Mathf.Floor(rect.x);
            rect.width = Mathf.Floor(rect.width);
            rect.y = Mathf.Floor(rect.y);
            rect.height = Mathf.Floor(rect.height);
            int maxTextureSize = SystemInfo.maxTextureSize;
            if (rect.width <= maxTextureSize && rect.height <= maxTextureSize)
            {
                // For the capture, the transform is reset to scale 1 with no rotation and the
                // padded top-left at the origin, so the capture rectangle starts at (0,0). Direct
                // assignment bypasses SetPosition and SetScale, so no events fire and nothing is
                // cached, and the old values are restored whether or not the capture succeeds.
                var viewTransform = GetViewTransform();
                Vector3 position = viewTransform.position;
                viewTransform.position = -rect.position;
                Quaternion rotation = viewTransform.rotation;
                viewTransform.rotation = Quaternion.identity;
                Vector3 scale = viewTransform.scale;
                viewTransform.scale = Vector3.one;
                rect.position = Vector2.zero;
                RefreshLayout();

                var capture = ScriptableSingleton<VisualElementCapture>.instance;
                if (capture.Capture(this, rect))
                {
                    var nodeGraph = graphEditor.GetNodeGraph();
                    // The save dialog opens in the directory used last, kept in a static field
                    // shared by every view. A cancelled dialog returns an empty path, so nothing
                    // is saved, and the captured image is released either way.
                    string path = EditorUtility.SaveFilePanel(StringTable.GetString174(), lastImageDirectory, nodeGraph.Name, StringTable.GetString175());
                    if (!string.IsNullOrEmpty(path))
                    {
                        lastImageDirectory = Path.GetDirectoryName(path);
                        capture.SaveImage(path, true);
                    }
                    capture.DestroyImage();
                }

                viewTransform.position = position;
                viewTransform.rotation = rotation;
                viewTransform.scale = scale;
                RefreshLayout();
            }
            else
            {
                Debug.LogError(StringTable.GetString176());
            }

            foreach (var node in nodeContainerDict.Values)
            {
                node.GetHighlight().IsActive = false;
            }
            UpdateBoundingBox();
        }

        /// 内容边界更新回调
        private void BoundingBoxUpdateCallback()
        {
            // Adapts the scheduler callback to UpdateBoundingBox, discarding its changed flag.
            UpdateBoundingBox();
        }

        /// 鼠标按下事件回调
        private void MouseDownEventCallback(MouseDownEvent evnt)
        {
            // Any mouse press on the canvas while the graph is playing passes false to
            // SetUserSettingsValue.
            if (graphEditor.GetNodeGraph().PlayState != PlayState.Stopped)
            {
                graphEditor.SetUserSettingsValue(false);
            }
        }

        /// 移动按键是否已全部松开
        private bool MoveKeysReleased() => moveKeys == MoveKeys.None;

        /// <summary>
        /// 按连线筛选端口字段
        /// </summary>
        internal class PortFieldFilter : IPortFieldListener
        {
            /// <summary>
            /// 连线标识符
            /// </summary>
            private long wireId;
            /// <summary>
            /// 端口类型
            /// </summary>
            private PortType portType;
            /// <summary>
            /// 端口检查处理
            /// </summary>
            private Action<PortField> portCheckHandler;

            /// <summary>
            /// 构造器
            /// </summary>
            /// <param name="wireId">连线id</param>
            /// <param name="portType">端口类型</param>
            /// <param name="portCheckHandler">端口检查处理器</param>
            public PortFieldFilter(long wireId, PortType portType, Action<PortField> portCheckHandler)
            {
                // Stores which wire and which side of a port to look for, and the action to run
                // for each matching port.
                this.wireId = wireId;
                this.portType = portType;
                this.portCheckHandler = portCheckHandler;
            }

            /// <summary>
            /// 端口包含连线时执行处理
            /// </summary>
            /// <param name="portField">端口字段</param>
            public bool HandlePortField(PortField portField)
            {
                // A port matches when its connected wires on the stored side include the wire id.
                // The handler then runs and true is returned; otherwise false.
                if (portField.PortConnector.GetConnectedWireIds(portType).Contains(wireId))
                {
                    portCheckHandler(portField);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 端口字段监听器
        /// </summary>
        internal interface IPortFieldListener
        {
            /// <summary>
            /// Listeners added through AddPortFieldListener receive each port passed to
            /// NotifyPortAdded. The returned flag reports whether the port matched.
            /// </summary>
            bool HandlePortField(PortField portField);
        }
    }
}
