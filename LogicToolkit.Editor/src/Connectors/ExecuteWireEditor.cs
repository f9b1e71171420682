/*
 * Draws a translucent overlay wire on the graph's overlay layer while this execute wire's play
 * state is not Stopped, tinted green for Playing and red for Failed, and removes it again once the
 * state returns to Stopped. OnWireChanged reads the current state, updates the overlay, then
 * registers OnPlayStateChanged and OnStepChanged with ExecuteWireRegistry; OnWireRemoved
 * unregisters both, drops the overlay and releases the tracked port. Step updates move the
 * overlay's end onto the first input execute port of the current node, by way of a layout callback
 * on that port. Play-state updates also recompute inputPortColor, then either set the drag wire's
 * accent directly or fade it to the new color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Blackboard.Data;
using Controls;
using LogicToolkit;
using LogicToolkit.Editors;
using Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Connectors
{
    [WireEditor(typeof(ExecuteWire))]
    class ExecuteWireEditor : PortTooltipController
    {
        /// <summary>
        /// Overlay for the running state; null whenever the state is Stopped or the wire has been
        /// removed.
        /// </summary>
        private WireView wireChip;
        /// <summary>
        /// Port whose layout callback is currently registered; it is set only through
        /// OnOutputPortChanged and cleared by ReleaseOutputPort.
        /// </summary>
        PortField outputPort;

        /// <summary>
        /// One delegate instance, so the object passed to AddLayoutCallback is the same one later
        /// passed to RemoveLayoutCallback.
        /// </summary>
        private readonly Action outputPortOnAction;

        /// <summary>
        /// Last state applied from the registry; CanEditInPlayMode and the color logic both read
        /// it.
        /// </summary>
        PlayState playState;

        /// <summary>
        /// Color the port had after the last update, used as the starting color of the next fade.
        /// </summary>
        private Color inputPortColor = Color.white;

        public ExecuteWireEditor()
        {
            outputPortOnAction = OnOutputPortOn;
        }

        protected override void OnWireChanged(Wire aWire)
        {
            // Only ExecuteWire carries a play state; any other wire leaves this editor unchanged.
            if (aWire is not ExecuteWire executeWire) return;

            // The state is read before subscribing, so the overlay matches the wire even if no
            // update ever arrives.
            playState = executeWire.GetPlayState();

            OnPlayStateChanged();

            ExecuteWireRegistry.SubscribeToPlayStates(executeWire, OnPlayStateChanged);
            ExecuteWireRegistry.SubscribeToPlayStates(executeWire, OnStepChanged);
        }

        private void OnPlayStateChanged()
        {
            if (playState == PlayState.Stopped)
            {
                if (wireChip != null)
                {
                    wireChip.RemoveFromHierarchy();
                    wireChip = null;
                }
            }
            else
            {
                // Green is the fallback for any non-Stopped state other than Failed.
                Color color = Color.green;

                switch (playState)
                {
                    case PlayState.Playing:
                        color = Color.green;
                        break;

                    case PlayState.Failed:
                        color = Color.red;
                        break;
                }

                // The overlay is built only once; later calls while still running only change its
                // color.
                if (wireChip == null)
                {
                    wireChip = new WireView(this);
                    wireChip.style.opacity = 0.5f;
                    // Pointer events pass through to the real wire underneath.
                    wireChip.pickingMode = PickingMode.Ignore;

                    wireChip.AddToClassList(StyleClass);

                    // Adds the value type's non-generic name as a style class, so the overlay
                    // picks up the same type styling as the wire.
                    string valueTypeClass = SearchUtility.GetNonGenericName(PortValueType);
                    wireChip.AddToClassList(valueTypeClass);

                    // The start always follows the real wire. The end follows it too until it is
                    // redirected to the current step's input execute port, when one is found.
                    wireChip.StartPoint = DragWire.StartPoint;
                    wireChip.StartDirection = DragWire.StartDirection;
                    wireChip.EndPoint = DragWire.EndPoint;
                    wireChip.EndDirection = DragWire.EndDirection;

                    // The overlay has no parent yet, so this returns without work; WireView lays
                    // itself out when it is attached by the Add below.
                    wireChip.ApplyLayout();

                    ExecuteWire executeWire = CurrentWire as ExecuteWire;
                    // A wire that already has a flow node redirects its end immediately instead of
                    // waiting for the next step update.
                    if (executeWire?.flowNode != null)
                    {
                        OnStepChanged(executeWire.flowNode);
                    }

                    EditorGraph.GetGraphView().GetOverlayLayer().Add(wireChip);
                }


                // Runs on every non-Stopped update; WireView ignores a color equal to the current
                // one.
                wireChip.AccentColor = color;
            }
        }

        public override bool CanEditInPlayMode()
        {
            // While the wire is Playing or Failed it cannot be edited, even if the base allows it.
            return base.CanEditInPlayMode() && this.playState == PlayState.Stopped;
        }

        protected override void OnOutputPortBound()
        {
            base.OnOutputPortBound();
            // Only the start follows the rebound output port; the end may be pinned to a step's
            // input port and is left alone.
            if (wireChip != null)
            {
                wireChip.StartPoint = DragWire.StartPoint;
                wireChip.StartDirection = DragWire.StartDirection;
                wireChip.ApplyLayout();
            }
        }

        protected override void OnWireRemoved(Wire aWire)
        {
            // Unsubscribing needs the ExecuteWire, but the overlay and port callback are cleaned
            // up for any wire.
            if(aWire is ExecuteWire executeWire)
            {
                ExecuteWireRegistry.UnsubscribeFromPlayStates(executeWire, OnPlayStateChanged);
                ExecuteWireRegistry.UnsubscribeFromPlayStates(executeWire, OnStepChanged);
            }

            if (wireChip != null)
            {
                wireChip.RemoveFromHierarchy();
                wireChip = null;
            }

            ReleaseOutputPort();
        }

        /// <summary>
        /// Only the last two entries are used: for a list of 5, skip is 3 and indices 3 and 4 are
        /// read; an empty list changes nothing. Each entry that differs from the current state
        /// becomes the state. Only a non-final entry sets inputPortColor here, because
        /// RefreshGraphView computes the color for the final one. For example, going from Stopped
        /// to [Playing, Failed] in a running graph sets green and then Failed, and refreshes.
        /// </summary>
        private void OnPlayStateChanged(List<PlayState> playStates)
        {
            bool hasChanged = false;
            var previousPlayState = this.playState;
            var skip = Mathf.Max(playStates.Count - 2, 0);
            for (int i = skip; i < playStates.Count; i++)
            {
                var playState = playStates[i];

                if (this.playState == playState)
                    continue;

                this.playState = playState;

                if (i != playStates.Count - 1)
                {
                    if (CurrentGraph.PlayState == PlayState.Stopped)
                    {
                        inputPortColor = Color.white;
                    }
                    else
                        switch (this.playState)
                        {
                            case PlayState.Stopped:
                                inputPortColor = Color.gray;
                                break;
                            case PlayState.Failed:
                                inputPortColor = Color.red;
                                break;
                            case PlayState.Playing:
                                inputPortColor = Color.green;
                                break;
                        }
                }

                hasChanged = true;
            }

            if (hasChanged)
            {
                OnPlayStateChanged();
                // With no fade in progress the view always refreshes; during a fade it refreshes
                // only if the final state differs from the one before this call.
                if (!IsColorFading() || this.playState != previousPlayState)
                {
                    RefreshGraphView();
                }
            }
        }

        private void OnStepChanged(List<Internal.IBindable> steps)
        {
            // Only the most recent step matters; Last() throws on an empty list.
            Internal.IBindable currentStep = steps.Last();
            OnStepChanged(currentStep);
        }
        private void OnStepChanged(Internal.IBindable currentStep)
        {
            // Without an overlay there is nothing to redirect, and steps that are not Node are
            // ignored.
            if (wireChip == null)
                return;

            Node node = currentStep as Node;
            if (node == null)
                return;

            NodeEditor nodeEditor;
            if (EditorGraph.TryGetNodeEditor(node.Id, out nodeEditor))
            {
                PortField outputPort = null;
                // Scans the ports in order and keeps the first one whose field type is
                // InputExecutePort. If none matches, null is passed on, which releases the
                // previous port and leaves the end where it was.
                for (int i = 0; i < nodeEditor.GetNodeView().GetPortCount(); i++)
                {
                    var port = nodeEditor.GetNodeView().GetPort(i);
                    if (port.PortConnector.FieldType == typeof(InputExecutePort))
                    {
                        outputPort = port;
                        break;
                    }
                }

                OnOutputPortChanged(outputPort);
            }
        }

        private void OnOutputPortChanged(PortField portField)
        {
            // Releases the previous port first, so at most one layout callback is registered at a
            // time.
            ReleaseOutputPort();

            outputPort = portField;

            if (outputPort != null)
            {
                outputPort.AddLayoutCallback(outputPortOnAction);

                // A port that is already laid out will not necessarily raise its callback, so the
                // end is placed right away.
                if (outputPort.IsLayoutReady())
                {
                    OnOutputPortOn();
                }
            }
        }

        private void ReleaseOutputPort()
        {
            if (outputPort != null)
            {
                outputPort.RemoveLayoutCallback(outputPortOnAction);
                outputPort = null;
            }
        }

        private void OnOutputPortOn()
        {
            // This also runs as a layout callback, after the overlay may already have been
            // removed.
            if (wireChip != null)
            {
                var drawingSurface = EditorGraph.GetGraphView();

                var portConnector = outputPort.PortConnector;
                var point = drawingSurface.ResolvePortAnchor(outputPort);

                wireChip.EndPoint = point;
                // A Reroute port gets a zero direction, which WireView draws without an end
                // handle; any other port gets a rightward end handle.
                wireChip.EndDirection = portConnector.PortType == PortType.Reroute
                    ? Vector2.zero
                    : PortConnector.RightDirection;

                wireChip.ApplyLayout();
            }
        }

        protected override void RefreshGraphView()
        {
            var previousColor = inputPortColor;
            bool switchWireColor = false;

            // A stopped graph resets the port to white, whatever this wire's last state.
            if (CurrentGraph.PlayState == PlayState.Stopped)
            {
                inputPortColor = Color.white;
            }
            else
            {
                switch (playState)
                {
                    case PlayState.Stopped:
                        inputPortColor = Color.gray;
                        break;
                    case PlayState.Failed:
                        inputPortColor = Color.red;
                        break;
                    case PlayState.Playing:
                        inputPortColor = Color.green;
                        // Playing skips the fade: the drag wire's accent is set to green at once.
                        switchWireColor=true;
                        break;
                }
            }

            // Any fade still running is stopped before the new color is set or faded to.
            StopColorFade();
            if (switchWireColor)
            {
                DragWire.AccentColor = inputPortColor;
            }
            else
             StartColorFade(previousColor, inputPortColor);
        }

        public override bool CanConnect(PortConnector aPortConnector, PortType aPortType, PortConnector wireConnector, Type fieldType)
        {
            // Anything the base accepts is accepted; the transition check below only adds cases.
            if (base.CanConnect(aPortConnector, aPortType, wireConnector, fieldType))
                return true;

            if (wireConnector == null)
                return false;

            // Puts the two connectors in input and output order, whichever side aPortType names.
            var inputPortConnector = aPortType == PortType.Input ? aPortConnector : wireConnector;
            var outputPortConnector = aPortType == PortType.Input ? wireConnector : aPortConnector;

            // Both connectors must belong to node editors known to the graph; otherwise the
            // connection is refused.
            if (!EditorGraph.TryGetNodeEditorFromProperty(inputPortConnector.Property, out var inputNodeEditor))
                return false;

            if (!EditorGraph.TryGetNodeEditorFromProperty(outputPortConnector.Property, out var outputNodeEditor))
                return false;

            return TransitionWireView.IsValidWireConnection(outputNodeEditor, outputPortConnector, inputNodeEditor, inputPortConnector, this, fieldType);
        }
    }
}
