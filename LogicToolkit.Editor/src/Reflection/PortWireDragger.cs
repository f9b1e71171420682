/*
 * Drags a ghost wire out of a PortField to connect it or to create a node. Mouse-down picks the
 * drag direction, collects candidate wires and builds the ghost wire with one end pinned at the
 * port. Each move, key change or view transform then calls UpdateGhostWire, which finds the drop
 * target under the pointer, rebuilds the wire if the target needs another wire type, and places
 * the loose end. On mouse-up the wire drops on the target; with no target it creates a reroute
 * node when Action is held, otherwise it opens the create menu. Holding Action also toggles a
 * convert mode, shown as an icon on the wire.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Connectors;
using Controls;
using Localization;
using LogicToolkit.Editors;
using Metadata;
using PropertyDrawers;
using UnityEngine.UIElements;
using UnityEngine;

namespace Reflection
{
    class PortWireDragger : MouseCaptureManipulator
    {
        private GraphView m_NodeView;
        private PortField m_PortField;
        private VisualElement m_ConvertPortIcon;
        private bool m_ConvertPort = false;
        private Vector2 m_StartMousePos;
        private PortType m_PortType;
        /// <summary>
        /// Drop target currently under the pointer; it receives OnDragEnter when it becomes current
        /// and OnDragLeave when it is replaced or the drag ends.
        /// </summary>
        private IPortPositionProvider m_CachePortFieldInTarget;
        /// <summary>
        /// Candidate wires collected by ConnectCandidates for this drag and released through
        /// ClearCandidates on mouse-up or teardown.
        /// </summary>
        private HashSet<PortTooltipController> m_WireCheck = new HashSet<PortTooltipController>();
        private PortTooltipController m_ConvertWire;

        public PortWireDragger(PortField portField)
        {
            m_PortField = portField;

            activators.Add(
            new ManipulatorActivationFilter
            {
                button = MouseButton.LeftMouse
            });

            activators.Add(
            new ManipulatorActivationFilter
            {
                button = MouseButton.LeftMouse,
                modifiers = EventModifiers.Shift
            });

            activators.Add(
            new ManipulatorActivationFilter
            {
                button = MouseButton.LeftMouse,
                modifiers = GraphView.GetZoomModifier()
            });

            // Ignores picking so the icon is never what panel.Pick returns in
            // FindPortFieldInTarget.
            m_ConvertPortIcon = new VisualElement()
            {
                pickingMode = PickingMode.Ignore
            };
            m_ConvertPortIcon.AddToClassList(StringTable.GetString596());
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();

            target.RegisterCallback<AttachToPanelEvent>(HandleEvent, TrickleDown.NoTrickleDown);
            target.RegisterCallback<KeyDownEvent>(HandleEvent, TrickleDown.NoTrickleDown);
            target.RegisterCallback<KeyUpEvent>(HandleEvent, TrickleDown.NoTrickleDown);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();

            target.UnregisterCallback<AttachToPanelEvent>(HandleEvent, TrickleDown.NoTrickleDown);
            target.UnregisterCallback<KeyDownEvent>(HandleEvent, TrickleDown.NoTrickleDown);
            target.UnregisterCallback<KeyUpEvent>(HandleEvent, TrickleDown.NoTrickleDown);
        }

        private void HandleEvent(AttachToPanelEvent evt)
        {
            var target = evt.target as VisualElement;
            // m_NodeView is set only here, so the target must be attached to a panel inside a
            // GraphView before a drag begins.
            m_NodeView = target.GetFirstAncestorOfType<GraphView>();
        }

        public bool IsConvertPort
        {
            get => m_ConvertPort;
            private set
            {
                m_ConvertPort = value;
            }
        }

        /// <summary>
        /// Convert mode is shown only while it is on, while any current target reports the drag as
        /// exclusive, and while the ghost wire has a declared value type. m_ConvertWire is read
        /// only after IsConvertPort passes, so it must exist whenever convert mode is on.
        /// </summary>
        private bool IsConvertible =>
            IsConvertPort &&
            (m_CachePortFieldInTarget == null || m_CachePortFieldInTarget.IsExclusive(this)) &&
            m_ConvertWire.DeclaredValueType != null;

        private void HandleEvent(KeyDownEvent evt)
        {
            if (!IsActive())
                return;

            // SetConvertPort returns true only when the mode actually changes, so the wire is
            // redrawn only then.
            if (SetConvertPort(evt.actionKey))
                UpdateGhostWire(m_StartMousePos);

            if (evt.keyCode != KeyCode.Escape)
                return;

            EndCapture();
            evt.StopPropagation();
        }

        private void HandleEvent(KeyUpEvent evt)
        {
            if (!IsActive())
                return;

            if (SetConvertPort(evt.actionKey))
                UpdateGhostWire(m_StartMousePos);
        }

        private bool SetConvertPort(bool convertPort)
        {
            // An unchanged mode returns early, leaving the icon and the wire untouched.
            if (IsConvertPort == convertPort)
                return false;

            if (m_ConvertPortIcon != null)
                m_ConvertPortIcon.RemoveFromHierarchy();

            IsConvertPort = convertPort;

            Color portColor = m_PortField.PortConnector.PortColor;

            // A target that supplies a color overrides the source port's color for the icon tint.
            if (m_CachePortFieldInTarget != null &&
                m_CachePortFieldInTarget.TryGetPortColor(this, out Color c))
                portColor = c;

            if (IsConvertible)
            {
                m_ConvertPortIcon.style.unityBackgroundImageTintColor = portColor;
                m_ConvertWire.DragWire.Add(m_ConvertPortIcon);
            }

            return true;
        }

        public PortField PortField => m_PortField;

        public PortType PortType
        {
            get => m_PortType;
            private set
            {
                m_PortType = value;
            }
        }

        public bool ContainsWire(PortTooltipController wire)
        {
            return m_WireCheck.Contains(wire);
        }

        private void SetPortType(Type mainConnectableWireType)
        {
            PortConnector portConnector = m_PortField.PortConnector;
            GraphEditor graphEditor = m_NodeView.GetGraphEditor();

            // Fills m_WireCheck with candidate wires for this port and wire type before the ghost
            // wire itself is created.
            PortTooltipController.ConnectCandidates(m_NodeView.GetGraphEditor(), mainConnectableWireType, portConnector,
                     PortType, null, m_WireCheck, null);

            m_ConvertWire = PortTooltipController.CreateFor(graphEditor, mainConnectableWireType);

            WireView ghostWireView = m_ConvertWire.DragWire;
            ghostWireView.AddToClassList(StringTable.GetString341());
            ghostWireView.pickingMode = PickingMode.Ignore;

            ConnectorElement ghostEdgeControl = ghostWireView.HitArea as ConnectorElement;
            ghostEdgeControl.pickingMode = PickingMode.Ignore;

            ghostWireView.PrimaryColor = portConnector.PortColor;
            ghostWireView.SecondaryColor = portConnector.PortColor;

            Vector2 portLocalPos = m_NodeView.ResolvePortAnchor(m_PortField);

            // The fixed end sits on the source port: an output starts the wire and an input ends
            // it. A reroute connector uses the direction chosen at mouse-down and zero end
            // directions.
            switch (portConnector.PortType)
            {
                case PortType.Output:
                    ghostWireView.StartPoint = portLocalPos;
                    ghostWireView.StartDirection = PortConnector.RightDirection;
                    break;
                case PortType.Input:
                    ghostWireView.EndPoint = portLocalPos;
                    ghostWireView.EndDirection = PortConnector.RightDirection;
                    break;
                case PortType.Reroute:
                    if (this.PortType == PortType.Input)
                        ghostWireView.EndPoint = portLocalPos;
                    else
                        ghostWireView.StartPoint = portLocalPos;
                    ghostWireView.StartDirection = Vector2.zero;
                    ghostWireView.EndDirection = Vector2.zero;
                    break;
            }

            m_NodeView.GetOverlayLayer().Add(ghostWireView);
        }

        protected override void OnMouseDown(MouseDownEvent evt)
        {
            PortConnector portConnector = m_PortField.PortConnector;
            Type mainConnectableWireType = portConnector.MainConnectableWireType;

            // An editor that fails this check starts no drag state: no scrolling, no handler and
            // no ghost wire.
            if (!portConnector.IsEditorCompatible(m_NodeView.GetGraphEditor()))
                return;

            m_NodeView.BeginEdgeScroll();
            m_NodeView.AddTransformChangedHandler(DragFinish);
            // Kept in panel space; UpdateGhostWire maps it to content space on every call, so
            // redraws after a view transform still land on the pointer.
            m_StartMousePos = evt.mousePosition;

            PortType = portConnector.PortType;

            // A reroute connector can be dragged either way: Shift drags it as an output,
            // otherwise it drags as an input.
            if (portConnector.PortType == PortType.Reroute)
                PortType = evt.shiftKey ? PortType.Output : PortType.Input;

            // SetPortType must run before SetConvertPort because IsConvertible reads the wire that
            // SetPortType creates.
            SetPortType(mainConnectableWireType);
            SetConvertPort(evt.actionKey);

            UpdateGhostWire(m_StartMousePos);

            evt.StopPropagation();
        }

        private void DragFinish()
        {
            // Runs when the view transform changes and redraws from the last pointer position.
            UpdateGhostWire(m_StartMousePos);
        }

        IPortPositionProvider FindPortFieldInTarget(Vector2 mousePosition)
        {
            // Returns the drop target under the pointer, or null for empty space, the dragger's
            // own port, an element that is not an IPortPositionProvider, or one that refuses the
            // drop or fails the node check.
            VisualElement ve = target.panel.Pick(mousePosition);

            if (ve == null)
                return null;

            if (m_PortField == ve ||
                m_PortField.GetDisplayElement() == ve)
                return null;

            // Hovering a foldout or a drag source opens it as a side effect and yields no target.
            if (ve is Foldout foldout)
            {
                foldout.value = true;
                return null;
            }

            if (ve is DragSourceElement dragSource)
            {
                dragSource.SetToggleValue(true);
                return null;
            }

            if (!(ve is IPortPositionProvider p))
                return null;

            if (!p.CanDrop(this))
                return null;

            NodeElement nodeView = ve.GetFirstOfType<NodeElement>();

            if (nodeView != null && 
                m_PortField.GetNodeView().CanConnect(nodeView, PortType, m_ConvertWire.PortValueType))
                return null;

            return p;
        }

        protected override void OnMouseMove(MouseMoveEvent evt)
        {
            m_StartMousePos = evt.mousePosition;
            UpdateGhostWire(m_StartMousePos);
            evt.StopPropagation();
        }

        private void SetConvertWireType(Vector2 screenPosition)
        {
            IPortPositionProvider portField = FindPortFieldInTarget(screenPosition);

            // The rest runs only when the target changes, so OnDragEnter and OnDragLeave fire once
            // per entry and exit.
            if (portField == m_CachePortFieldInTarget)
                return;

            if (IsConvertible)
                m_ConvertPortIcon.RemoveFromHierarchy();

            // Sends OnDragLeave to the old target and clears the field before the new target is
            // stored.
            SetConvertWireColorType();
            m_CachePortFieldInTarget = portField;

            Color portColor = m_PortField.PortConnector.PortColor;

            if (m_CachePortFieldInTarget != null)
            {
                Type type = m_CachePortFieldInTarget.GetDropValueType(this);

                if (type != null)
                {
                    Type targetType = null;

                    // Takes the first wire type for the target's value type that the source
                    // connector also accepts. If it differs from the current wire's type, the
                    // ghost wire and its candidates are rebuilt for it.
                    foreach (Type t in PortConnector.GetWireTypes(type))
                    {
                        if (m_PortField.PortConnector.ConnectableWireTypes.Contains(t))
                        {
                            targetType = t;
                            break;
                        }
                    }

                    if (targetType != null && m_ConvertWire.PortValueType != targetType)
                    {
                        ClearGhostWire();
                        SetPortType(targetType);
                    }
                }

                m_CachePortFieldInTarget.OnDragEnter(this);
            }

            if (m_CachePortFieldInTarget != null &&
                m_CachePortFieldInTarget.TryGetPortColor(this, out Color c))
                portColor = c;

            if (IsConvertible)
            {
                m_ConvertPortIcon.style.unityBackgroundImageTintColor = portColor;
                m_ConvertWire.DragWire.Add(m_ConvertPortIcon);
            }

            //更新GhostWireView的顏色。
            WireView ghostWire = m_ConvertWire.DragWire;

            // An input drag recolors PrimaryColor and any other drag recolors SecondaryColor;
            // SetPortType gave both the source port color.
            if (PortType == PortType.Input)
                ghostWire.PrimaryColor = portColor;
            else
                ghostWire.SecondaryColor = portColor;
        }

        private void UpdateGhostWire(Vector2 screenMousePosition)
        {
            SetConvertWireType(screenMousePosition);

            Vector2 pos = m_NodeView.WorldToContent(screenMousePosition);

            Vector2 endPoint;
            Vector2 endDirection;

            if (m_CachePortFieldInTarget != null)
            {
                VisualElement targetCachePortFieldInTarget = m_CachePortFieldInTarget as VisualElement;
                // Converts the content-space pointer into the target's local space, asks the
                // target for its port position there, then converts the answer back to content
                // space so the end snaps to the port.
                Vector2 cachePortFieldInTargetPos = m_NodeView.ContentToLocal(targetCachePortFieldInTarget, pos);

                endPoint = m_NodeView.LocalToContent(targetCachePortFieldInTarget, 
                m_CachePortFieldInTarget.GetPortPosition(cachePortFieldInTargetPos, PortType));

                endDirection = m_CachePortFieldInTarget.GetDefaultOffset();
            }
            else
            {
                PortConnector pc = m_PortField.PortConnector;

                endPoint = pos;

                // With no target the end follows the pointer, with zero direction in convert mode
                // or for reroute connectors.
                endDirection = IsConvertible || pc.PortType == PortType.Reroute ?
                    Vector2.zero : PortConnector.RightDirection;
            }

            WireView ghostWire = m_ConvertWire.DragWire;

            // The loose end is the one opposite the port the drag started from.
            switch (PortType)
            {
                case PortType.Output:
                    ghostWire.EndPoint = endPoint;
                    ghostWire.EndDirection = endDirection;
                    break;
                case PortType.Input:
                case PortType.Reroute:
                    ghostWire.StartPoint = endPoint;
                    ghostWire.StartDirection = endDirection;
                    break;
            }

            ghostWire.ApplyLayout();

            //更新轉換圖示的位置
            if (IsConvertible)
            {
                // Centers the icon on the loose end; an end at (200,100) in the icon's parent with
                // a 16 by 16 icon gives left 192 and top 92.
                Vector2 convertIconPos = m_NodeView.ContentToLocal(m_ConvertPortIcon.parent, endPoint);
                m_ConvertPortIcon.style.left = convertIconPos.x - m_ConvertPortIcon.resolvedStyle.width / 2;
                m_ConvertPortIcon.style.top = convertIconPos.y - m_ConvertPortIcon.resolvedStyle.height / 2;
            }
        }

        private void SetConvertWireColorType()
        {
            if (m_CachePortFieldInTarget != null)
            {
                m_CachePortFieldInTarget.OnDragLeave(this);
                m_CachePortFieldInTarget = null;
            }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            // Ends the hover on the current target, undoes the scrolling and handler set up in
            // OnMouseDown, and removes the convert icon; ClearGhostWire then disposes the wire and
            // its candidates.
            SetConvertWireColorType();
            m_NodeView.RemoveTransformChangedHandler(DragFinish);
            m_NodeView.EndEdgeScroll();
            SetConvertPort(false);

            ClearGhostWire();
        }

        private void ClearGhostWire()
        {
            PortTooltipController.ClearCandidates(m_WireCheck);

            if (m_ConvertWire != null)
            {
                // Disposes only a wire the dragger still holds; after TakeWire this field is null
                // and the caller disposes the wire.
                m_ConvertWire.Dispose();
                m_ConvertWire = null;
            }
        }

        public PortTooltipController ActiveWire => m_ConvertWire;

        /// <summary>
        /// Hands the ghost wire to the caller and clears the field, so ClearGhostWire no longer
        /// disposes it.
        /// </summary>
        public PortTooltipController TakeWire()
        {
            PortTooltipController wire = m_ConvertWire;
            m_ConvertWire = null;
            return wire;
        }

        protected override void OnMouseUp(MouseUpEvent evt)
        {
            base.OnMouseUp(evt);

            PortTooltipController.ClearCandidates(m_WireCheck);

            PortConnector portConnector = m_PortField.PortConnector;

            // Resolves the target again at the release point, since the pointer may have moved
            // after the last move event.
            SetConvertWireType(evt.mousePosition);

            if (m_CachePortFieldInTarget != null)
            {
                // The drop position is given in the target's local coordinates.
                Vector2 localPos = (m_CachePortFieldInTarget as VisualElement).WorldToLocal(evt.mousePosition);
                m_CachePortFieldInTarget.OnDrop(localPos, this);
                // Leaving right after the drop sends OnDragLeave and clears the target.
                SetConvertWireColorType();
            }
            else
            {
                Vector2 screenMousePosition = evt.mousePosition;
                GraphEditor graphEditor = m_NodeView.GetGraphEditor();

                // Releasing with Action into empty space, when the wire has a declared value type,
                // creates a reroute node instead of opening the menu.
                if (evt.actionKey)
                {
                    Type valueType = m_ConvertWire.DeclaredValueType;

                    if (valueType != null)
                    {
                        // Offsets the release point by half of RerouteNodeEditor.DefaultSize; for
                        // example a pointer at (300,200) with a 100 by 40 size gives (250,180).
                        Vector2 reroutePos = m_NodeView.WorldToContent(screenMousePosition) - RerouteNodeEditor.DefaultSize * 0.5f;

                        NodeEditor nodeEditor = graphEditor.AddNodeAtPosition(reroutePos, valueType, true,
                            property => RerouteDataPortConnector.SetRerouteType(valueType, portConnector, property));

                        Vector2 reroutePortPos = m_NodeView.ResolvePortAnchor(m_PortField);
                        // The converter position is the midpoint between the new node's position
                        // and the source port anchor.
                        Vector2 rerouteConvertPos = (reroutePos + reroutePortPos) * 0.5f;
                        UnityEditor.SerializedProperty nodeProperty = nodeEditor.NodeProperty;

                        new PortFieldAssignor()
                        {
                            PortField = m_PortField,
                            PortType = PortType,
                            GraphEditor = graphEditor,
                            ConvertNodePos = rerouteConvertPos
                        }.Assign(valueType, nodeProperty, true, null);
                        // Returns without TakeWire, so the ghost wire stays with the dragger and
                        // ClearGhostWire disposes it.
                        return;
                    }
                }

                // The menu path takes the wire, so the callback passed to ShowCreateMenu is what
                // disposes it.
                PortTooltipController convertWire = TakeWire();

                Vector2 scenePos = m_NodeView.WorldToContent(screenMousePosition);
                Vector2 menuPos = scenePos;

                // An input drag pushes the menu point 150 to the right; a port anchor at (100,50)
                // and a release at (300,150) give menuPos (450,150) and a converter position of
                // (275,100).
                if (PortType == PortType.Input)
                    menuPos.x += 150f;

                Vector2 portPos = m_NodeView.ResolvePortAnchor(m_PortField);
                Vector2 convertNodePos = (menuPos + portPos) * 0.5f;

                PortFieldAssignor assignor = new PortFieldAssignor()
                {
                    PortField = m_PortField,
                    PortType = PortType,
                    GraphEditor = graphEditor,
                    ConvertNodePos = convertNodePos
                };

                // ConvertibleTypeRegistry is disabled before the menu is shown and re-enabled in
                // the same callback that disposes the wire.
                ConvertibleTypeRegistry.enabled = false;

                graphEditor.ShowCreateMenu(screenMousePosition, assignor, MenuNameType.Ajustment,
                () =>
                {
                    ConvertibleTypeRegistry.enabled = true;
                    convertWire.Dispose();
                });
            }
        }

    }
}
