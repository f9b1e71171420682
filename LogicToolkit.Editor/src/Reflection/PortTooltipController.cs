/*
 * Draws and drives one wire between an output port field and an input port field in the graph
 * editor, using a wire view that it owns. It moves the wire's ends whenever either port's layout
 * changes. When one end is missing, it draws a 50-unit stub with a warning icon. A hover tooltip
 * switches between alt-click disconnect and action-click reroute insertion. It also builds a
 * context menu that jumps to the nodes at either end. As an IPortPositionProvider, it lets a port
 * drag be dropped onto the wire to insert a reroute node. Instances come from CreateFor, which
 * runs Initialize, and BindNode then ties them to a serialized wire; panel attach and detach start
 * and stop the graph play-state subscription.
 */
using System;
using System.Collections.Generic;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
	internal class PortTooltipController : IPortPositionProvider
	{
		/// <summary>
		/// The wire view this controller owns. Every event handler is registered on it, and the
		/// reroute marker, the disconnected icon and any preview wire are added to it as children.
		/// DragWire exposes it.
		/// </summary>
		private WireView _connectItem;
		private OverlayLayer _nodeOverlay;
		/// <summary>
		/// The tooltip is added to the graph view hierarchy whenever the mode is Disconnect,
		/// DisconnectCandiate or Reroute. The reroute marker below is added only in Reroute mode.
		/// </summary>
		private ImageLabelElement _tooltip;
		private VisualElement _rerouteTooltip;
		/// <summary>
		/// Reroute registry entry for the port value type, or null when no entry exists. While it
		/// is null, action-click reroute, the menu's reroute entry and drops onto the wire (CanDrop
		/// returns false) are all unavailable.
		/// </summary>
		private RerouteNodeRegistry _selectedTypeInfo;
		private PortField _inputPortField;
		private PortField _outputPortField;
		/// <summary>
		/// Last mouse position in the wire view's coordinates. The geometry and transform callbacks
		/// reuse it to reposition the tooltip without a mouse event.
		/// </summary>
		private Vector2 _mouseTipPos;
		/// <summary>
		/// Tooltip state shared by the mouse, key, drag and highlight handlers. DisconnectCandiate
		/// and Ignore are set from outside the modifier logic and persist until a handler resets
		/// them.
		/// </summary>
		private TooltipMode _tooltipMode;
		private GraphEditor _graphEditor;
		private NodeGraph _graph;
		private PlayState _playState;
		private Wire _wire;
		/// <summary>
		/// The layout and transform callbacks are bound once, so the add and remove calls always
		/// pass the same delegate instances.
		/// </summary>
		private readonly Action _inputLayoutCallback;
		private readonly Action _outputLayoutCallback;
		private readonly Action _transformChangedCallback;

		/// <summary>
		/// Modifier keys last seen while the pointer was over the wire. EndConnectHighlight replays
		/// them to restore the correct mode.
		/// </summary>
		private bool _altKeyPressedWhileContainsMouse;
		private bool _actionKeyPressedWhileContainsMouse;

		/// <summary>
		/// Color fade state: one reusable scheduled item, the elapsed milliseconds, and the start
		/// and end colors.
		/// </summary>
		private IVisualElementScheduledItem _flashColorAction;
		private long _flashColorElapsedTime;
		private Color _fadeFromColor;
		private Color _fadeToColor;

		/// <summary>
		/// Listeners registered with the graph view in BindNode. They call OnInputPortFieldFound or
		/// OnOutputPortFieldFound when a port field carrying this wire's id shows up later.
		/// </summary>
		private GraphView.PortFieldFilter _inputPortFilter;
		private GraphView.PortFieldFilter _outputPortFilter;

		/// <summary>
		/// Icon shown while one end is unbound. It is centered on the stub end that the layout
		/// methods place 50 units away from the known port.
		/// </summary>
		private Image _disconnectedIcon;
		private Vector2 _disconnectedIconPos;

		/// <summary>
		/// Drag-over state. _candidates holds other wire controllers highlighted during the drag.
		/// _previewWire is a temporary controller that draws the prospective connection.
		/// _previewPortType names the preview end that follows the pointer.
		/// </summary>
		private HashSet<PortTooltipController> _candidates;
		private PortTooltipController _previewWire;
		private PortType _previewPortType;

		#region port field

		internal PortField InputPortField => _inputPortField;
		public PortConnector InputPortConnector => _inputPortField?.PortConnector;

		internal PortField OutputPortField => _outputPortField;
		public PortConnector OutputPortConnector => _outputPortField?.PortConnector;

		#endregion port field

		internal WireView DragWire => _connectItem;

		internal OverlayLayer NodeOverlay => _nodeOverlay;

		protected NodeGraph CurrentGraph => _graph;

		public Wire CurrentWire => _wire;

		public string StyleClass { get; private set; }

		public GraphEditor EditorGraph => _graphEditor;

		public long ManagedReferenceId { get; private set; }
		public SerializedProperty NodeProperty { get; private set; }

		public Type PortValueType { get; private set; }

		/// <summary>
		/// Null whenever the value type has no reroute registry entry.
		/// </summary>
		public Type DeclaredValueType => _selectedTypeInfo?.NodeType;

		/// <summary>
		/// Only builds the views and hooks events. The graph editor is assigned later in
		/// Initialize, which CreateFor calls right after construction.
		/// </summary>
		public PortTooltipController()
		{
			_connectItem = new WireView(this);
			_connectItem.portTarget = this;

			// The mouse move and key handlers are not registered here. DisconnectPort_MouseEnter
			// adds them on entry and DisconnectPort_RemoveHelper removes them.
			_connectItem.RegisterCallback<MouseEnterEvent>(
				DisconnectPort_MouseEnter, TrickleDown.NoTrickleDown);
			_connectItem.RegisterCallback<MouseLeaveEvent>(
				DisconnectPort_MouseLeave, TrickleDown.NoTrickleDown);
			_connectItem.RegisterCallback<MouseDownEvent>(
				DisconnectPort_MouseDown, TrickleDown.NoTrickleDown);

			// These drag handlers hide the tooltip while something is dragged over the wire,
			// unless this wire is a highlighted candidate.
			_connectItem.RegisterCallback<DragEnterEvent>(
				DisconnectPort_DragEnter, TrickleDown.NoTrickleDown);
			_connectItem.RegisterCallback<DragLeaveEvent>(
				DisconnectPort_DragLeave, TrickleDown.NoTrickleDown);
			_connectItem.RegisterCallback<DragExitedEvent>(
				DisconnectPort_DragExited, TrickleDown.NoTrickleDown);

			// Attach re-syncs the graph, the wire and the view. Detach releases the port fields
			// and the graph subscription.
			_connectItem.RegisterCallback<AttachToPanelEvent>(
				Connector_AttachToPanel, TrickleDown.NoTrickleDown);

			_connectItem.RegisterCallback<DetachFromPanelEvent>(
				Connector_DetachFromPanel, TrickleDown.NoTrickleDown);

			_connectItem.AddManipulator(new ContextualMenuManipulator(ConnetorEditor_OnContextualMenuPopulate));

			// Leaving or entering play mode re-runs the same graph, wire and view sync as panel
			// attach.
			_connectItem.AddManipulator(new PlayModeListener(GameObjectPlayStateChanged));

			_nodeOverlay = new OverlayLayer(this);

			_tooltip = new ImageLabelElement();
			// Both tooltip elements are centered using resolvedStyle sizes, so they are
			// repositioned again once their geometry is known.
			_tooltip.RegisterCallback<GeometryChangedEvent>(
				DisconnectPort_GeometryChanged, TrickleDown.NoTrickleDown);

			_rerouteTooltip = new VisualElement();
			_rerouteTooltip.AddToClassList(StringTable.GetString596());
			_rerouteTooltip.RegisterCallback<GeometryChangedEvent>(
				DisconnectPort_GeometryChanged, TrickleDown.NoTrickleDown);

			_inputLayoutCallback = InputPortField_LayoutChanged;
			_outputLayoutCallback = OutputPortField_LayoutChanged;
			_transformChangedCallback = GridBackground_GeometryChanged;
		}

		/// <summary>
		/// Recomputes the mode from the modifier keys, but returns early while the mode is
		/// DisconnectCandiate or Ignore. Priority: editing not allowed gives None, then alt gives
		/// Disconnect, then action gives Reroute (only with registry info), else None. Holding alt
		/// and action together gives Disconnect.
		/// </summary>
		private void DisconnectPort_MouseEnter(bool altKey, bool actionKey)
		{
			_altKeyPressedWhileContainsMouse = altKey;
			_actionKeyPressedWhileContainsMouse = actionKey;

			if (_tooltipMode == TooltipMode.DisconnectCandiate
				|| _tooltipMode == TooltipMode.Ignore)
			{
				return;
			}
			if (!CanEditInPlayMode())
			{
				_tooltipMode = TooltipMode.None;
			}
			else if (altKey)
			{
				_tooltipMode = TooltipMode.Disconnect;
			}
			else if (actionKey && _selectedTypeInfo != null)
			{
				_tooltipMode = TooltipMode.Reroute;
			}
			else
				_tooltipMode = TooltipMode.None;
		}

		private void DisconnectPort_MouseEnter(MouseEnterEvent evt)
		{
			// Converts the pointer position from the event target into the wire view's space, the
			// space every later tooltip calculation starts from.
			_mouseTipPos = (evt.currentTarget as VisualElement).ChangeCoordinatesTo(_connectItem, evt.localMousePosition);

			_connectItem.RegisterCallback<MouseMoveEvent>(DisconnectPort_MouseMove, TrickleDown.NoTrickleDown);
			// Key handlers go on the panel's root so that pressing or releasing alt or action
			// updates the tooltip without the mouse moving.
			_connectItem.panel.visualTree.RegisterCallback<KeyDownEvent>(DisconnectPort_KeyDown, TrickleDown.NoTrickleDown);
			_connectItem.panel.visualTree.RegisterCallback<KeyUpEvent>(DisconnectPort_KeyUp, TrickleDown.NoTrickleDown);

			// If another element holds the mouse capture, such as an ongoing drag, the tooltip is
			// suppressed through Ignore. A candidate highlight is left untouched.
			if (PointerCaptureHelper.GetCapturingElement(_connectItem.panel, PointerId.mousePointerId) != null &&
				_tooltipMode != TooltipMode.DisconnectCandiate)
			{
				_tooltipMode = TooltipMode.Ignore;
			}

			// Ignore has to be set before this call, so the early return in the overload keeps it.
			DisconnectPort_MouseEnter(evt.altKey, evt.actionKey);
			DisconnectPort_NewTooltip();
		}

		void DisconnectPort_DragEnter(DragEnterEvent evt)
		{
			// Only a highlighted candidate keeps its tooltip during a drag. Every other wire hides
			// it.
			if (_tooltipMode != TooltipMode.DisconnectCandiate)
			{
				_tooltipMode = TooltipMode.Ignore;
				DisconnectPort_NewTooltip();
			}
		}

		void DisconnectPort_DragLeave(DragLeaveEvent evt)
		{
			if (_tooltipMode != TooltipMode.DisconnectCandiate)
			{
				// The mode is reset to None first because the overload returns early while the
				// mode is Ignore.
				_tooltipMode = TooltipMode.None;
				DisconnectPort_MouseEnter(evt.altKey, evt.actionKey);
			}
		}

		void DisconnectPort_DragExited(DragExitedEvent evt)
		{
			if (_tooltipMode != TooltipMode.DisconnectCandiate)
			{
				_tooltipMode = TooltipMode.None; DisconnectPort_MouseEnter(evt.altKey, evt.actionKey);
			}
		}

		/// <summary>
		/// Called by ConnectCandidates and OnDragEnter. Gives the hit area a red halo and locks the
		/// mode to DisconnectCandiate, which the modifier logic no longer overrides. Expects
		/// HitArea to be a ConnectorElement.
		/// </summary>
		public void BeginConnectHighlight()
		{
			var connectItem = _connectItem.HitArea as ConnectorElement;
			connectItem.HaloStartColorOverride = Color.red;
			connectItem.HaloEndColorOverride = Color.red;

			_tooltipMode = TooltipMode.DisconnectCandiate;
			DisconnectPort_NewTooltip();
		}

		public void EndConnectHighlight()
		{
			var connectItem = _connectItem.HitArea as ConnectorElement;
			// Assigning default clears the halo overrides.
			connectItem.HaloStartColorOverride = default;
			connectItem.HaloEndColorOverride = default;

			// The mode is set to None before the replay, because DisconnectCandiate would make the
			// modifier overload return early.
			_tooltipMode = TooltipMode.None;
			DisconnectPort_MouseEnter(_altKeyPressedWhileContainsMouse, _actionKeyPressedWhileContainsMouse);

			DisconnectPort_NewTooltip();
		}

		/// <summary>
		/// Shows or hides the tooltip to match the mode. In an active mode, the tooltip is placed
		/// in the graph view hierarchy and a transform handler keeps it in place while the view
		/// pans or zooms. In None or Ignore, both elements and the handler are removed.
		/// </summary>
		private void DisconnectPort_NewTooltip()
		{
			if (_tooltipMode != TooltipMode.None && _tooltipMode != TooltipMode.Ignore)
			{
				var gbEditor = _graphEditor.GetGraphView();
				gbEditor.hierarchy.Add(_tooltip);
				gbEditor.AddTransformChangedHandler(_transformChangedCallback);

				switch (_tooltipMode)
				{
					case TooltipMode.Disconnect:
					case TooltipMode.DisconnectCandiate:
						_tooltip.SetIcon(MemberIcons.IconForName(StringTable.GetString616()));
						_tooltip.SetLabel(StringTable.GetString0());

						_rerouteTooltip.RemoveFromHierarchy();
						break;
					case TooltipMode.Reroute:
						_tooltip.SetIcon(null);
						_tooltip.SetLabel(L10n.Tr(StringTable.GetString617()));

						// The reroute marker is tinted with the output port's color.
						_rerouteTooltip.style.unityBackgroundImageTintColor = OutputPortConnector.PortColor;
						_connectItem.Add(_rerouteTooltip);

						break;
				}
				// Places the tooltip at once. The geometry callback corrects it after its size
				// resolves.
				DisconnectPort_UpdateTooltipPos(_mouseTipPos);
			}
			else
			{
				var gbEditor = _graphEditor.GetGraphView();
				gbEditor.RemoveTransformChangedHandler(_transformChangedCallback);
				_rerouteTooltip.RemoveFromHierarchy();
				_tooltip.RemoveFromHierarchy();
			}
		}

		/// <summary>
		/// 及时更新一下
		/// </summary>
		void GridBackground_GeometryChanged()
		{
			// Runs through the graph view's transform-changed handler, and only repositions a
			// tooltip that is currently in a hierarchy.
			if (_tooltipMode != TooltipMode.None && _tooltip.parent != null)
			{
				DisconnectPort_UpdateTooltipPos(_mouseTipPos);
			}
		}

		void DisconnectPort_GeometryChanged(GeometryChangedEvent evt)
		{
			if (_tooltipMode != TooltipMode.None && _tooltip.parent != null)
			{
				DisconnectPort_UpdateTooltipPos(_mouseTipPos);
			}
		}

		/// <summary>
		/// A candidate's tooltip sits at the midpoint of the wire's two handles, converted from
		/// graph content space into the wire view. Other modes use the pointer mapped into
		/// connector space. The tooltip is centered horizontally and raised 16 above center: an
		/// 80x20 tooltip at anchor (200,100) gets left 160 and top 74.
		/// </summary>
		private void DisconnectPort_UpdateTooltipPos(Vector2 pos)
		{
			Vector2 tooltipPos;
			if (_tooltipMode == TooltipMode.DisconnectCandiate)
			{
				var graphEditor = EditorGraph.GetGraphView();
				pos = (_connectItem.StartHandle + _connectItem.EndHandle) / 2;
				pos = graphEditor.ContentToLocal(_connectItem, pos);
			}
			else
			{
				pos = _connectItem.ToConnectorSpace(pos);
			}

			tooltipPos = _connectItem.ChangeCoordinatesTo(_tooltip.parent, pos);
			_tooltip.style.left = tooltipPos.x - _tooltip.resolvedStyle.width / 2;
			_tooltip.style.top = tooltipPos.y - _tooltip.resolvedStyle.height / 2 - 16;

			if (_tooltipMode == TooltipMode.Reroute
				&& _rerouteTooltip.parent != null)
			{
				// The reroute marker is centered exactly on the anchor, with no upward offset.
				var reroutePos = _connectItem.ChangeCoordinatesTo(_rerouteTooltip.parent, pos);
				_rerouteTooltip.style.left = reroutePos.x - _rerouteTooltip.resolvedStyle.width / 2;
				_rerouteTooltip.style.top = reroutePos.y - _rerouteTooltip.resolvedStyle.height / 2;
			}
		}

		private void DisconnectPort_MouseMove(MouseMoveEvent evt)
		{
			// Every move event carries fresh modifier state, so the mode is recomputed on each
			// move as well as the position.
			_mouseTipPos = (evt.currentTarget as VisualElement).ChangeCoordinatesTo(
									_connectItem, evt.localMousePosition);

			DisconnectPort_MouseEnter(evt.altKey, evt.actionKey);

			if (_tooltipMode != TooltipMode.None && _tooltip.parent != null)
			{
				DisconnectPort_UpdateTooltipPos(_mouseTipPos);
			}
		}

		/// <summary>
		/// Key events arrive from the panel root for as long as the pointer stays over the wire.
		/// </summary>
		void DisconnectPort_KeyDown(IKeyboardEvent evt)
		{
			DisconnectPort_MouseEnter(evt.altKey, evt.actionKey);
			DisconnectPort_NewTooltip();
		}

		void DisconnectPort_KeyUp(IKeyboardEvent evt)
		{
			DisconnectPort_MouseEnter(evt.altKey, evt.actionKey);
			DisconnectPort_NewTooltip();
		}

		private void DisconnectPort_MouseLeave(MouseLeaveEvent evt)
		{
			// 假如是DisconnectCandiate则使用外部控制
			if (_tooltipMode == TooltipMode.Ignore)
			{
				_tooltipMode = TooltipMode.None;
			}

			// Besides hiding the tooltip, this removes the move and key handlers added on mouse
			// enter.
			DisconnectPort_RemoveHelper();
		}

		private void DisconnectPort_RemoveHelper()
		{
			// Passing false modifiers turns Disconnect and Reroute into None but leaves
			// DisconnectCandiate and Ignore unchanged.
			DisconnectPort_MouseEnter(false, false);
			DisconnectPort_NewTooltip();

			_connectItem.UnregisterCallback<MouseMoveEvent>(
				DisconnectPort_MouseMove, TrickleDown.NoTrickleDown);
			_connectItem.panel.visualTree.UnregisterCallback<KeyDownEvent>(
				DisconnectPort_KeyDown, TrickleDown.NoTrickleDown);
			_connectItem.panel.visualTree.UnregisterCallback<KeyUpEvent>(
				DisconnectPort_KeyUp, TrickleDown.NoTrickleDown);
		}

		void DisconnectPort_MouseDown(MouseDownEvent evt)
		{
			// Only a left-button press (button 0) acts, and only while editing is allowed.
			if (evt.button != 0
				|| !CanEditInPlayMode())
			{
				return;
			}

			if (evt.altKey)
			{
				DisconnectWire();
			}
			else if (evt.actionKey && _selectedTypeInfo != null)
			{
				// Conversion chain: event target local, then wire view local, then connector
				// space, then graph content. The last point is where the reroute node is centered.
				var scopedPos = (evt.currentTarget as VisualElement).ChangeCoordinatesTo(
						_connectItem, evt.localMousePosition);

				var pos = _connectItem.ToConnectorSpace(scopedPos);
				var graphEditor = _graphEditor.GetGraphView();
				var posOnGraphEditor = graphEditor.LocalToContent(_connectItem, pos);
				// Passing false makes the node go at the click point instead of a position derived
				// from the ports.
				CreateRerouteNodeAddRerouteHelper(posOnGraphEditor, false);
			}
		}

		private void Connector_AttachToPanel(AttachToPanelEvent evt)
		{
			UpdateGraph();
			UpdateWire();
			RefreshGraphView();
		}

		private void UnsubscribeFromGraph()
		{
			if (_graph != null)
			{
				NodeGraphEventRegistry.Unsubscribe(_graph, Graph_PlayStateChanged);
				_graph = null;
			}
		}

		/// <summary>
		/// Releases everything this controller registered, then leaves the graph editor's active
		/// wire editor set.
		/// </summary>
		void Connector_DetachFromPanel(DetachFromPanelEvent evt)
		{
			DisconnectPort_RemoveHelper();
			UnsubscribeFromGraph();
			RemoveWire();
			ReleaseInputPortField();
			ReleaseOutputPortField();

			_graphEditor.RemoveActiveWireEditor(this);
		}

		private void GameObjectPlayStateChanged(PlayModeStateChange state)
		{
			UpdateGraph();
			UpdateWire();
			RefreshGraphView();
		}

		/// <summary>
		/// Does nothing when the graph is unchanged. Caches the play state so that
		/// Graph_PlayStateChanged refreshes only on a real change.
		/// </summary>
		private void UpdateGraph()
		{
			var graph = _graphEditor.GetNodeGraph();
			if (_graph == graph)
			{
				return;
			}
			UnsubscribeFromGraph();
			_graph = graph;
			if (_graph != null)
			{
				_playState = _graph.PlayState;
				NodeGraphEventRegistry.Subscribe(_graph, Graph_PlayStateChanged);
			}
		}

		private void RemoveWire()
		{
			if (_wire != null)
			{
				OnWireRemoved(_wire);
				_wire = null;
			}
		}

		/// <summary>
		/// Returns true only when the port value type equals otherWireType, the connector does not
		/// support multiple wires for that type and side, and the connector reports the type as
		/// connectable. Subclasses can override this.
		/// </summary>
		public virtual bool CanConnect(PortConnector otherWireConnectorSelected, PortType portTypeHelper, PortConnector otherWireConnectorHelper, Type otherWireType)
		{
			if (PortValueType == otherWireType && !otherWireConnectorSelected.SupportsMultipleWires(otherWireType, portTypeHelper) && otherWireConnectorSelected.IsTypeConnectable(portTypeHelper, otherWireType))
			{
				return true;
			}
			return false;
		}

		private void UpdateWire()
		{
			// A null NodeProperty, or a managed reference that is not a Wire, yields null, which
			// removes the current wire.
			var wire = NodeProperty?.managedReferenceValue as Wire;
			if (_wire == wire)
			{
				return;
			}
			RemoveWire();
			_wire = wire;
			if (_wire != null)
			{
				OnWireChanged(_wire);
			}
		}

		private void Graph_PlayStateChanged()
		{
			var playState = _graph.PlayState;
			if (_playState != playState)
			{
				_playState = playState;
				RefreshGraphView();
			}
		}

		protected virtual void OnWireChanged(Wire wire)
		{ }

		protected virtual void OnWireRemoved(Wire wire)
		{ }

		protected virtual void RefreshGraphView()
		{ }

		/// <summary>
		/// A fade already in progress is not restarted, and new colors passed meanwhile are
		/// ignored. The scheduled item is created once with a condition that never ends it, and is
		/// afterwards paused and resumed.
		/// </summary>
		protected void StartColorFade(Color fromColor, Color toColor)
		{
			if (_flashColorAction != null && _flashColorAction.isActive)
			{
				return;
			}
			_flashColorElapsedTime = 0L;
			_fadeFromColor = fromColor;
			_fadeToColor = toColor;
			if (_flashColorAction == null)
			{
				_flashColorAction = _connectItem.schedule.Execute(FadeColor_Tick).Until(() => false);
			}
			else
			{
				_flashColorAction.Resume();
			}
		}

		/// <summary>
		/// deltaTime is in milliseconds, so a fade lasts 1000 ms. After 250 ms, t is 0.25 and the
		/// color is a quarter of the way to the target. From t of 1 onward, the final color is set
		/// and the item is paused.
		/// </summary>
		private void FadeColor_Tick(TimerState timerState)
		{
			_flashColorElapsedTime += timerState.deltaTime;
			float t = _flashColorElapsedTime / 1000f;
			if (t >= 1f)
			{
				_connectItem.AccentColor = _fadeToColor;
				StopColorFade();
			}
			else
			{
				_connectItem.AccentColor = Color.Lerp(_fadeFromColor, _fadeToColor, t);
			}
		}

		protected bool IsColorFading()
		{
			return _flashColorAction != null && _flashColorAction.isActive;
		}

		protected void StopColorFade()
		{
			if (_flashColorAction != null && _flashColorAction.isActive)
			{
				_flashColorAction.Pause();
			}
		}

		/// <summary>
		/// The non-generic type name becomes a USS class on both the wire and the overlay, allowing
		/// styling per value type.
		/// </summary>
		private void InitializeValueType(Type valueType)
		{
			PortValueType = valueType;
			if (RerouteNodeRegistry.TryGetNode(valueType, out var rerouteNode))
			{
				_selectedTypeInfo = rerouteNode;
			}
			else
			{
				_selectedTypeInfo = null;
			}
			var className = SearchUtility.GetNonGenericName(valueType);
			_connectItem.AddToClassList(className);
			_nodeOverlay.AddToClassList(className);
		}

		protected virtual void OnInitialized()
		{ }

		private void RemovePortFieldFilters()
		{
			// Without a graph view the method returns early and the stored filters remain set.
			var graphView = _graphEditor.GetGraphView();
			if (graphView == null)
			{
				return;
			}
			if (_inputPortFilter != null)
			{
				graphView.RemovePortFieldListener(_inputPortFilter);
				_inputPortFilter = null;
			}
			if (_outputPortFilter != null)
			{
				graphView.RemovePortFieldListener(_outputPortFilter);
				_outputPortFilter = null;
			}
		}

		/// <summary>
		/// The graph editor must be assigned first because later steps use it. StyleClass comes
		/// from the concrete controller type, so each subclass gets its own class. OnInitialized
		/// runs after the value type is set, so overrides can read PortValueType.
		/// </summary>
		private void Initialize(GraphEditor graphEditor, Type valueType)
		{
			_graphEditor = graphEditor;
			var type = GetType();
			StyleClass = SearchUtility.GetNonGenericName(type);
			_connectItem.AddToClassList(StyleClass);
			InitializeValueType(valueType);
			OnInitialized();
			UpdateGraph();
		}

		protected virtual void OnInputPortBound()
		{ }

		/// <summary>
		/// Does nothing until the input field has a ready layout. It puts the wire's end at the
		/// input anchor and then fires OnInputPortBound.
		/// </summary>
		private void UpdateInputPortLayout()
		{
			if (_inputPortField == null || !_inputPortField.IsLayoutReady())
			{
				return;
			}
			var graphView = _graphEditor.GetGraphView();
			var portConnector = _inputPortField.PortConnector;
			var pos = graphView.ResolvePortAnchor(_inputPortField);
			_connectItem.EndPoint = pos;
			// Reroute ports use a zero direction, so the curve leaves them without a horizontal
			// tangent.
			_connectItem.EndDirection = portConnector.PortType == PortType.Reroute ? Vector2.zero : PortConnector.RightDirection;
			OnInputPortBound();
			// With no ready output, the start becomes a stub 50 units left of the input. An anchor
			// at (300,120) gives a start of (250,120), and the disconnected icon is centered
			// there.
			if (_outputPortField == null || !_outputPortField.IsLayoutReady())
			{
				pos -= new Vector2(50f, 0f);
				_connectItem.StartPoint = pos;
				_connectItem.StartDirection = Vector2.zero;
				if (_disconnectedIcon != null)
				{
					_disconnectedIconPos = pos;
					UpdateDisconnectedIconPos();
				}
				OnOutputPortBound();
			}
		}

		private void UpdateDisconnectedIconPos()
		{
			if (_disconnectedIcon != null)
			{
				var size = _disconnectedIcon.layout.size;
				_disconnectedIcon.style.left = _disconnectedIconPos.x - size.x / 2f;
				_disconnectedIcon.style.top = _disconnectedIconPos.y - size.y / 2f;
			}
		}

		private void InputPortField_LayoutChanged()
		{
			UpdateInputPortLayout();
			_connectItem.ApplyLayout();
		}

		/// <summary>
		/// Skipped when the serialized target object is gone. Otherwise the icon is shown and the
		/// layout is redone from the output side, which places the stub end.
		/// </summary>
		private void InputPortField_DetachFromPanel(DetachFromPanelEvent evt)
		{
			if (NodeProperty.serializedObject.targetObject == null)
			{
				return;
			}
			ShowDisconnectedIcon();
			UpdateOutputPortLayout();
			_connectItem.ApplyLayout();
		}

		/// <summary>
		/// The previous field is released first, so callbacks are never left on an old field.
		/// BindNode passes false to apply the layout once after binding both ends.
		/// </summary>
		private void SetInputPortField(PortField portField, bool applyLayout = true)
		{
			ReleaseInputPortField();
			_inputPortField = portField;
			_inputPortField.RegisterCallback<DetachFromPanelEvent>(
				InputPortField_DetachFromPanel, TrickleDown.NoTrickleDown);
			_inputPortField.AddLayoutCallback(_inputLayoutCallback);
			var portConnector = _inputPortField.PortConnector;
			UpdateInputPortLayout();
			// The input end supplies the secondary color and the output end the primary color.
			_connectItem.SecondaryColor = portConnector.PortColor;
			if (applyLayout)
			{
				_connectItem.ApplyLayout();
			}
		}

		private void ReleaseInputPortField()
		{
			if (_inputPortField != null)
			{
				_inputPortField.UnregisterCallback<DetachFromPanelEvent>(
					InputPortField_DetachFromPanel, TrickleDown.NoTrickleDown);
				_inputPortField.RemoveLayoutCallback(_inputLayoutCallback);
				_inputPortField = null;
			}
		}

		protected virtual void OnOutputPortBound()
		{ }

		/// <summary>
		/// Mirrors UpdateInputPortLayout. With no ready input, the end becomes a stub 50 units
		/// right of the output anchor.
		/// </summary>
		private void UpdateOutputPortLayout()
		{
			if (_outputPortField == null || !_outputPortField.IsLayoutReady())
			{
				return;
			}
			var graphView = _graphEditor.GetGraphView();
			var portConnector = _outputPortField.PortConnector;
			var pos = graphView.ResolvePortAnchor(_outputPortField);
			_connectItem.StartPoint = pos;
			_connectItem.StartDirection = portConnector.PortType == PortType.Reroute ? Vector2.zero : PortConnector.RightDirection;
			OnOutputPortBound();
			if (_inputPortField == null || !_inputPortField.IsLayoutReady())
			{
				pos += new Vector2(50f, 0f);
				_connectItem.EndPoint = pos;
				_connectItem.EndDirection = Vector2.zero;
				if (_disconnectedIcon != null)
				{
					_disconnectedIconPos = pos;
					UpdateDisconnectedIconPos();
				}
				OnInputPortBound();
			}
		}

		private void OutputPortField_LayoutChanged()
		{
			UpdateOutputPortLayout();
			_connectItem.ApplyLayout();
		}

		/// <summary>
		/// Unlike the input side, this does not check whether the serialized target still exists.
		/// </summary>
		private void OutputPortField_DetachFromPanel(DetachFromPanelEvent evt)
		{
			ShowDisconnectedIcon();
			UpdateInputPortLayout();
			_connectItem.ApplyLayout();
		}

		private void SetOutputPortField(PortField portField, bool applyLayout = true)
		{
			ReleaseOutputPortField();
			_outputPortField = portField;
			_outputPortField.RegisterCallback<DetachFromPanelEvent>(
				OutputPortField_DetachFromPanel, TrickleDown.NoTrickleDown);
			_outputPortField.AddLayoutCallback(_outputLayoutCallback);
			var portConnector = _outputPortField.PortConnector;
			UpdateOutputPortLayout();
			_connectItem.PrimaryColor = portConnector.PortColor;
			if (applyLayout)
			{
				_connectItem.ApplyLayout();
			}
		}

		private void ReleaseOutputPortField()
		{
			if (_outputPortField != null)
			{
				_outputPortField.UnregisterCallback<DetachFromPanelEvent>(
					OutputPortField_DetachFromPanel, TrickleDown.NoTrickleDown);
				_outputPortField.RemoveLayoutCallback(_outputLayoutCallback);
				_outputPortField = null;
			}
		}

		/// <summary>
		/// Registers as an active wire editor on every call, but creates the icon only once.
		/// </summary>
		private void ShowDisconnectedIcon()
		{
			_graphEditor.AddActiveWireEditor(this);
			if (_disconnectedIcon != null)
			{
				return;
			}
			_disconnectedIcon = new Image
			{
				image = MemberIcons.PropertyIcon,
				tooltip = L10n.Tr(StringTable.GetString618()),
				style = { position = Position.Absolute }
			};
			_disconnectedIcon.RegisterCallback<GeometryChangedEvent>(
				DisconnectedIcon_GeometryChanged, TrickleDown.NoTrickleDown);
			_connectItem.Add(_disconnectedIcon);
		}

		private void HideDisconnectedIcon()
		{
			_graphEditor.RemoveActiveWireEditor(this);
			if (_disconnectedIcon != null)
			{
				_disconnectedIcon.RemoveFromHierarchy();
				_disconnectedIcon = null;
			}
		}

		/// <summary>
		/// Rebinds to a serialized wire. It drops the old listeners, looks up both port fields by
		/// managed reference id, and hides the wire when neither field exists. It shows the icon
		/// when either one is missing, then registers listeners for ports that appear later. The
		/// graph is synced only if none is set yet.
		/// </summary>
		internal void BindNode(SerializedProperty property)
		{
			RemovePortFieldFilters();
			NodeProperty = property;
			ManagedReferenceId = property.managedReferenceId;
			var graphView = _graphEditor.GetGraphView();
			graphView.FindPortsForConnection(ManagedReferenceId, out var inputPortField, out var outputPortField);
			_connectItem.style.display = DisplayStyle.Flex;
			if (inputPortField == null && outputPortField == null)
			{
				_connectItem.style.display = DisplayStyle.None;
			}
			if (inputPortField == null || outputPortField == null)
			{
				ShowDisconnectedIcon();
			}
			if (inputPortField != null)
			{
				SetInputPortField(inputPortField, false);
			}
			if (outputPortField != null)
			{
				SetOutputPortField(outputPortField, false);
			}
			_inputPortFilter = new GraphView.PortFieldFilter(ManagedReferenceId, PortType.Input, OnInputPortFieldFound);
			graphView.AddPortFieldListener(_inputPortFilter);
			_outputPortFilter = new GraphView.PortFieldFilter(ManagedReferenceId, PortType.Output, OnOutputPortFieldFound);
			graphView.AddPortFieldListener(_outputPortFilter);
			// Layout is applied once here because both Set calls above passed false.
			if (inputPortField != null || outputPortField != null)
			{
				_connectItem.ApplyLayout();
			}
			UpdateWire();
			if (_graph == null)
			{
				UpdateGraph();
			}
			RefreshGraphView();
		}

		/// <summary>
		/// Walks through chains of reroute nodes with an explicit stack and collects the real node
		/// editors at the far end. Reroute ports push the opposite port of each connected wire.
		/// Other ports add their node editor, and the set removes duplicates. Visited fields are
		/// tracked, so a reroute cycle does not keep this loop running.
		/// </summary>
		private static HashSet<NodeEditor> GetNodeEditorsAssocaitedWithPort(
										PortField portField, GraphEditor graphEditor, PortType portType)
		{
			var nodeEditors = new HashSet<NodeEditor>();

			var portFieldStack = new Stack<PortField>();
			var visitedPortFields = new HashSet<PortField>();
			portFieldStack.Push(portField);
			while (portFieldStack.Count > 0)
			{
				var portFieldTop = portFieldStack.Pop();
				if (!visitedPortFields.Add(portFieldTop))
				{
					continue;
				}
				var portConnector = portFieldTop.PortConnector;
				if (portConnector != null && portConnector.PortType == PortType.Reroute)
				{
					// portType chooses which wires of the reroute port to follow, and each
					// followed wire's opposite field is pushed. With PortType.Input the walk moves
					// from reroute inputs back to their output ports, so calling it from the
					// output field reaches upstream nodes.
					var managedReferenceIdsConnectedInTheOpposite = portConnector.GetConnectedWireIds(portType);
					foreach (var managedReferenceId in managedReferenceIdsConnectedInTheOpposite)
					{
						if (graphEditor.TryGetWireEditor(managedReferenceId, out var rerouteNodeEditor))
						{
							var oppotsitePortField = portType == PortType.Output
														? rerouteNodeEditor._inputPortField
														: rerouteNodeEditor._outputPortField;
							if (oppotsitePortField != null)
							{
								portFieldStack.Push(oppotsitePortField);
							}
						}
					}
				}
				else
				{
					var nodeEditor = portFieldTop.GetNodeView()?.GetEditor();
					if (nodeEditor != null)
					{
						nodeEditors.Add(nodeEditor);
					}
				}
			}

			return nodeEditors;
		}

		/// <summary>
		/// Lists the nodes upstream and downstream of this wire, following reroute chains, then
		/// adds reroute and disconnect entries. Returns early when there is no graph view or the
		/// controller is unbound.
		/// </summary>
		private void ConnetorEditor_OnContextualMenuPopulate(ContextualMenuPopulateEvent evt)
		{
			var graph = _graphEditor.GetGraphView();
			if (graph == null || NodeProperty == null)
			{
				return;
			}

			var hasMenu = false;

			if (_outputPortField != null)
			{
				var nodeEditors = GetNodeEditorsAssocaitedWithPort(_outputPortField, _graphEditor, PortType.Input);

				var nameSet = new HashSet<string>();
				foreach (var item in nodeEditors)
				{
					var tempNodeEditor = item;
					var name = tempNodeEditor.DisplayName;
					// Repeats the suffix until the label is unique. A third node with the same
					// name gets the suffix twice.
					while (nameSet.Contains(name))
					{
						name += StringTable.GetString619();
					}
					nameSet.Add(name);

					evt.menu.AppendAction(
						L10n.Tr(StringTable.GetString620()) + StringTable.GetString142() + name,
						(a) =>
						{
							// Choosing an entry replaces the selection with that node and frames
							// it in the view.
							graph.ClearSelectionAndNotify();
							graph.SetNodeSelected(tempNodeEditor.Id, true);
							graph.FrameSelection();
						},
						DropdownMenuAction.Status.Normal
					);
				}

				// A separator goes in only when at least one navigation entry was added.
				hasMenu |= nodeEditors.Count > 0;
			}

			if (_inputPortField != null)
			{
				var nodeEditors = GetNodeEditorsAssocaitedWithPort(_inputPortField, _graphEditor, PortType.Output);

				var nameSet = new HashSet<string>();
				foreach (var item in nodeEditors)
				{
					var tempNodeEditor = item;
					var name = tempNodeEditor.DisplayName;
					while (nameSet.Contains(name))
					{
						name += StringTable.GetString619();
					}
					nameSet.Add(name);

					evt.menu.AppendAction(
						L10n.Tr(StringTable.GetString621()) + StringTable.GetString142() + name,
						(a) =>
						{
							graph.ClearSelectionAndNotify();
							graph.SetNodeSelected(tempNodeEditor.Id, true);
							graph.FrameSelection();
						},
						DropdownMenuAction.Status.Normal
					);
				}

				hasMenu |= nodeEditors.Count > 0;
			}

			if (hasMenu)
			{
				evt.menu.AppendSeparator();
			}

			// The click position is computed while the menu is built and captured by the reroute
			// action, so the node appears where the menu was opened.
			var currentTargetPos = (evt.currentTarget as VisualElement).ChangeCoordinatesTo(
								_connectItem, evt.localMousePosition);

			var scopedPos = _connectItem.ToConnectorSpace(currentTargetPos);
			var mousePos = graph.LocalToContent(_connectItem, scopedPos);

			if (_selectedTypeInfo != null)
			{
				evt.menu.AppendAction(
					L10n.Tr(StringTable.GetString617()),
					(a) => CreateRerouteNodeAddRerouteHelper(mousePos, true),
					CanEditInPlayMode() ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled
				);
			}

			evt.menu.AppendAction(
					L10n.Tr(StringTable.GetString592()),
					(a) => DisconnectWire(),
					CanEditInPlayMode() ? DropdownMenuAction.Status.Normal : DropdownMenuAction.Status.Disabled
				);

			// The default MouseDown callback (by Manipulator) of editor elements would take the event 
			// to the base class: GraphEditor.
			// The ContextualMenuManipulator only responses to RightMouseClick (MouseUpEvent).
			// So it's necessary to stop the propagation here, then the dragging window could not occur.
			evt.StopPropagation();
		}

		/// <summary>
		/// The base class always allows editing. Overrides can disable clicks, key modes and menu
		/// actions.
		/// </summary>
		public virtual bool CanEditInPlayMode()
		{
			return true;
		}

		/// <summary>
		/// Centers a new reroute node on pos by subtracting half its default size, with its type
		/// set from the output connector. It reads both port fields before removing this wire with
		/// undo, then hands each field and the new node's property to a PortFieldAssignor.
		/// </summary>
		private void CreateRerouteNodeAddRerouteHelper(Vector2 pos, bool calculatePosByPorts = true)
		{
			if (_selectedTypeInfo == null)
			{
				return;
			}
			var otherWireTypeHelper = _selectedTypeInfo.NodeType;

			var nodeEditor = _graphEditor.AddNodeAtPosition(pos - RerouteNodeEditor.DefaultSize * 0.5f,
				otherWireTypeHelper, calculatePosByPorts, (rerouteSerializedProperty) =>
				{
					RerouteDataPortConnector.SetRerouteType(otherWireTypeHelper, OutputPortConnector, rerouteSerializedProperty);
				}
			);

			var outputPortField = OutputPortField;
			var inputPortField = InputPortField;
			_graphEditor.RemoveWireWithUndo(ManagedReferenceId);

			var serializedPropertyNew = nodeEditor.NodeProperty;

			new PortFieldAssignor
			{
				PortField = outputPortField,
				PortType = PortType.Output,
				GraphEditor = _graphEditor,
				ConvertNodePos = Vector2.zero
			}.Assign(otherWireTypeHelper, serializedPropertyNew, true, null);

			new PortFieldAssignor
			{
				PortField = inputPortField,
				PortType = PortType.Input,
				GraphEditor = _graphEditor,
				ConvertNodePos = Vector2.zero
			}.Assign(otherWireTypeHelper, serializedPropertyNew, true, null);
		}

		public void DisconnectWire()
		{
			// Depends on BindNode having set NodeProperty.
			_graphEditor.RemoveWireWithUndo(NodeProperty.managedReferenceId);
		}

		protected virtual void OnDestroyed()
		{ }

		/// <summary>
		/// Removes the listeners and both views from their hierarchies, then lets subclasses clean
		/// up through OnDestroyed.
		/// </summary>
		public void Dispose()
		{
			RemovePortFieldFilters();
			_connectItem?.RemoveFromHierarchy();
			_nodeOverlay?.RemoveFromHierarchy();
			OnDestroyed();
		}

		internal static PortTooltipController CreateFor(GraphEditor graphEditor, Type valueType)
		{
			// Uses the controller subtype attributed for the value type, falling back to the base
			// class. Activator needs a public parameterless constructor.
			var editorType = TypeAttributeCache<WireEditorAttribute, PortTooltipController>.GetAttributedType(valueType)
								?? typeof(PortTooltipController);
			var wireEditor = Activator.CreateInstance(editorType) as PortTooltipController;
			wireEditor.Initialize(graphEditor, valueType);
			return wireEditor;
		}

		/// <summary>
		/// Maps the dragged pointer into connector space. While a preview exists, its free end
		/// follows the pointer in graph content space and its candidate tooltip stays at the wire's
		/// midpoint.
		/// </summary>
		Vector2 IPortPositionProvider.GetPortPosition(Vector2 position, PortType portType)
		{
			var localPos = _connectItem.ToConnectorSpace(position);
			if (_previewWire != null)
			{
				var graphPos = EditorGraph.GetGraphView().LocalToContent(_connectItem, localPos);
				var previewView = _previewWire.DragWire;
				switch (_previewPortType)
				{
					case PortType.Output:
						previewView.StartPoint = graphPos;
						break;
					case PortType.Input:
						previewView.EndPoint = graphPos;
						break;
				}
				previewView.ApplyLayout();
				_previewWire.DisconnectPort_UpdateTooltipPos(position);
			}
			return localPos;
		}

		Vector2 IPortPositionProvider.GetDefaultOffset()
		{
			return Vector2.zero;
		}

		bool IPortPositionProvider.CanDrop(PortWireDragger dragger)
		{
			// Drops are refused without reroute info, when the dragged port already holds this
			// wire, and when the connectors cannot connect. They are also refused when the dragged
			// node view reports it can connect to the opposite node with the shared wire type.
			if (_selectedTypeInfo == null)
			{
				return false;
			}
			var portField = dragger.PortField;
			var portConnector = portField.PortConnector;
			var portType = dragger.PortType;
			if (portConnector.ContainsWire(portType, ManagedReferenceId))
			{
				return false;
			}
			// The opposite field is the end the dragged port would pair with: a dragged input
			// pairs with this wire's output field.
			var otherPortField = portType == PortType.Input ? _outputPortField : _inputPortField;
			if (!portConnector.IsConnectable(_graphEditor, portField.GetNodeView().GetEditor(),
					otherPortField.GetNodeView().GetEditor(), otherPortField.PortConnector, portType))
			{
				return false;
			}
			var wireType = PortConnector.FindSharedWireType(otherPortField.PortConnector, portConnector);
			if (portField.GetNodeView().CanConnect(otherPortField.GetNodeView(), portType, wireType))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Highlights wires on portConnector's portType side that this value type could take over.
		/// It skips wires with no controller, wires that CanConnect refuses, and wires the dragger
		/// already carries. The set makes sure each wire is highlighted only once.
		/// </summary>
		internal static void ConnectCandidates(GraphEditor graphEditor, Type valueType, PortConnector portConnector,
			PortType portType, PortConnector otherPortConnector, HashSet<PortTooltipController> candidates, PortWireDragger dragger)
		{
			foreach (var wireId in portConnector.GetConnectedWireIds(portType))
			{
				if (!graphEditor.TryGetWireEditor(wireId, out var wireEditor))
				{
					continue;
				}
				if (!wireEditor.CanConnect(portConnector, portType, otherPortConnector, valueType))
				{
					continue;
				}
				if (dragger != null && dragger.ContainsWire(wireEditor))
				{
					continue;
				}
				if (candidates.Add(wireEditor))
				{
					wireEditor.BeginConnectHighlight();
				}
			}
		}

		/// <summary>
		/// Ends every highlight, then empties the set so it can be reused on the next drag.
		/// </summary>
		internal static void ClearCandidates(HashSet<PortTooltipController> candidates)
		{
			foreach (var candidate in candidates)
			{
				candidate.EndConnectHighlight();
			}
			candidates.Clear();
		}

		void IPortPositionProvider.OnDragEnter(PortWireDragger dragger)
		{
			var portField = dragger.PortField;
			var portType = dragger.PortType;
			if (_candidates == null)
			{
				_candidates = new HashSet<PortTooltipController>();
			}
			// The preview end is on the side opposite the dragged port. Dragging an output makes
			// the preview an input side, checked against this wire's input connector.
			_previewPortType = portType != PortType.Input ? PortType.Input : PortType.Output;
			var portConnector = _previewPortType == PortType.Input
									? InputPortField.PortConnector
									: OutputPortField.PortConnector;
			if (CanConnect(portConnector, _previewPortType, portField.PortConnector, PortValueType))
			{
				_previewWire = CreateFor(_graphEditor, PortValueType);
				var previewView = _previewWire.DragWire;
				// Both the preview and its hit area ignore picking, so the preview never takes the
				// pointer away from this wire.
				previewView.pickingMode = PickingMode.Ignore;
				previewView.PrimaryColor = DragWire.PrimaryColor;
				previewView.SecondaryColor = DragWire.SecondaryColor;
				var hitArea = previewView.HitArea as ConnectorElement;
				hitArea.pickingMode = PickingMode.Ignore;
				// The preview keeps this wire's fixed end and leaves the other end free for
				// GetPortPosition to move. Output keeps the end point and Input keeps the start
				// point.
				switch (_previewPortType)
				{
					case PortType.Output:
						previewView.EndPoint = DragWire.EndPoint;
						previewView.EndDirection = DragWire.EndDirection;
						previewView.StartDirection = Vector2.zero;
						break;
					case PortType.Input:
						previewView.StartPoint = DragWire.StartPoint;
						previewView.StartDirection = DragWire.StartDirection;
						previewView.EndDirection = Vector2.zero;
						break;
				}
				previewView.ApplyLayout();
				_previewWire.BeginConnectHighlight();
				_connectItem.Add(previewView);
			}
			// Wires already on the dragged port that this type could replace are highlighted as
			// candidates.
			ConnectCandidates(_graphEditor, PortValueType, portField.PortConnector, portType, null, _candidates, dragger);
		}

		/// <summary>
		/// Removes the drag highlights and the preview, records whether a preview existed, then
		/// swaps this wire for a reroute node at the drop point. _selectedTypeInfo is non-null here
		/// because CanDrop refuses drops without it.
		/// </summary>
		void IPortPositionProvider.OnDrop(Vector2 position, PortWireDragger dragger)
		{
			var portType = dragger.PortType;
			ClearCandidates(_candidates);
			var hadPreview = _previewWire != null;
			var previewPortType = _previewPortType;
			if (_previewWire != null)
			{
				_previewWire.EndConnectHighlight();
				_previewWire.Dispose();
				_previewWire = null;
			}
			var inputPortField = InputPortField;
			var inputPortConnector = inputPortField?.PortConnector;
			var outputPortField = OutputPortField;
			var outputPortConnector = outputPortField?.PortConnector;
			var rerouteType = _selectedTypeInfo.NodeType;
			position = _connectItem.ToConnectorSpace(position);
			var graphView = _graphEditor.GetGraphView();
			var nodePos = graphView.LocalToContent(_connectItem, position) - RerouteNodeEditor.DefaultSize * 0.5f;
			_graphEditor.RemoveWireWithUndo(ManagedReferenceId);
			var nodeEditor = _graphEditor.AddNodeAtPosition(nodePos, rerouteType, false, (rerouteSerializedProperty) =>
			{
				RerouteDataPortConnector.SetRerouteType(rerouteType, inputPortConnector, rerouteSerializedProperty);
			});
			var nodeProperty = nodeEditor.NodeProperty;
			var portPos = graphView.ResolvePortAnchor(dragger.PortField);
			// Midpoint between the node position and the dragged port's anchor. A node at
			// (100,100) and a port at (300,50) give (200,75).
			var convertNodePos = (nodePos + portPos) * 0.5f;

			// The original input is reattached when it exists and either the dragged port is not
			// an input or the input connector supports multiple wires. After a preview, it is
			// reattached only if the preview side was Input. Dragging an output with an Input
			// preview therefore keeps the input and drops the original output.
			var assignInput = inputPortField != null
				&& (portType != PortType.Input || inputPortConnector.SupportsMultipleWires(PortValueType, PortType.Output))
				&& (!hadPreview || previewPortType == PortType.Input);
			if (assignInput)
			{
				new PortFieldAssignor
				{
					PortField = inputPortField,
					PortType = PortType.Input,
					GraphEditor = _graphEditor,
					ConvertNodePos = convertNodePos
				}.Assign(rerouteType, nodeProperty, true, null);
			}

			var assignOutput = outputPortField != null
				&& (portType != PortType.Output || outputPortConnector.SupportsMultipleWires(PortValueType, PortType.Input))
				&& (!hadPreview || previewPortType == PortType.Output);
			if (assignOutput)
			{
				new PortFieldAssignor
				{
					PortField = outputPortField,
					PortType = PortType.Output,
					GraphEditor = _graphEditor,
					ConvertNodePos = convertNodePos
				}.Assign(rerouteType, nodeProperty, true, null);
			}

			// The dragged port is always linked to the new reroute node.
			new PortFieldAssignor
			{
				PortField = dragger.PortField,
				PortType = portType,
				GraphEditor = _graphEditor,
				ConvertNodePos = convertNodePos
			}.Assign(rerouteType, nodeProperty, true, null);
		}

		void IPortPositionProvider.OnDragLeave(PortWireDragger dragger)
		{
			ClearCandidates(_candidates);
			if (_previewWire != null)
			{
				_previewWire.EndConnectHighlight();
				_previewWire.Dispose();
				_previewWire = null;
			}
		}

		Type IPortPositionProvider.GetDropValueType(PortWireDragger dragger)
		{
			// Null when no reroute registry entry exists.
			return _selectedTypeInfo?.RerouteBaseType;
		}

		bool IPortPositionProvider.IsExclusive(PortWireDragger dragger)
		{
			return true;
		}

		bool IPortPositionProvider.TryGetPortColor(PortWireDragger dragger, out Color color)
		{
			var portType = dragger.PortType;
			// Takes the color of the end opposite the dragged port.
			var otherPortField = portType == PortType.Input ? _outputPortField : _inputPortField;
			color = otherPortField.PortConnector.PortColor;
			return true;
		}

		internal virtual void OnHoverStateChanged(bool hovered)
		{ }

		private void DisconnectedIcon_GeometryChanged(GeometryChangedEvent evt)
		{
			UpdateDisconnectedIconPos();
		}

		/// <summary>
		/// Makes the wire visible, hides the icon once both ends are bound or shows it otherwise,
		/// then binds the field and applies the layout.
		/// </summary>
		private void OnInputPortFieldFound(PortField portField)
		{
			_connectItem.style.display = DisplayStyle.Flex;
			if (_outputPortField != null)
			{
				HideDisconnectedIcon();
			}
			else
			{
				ShowDisconnectedIcon();
			}
			SetInputPortField(portField, true);
		}

		private void OnOutputPortFieldFound(PortField portField)
		{
			_connectItem.style.display = DisplayStyle.Flex;
			if (_inputPortField != null)
			{
				HideDisconnectedIcon();
			}
			else
			{
				ShowDisconnectedIcon();
			}
			SetOutputPortField(portField, true);
		}

		/// <summary>
		/// None and Ignore show no tooltip. Disconnect and Reroute follow the alt and action keys.
		/// DisconnectCandiate is set from outside during port drags.
		/// </summary>
		private enum TooltipMode
		{
			None = 0,
			Disconnect = 1,
			DisconnectCandiate = 2,
			Reroute = 3,
			Ignore = 4,
		}
	}
}
