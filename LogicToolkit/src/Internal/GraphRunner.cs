/*
 * Drives execution of a flow of nodes that begins at an output execute port, stepping through
 * nodes within one call and carrying deferred work across Update calls. Each entered node is bound
 * to the runner via SetTarget, and nodes move the flow on through QueueBlock or end it through
 * HandleExit; while a step is running, a queued node is stored and taken by the same loop instead
 * of recursing. Play state gates Pause, Resume, Stop and Update, and each state change fires the
 * port's TriggerWire. In the editor a Breakpoint helper can halt before a node and re-enter it
 * later. Instances are pooled, and Release resets all state.
 */
using System.Diagnostics;
using Core;
using LogicToolkit;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Pool;

namespace Internal
{
    [IgnoreGenerator]
    internal class GraphRunner
    {
        /// <summary>
        /// Editor-only helper that remembers the node a breakpoint stopped at, re-enters it on a
        /// later Update, and lets that re-entry pass the breakpoint once.
        /// </summary>
        private class Breakpoint
        {
            private readonly GraphRunner _Player;
            private ExecuteNode _RestartNode = null;
            private bool _ReceiveRestartEvent = false;

            public Breakpoint(GraphRunner player)
            {
                _Player = player;
            }

            /// <summary>
            /// True only while a break is pending and ActiveContextHolder reports an active
            /// context.
            /// </summary>
            public bool ShouldBreak()
            {
                return ActiveContextHolder.HasActiveContext() && _RestartNode != null;
            }

            public void RequestBreak()
            {
                _ReceiveRestartEvent = true;
            }

            /// <summary>
            /// With a break pending: if a request was flagged under an active context, consume it
            /// and return true so Update skips this frame; otherwise restore the node from before
            /// the break as executing and re-enter the stopped node, which passes the breakpoint
            /// because it equals _RestartNode.
            /// </summary>
            public bool TryResume()
            {
                if (_RestartNode != null)
                {
                    if (ActiveContextHolder.HasActiveContext() && _ReceiveRestartEvent)
                    {
                        _ReceiveRestartEvent = false;
                        return true;
                    }
                    _Player._ExecutingNode = _Player.GetEntryBlock();
                    _Player.EnterNodeWithoutCheckState(_RestartNode);
                }
                return false;
            }

            /// <summary>
            /// Breaks only for an ExecuteNode with a breakpoint that is not already the pending
            /// restart node; any other node clears a pending hit, so a breakpoint stops once per
            /// visit.
            /// </summary>
            public bool TryBreakAt(IBindable node)
            {
                if (node is ExecuteNode executeNode && executeNode.HasBreakPoint() && _RestartNode != executeNode)
                {
                    // With no executing node, Update and pause calls reach no node until the break
                    // is resumed.
                    _Player._ExecutingNode = null;
                    _RestartNode = executeNode;
                    _RestartNode.SetBreakPointHit(true);
                    // Debug.Break pauses the editor, and NodeEvents handlers learn which node
                    // stopped.
                    UnityEngine.Debug.Break();
                    NodeEvents.RaiseNode(_RestartNode);
                    return true;
                }
                else
                {
                    if (_RestartNode != null)
                    {
                        _RestartNode.SetBreakPointHit(false);
                        _RestartNode = null;
                    }
                    return false;
                }
                
            }

            public void ClearBreak()
            {
                _RestartNode = null;
                _ReceiveRestartEvent = false;
            }
        }

        /// <summary>
        /// Port the run started from; its NotifyFlow, TriggerWire, InvokeExit and target flow are
        /// used throughout the run.
        /// </summary>
        private OutputExecutePort _PlayingPort;
        private IBindable _ExecutingNode;
        /// <summary>
        /// Single slot for a node queued while a step is running; a later QueueBlock in the same
        /// step overwrites it.
        /// </summary>
        private IBindable _NextActionNode;
        /// <summary>
        /// True while EnterNodeWithoutCheckState is looping, so QueueBlock defers instead of
        /// recursing.
        /// </summary>
        private bool _Reentry;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IBindable _PreviousExecutingNode;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IBindable _NextExecutingNode;
        private ExecutionGuard _Guard;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PlayState _PlayState = PlayState.Stopped;
        private Breakpoint _RestartNodeProcess = null;
        /// <summary>
        /// Collection check on, default capacity 10, maximum size 10000; Reset runs when an
        /// instance is released.
        /// </summary>
        private static ObjectPool<GraphRunner> _Pool = new ObjectPool<GraphRunner>(() => new GraphRunner(), null, (instance) => instance.Reset(), null, true, 10, 10000);
        public static GraphRunner Acquire()
        {
            return _Pool.Get();   
        }
        public static void Release(GraphRunner instance)
        {
            _Pool.Release(instance);
        }

        /// <summary>
        /// Node that was executing before the current step; the breakpoint restores it on resume.
        /// </summary>
        internal IBindable GetEntryBlock()
        {
            return _PreviousExecutingNode;
        }

        internal IBindable GetExitBlock()
        {
            return _NextExecutingNode;
        }

        public PlayState GetState()
        {
            return _PlayState;
        }

        private void SetPlayState(PlayState state)
        {
            _PlayState = state;
        }

        /// <summary>
        /// Outside the editor this stays null, so breakpoints never apply in a player build.
        /// </summary>
        private Breakpoint GetRestartProcess()
        {
            if (UnityEngine.Application.isEditor)
            {
                _RestartNodeProcess ??= new Breakpoint(this);
            }
            return _RestartNodeProcess;
        }

        /// <summary>
        /// Fails without side effects when the runner is not stopped, the port is null, or the port
        /// has no target flow.
        /// </summary>
        public bool Start(OutputExecutePort port)
        {
            if (GetState() != PlayState.Stopped)
                return false; 
            
            if (port == null)
                return false;

            var entryNode = port.GetTargetFlow();
            if (entryNode == null)
                return false;

            _PlayingPort = port;
            var node = port.Node;
            // The guard from the player's debug settings limits how many nodes one call may step
            // through.
            _Guard = node.NodeGraph.Player.GetDebugSettings();
            SetPlayState(PlayState.Playing);
            _PlayingPort.TriggerWire();

            EnterNodeWithoutCheckState(entryNode);
            var restartProcess = GetRestartProcess();
            // A breakpoint hit during this first step under an active context flags a request, so
            // the next Update skips one frame before resuming.
            if (restartProcess != null && restartProcess.ShouldBreak())
            {
                restartProcess.RequestBreak();
            }

            return true;
        }

        /// <summary>
        /// Reuses the existing playing port, so Start must have run earlier or TriggerWire fails on
        /// a null port.
        /// </summary>
        internal void StartFrom(IBindable node)
        {
            if (_PlayState == PlayState.Stopped)
            {
                SetPlayState(PlayState.Playing);
                _PlayingPort.TriggerWire();
                QueueBlock(node);
            }
        }

        /// <summary>
        /// Each pass validates the previous node, may halt at a breakpoint, makes the new node
        /// current, notifies the port and binds the node to this runner, whose SetTarget may queue
        /// the next node. The loop ends when nothing is queued, the runner is stopped, the loop
        /// limit is reported, a breakpoint hits or the trial check fails.
        /// </summary>
        private void EnterNodeWithoutCheckState(IBindable newNode)
        {
            if (Trial.IsTrialExpired())
                return;
            
            // The local copy keeps the guard captured at entry even if _Guard is replaced during
            // the loop.
            ExecutionGuard backupGuard = _Guard;
            int iteration = 0;
            _Reentry = true;
            try
            {
                do
                {
                    // Set before the breakpoint check, so GetExitBlock reports the incoming node
                    // even when the step halts.
                    _NextExecutingNode = newNode;
                    _ExecutingNode?.Validate();

                    _PreviousExecutingNode = _ExecutingNode;

                    var restartProcess = GetRestartProcess();
                    if (restartProcess != null && restartProcess.TryBreakAt(newNode))
                        break;

                    _ExecutingNode = newNode;
                    _PlayingPort.NotifyFlow(_ExecutingNode);

                    _ExecutingNode?.SetTarget(this);

                    // A node that stopped the runner during SetTarget ends the loop; a null node
                    // entered from Stop always leaves here.
                    if (_PlayState == PlayState.Stopped)
                        break;

                    iteration++; 

                    // When the guard reports the limit, any node queued in this step stays in
                    // _NextActionNode for the next Update.
                    if (backupGuard.CheckLoopLimit(iteration, _ExecutingNode as Node)) 
                        break;

                    if (Trial.IsTrialExpired())
                        break;

                    // Cleared only after being taken, so an early break above leaves the queued
                    // node for ProcessActionNode.
                    newNode = _NextActionNode;
                    _NextActionNode = null;
                } while (newNode != null);
            }
            finally
            {
                // Reset even on an exception so later QueueBlock calls are not left deferring.
                _Reentry = false;
            }
        }

        /// <summary>
        /// A RestartNode loops back to the port's first node; any other exit stops this runner and,
        /// unless the port handles it or it is an ExitNode or null, passes it to the runner bound
        /// to the node that owns the port, so exits climb through nested runners.
        /// </summary>
        internal void HandleExit(FlowExitNode node)
        {
            if (node is RestartNode)
            {
                IBindable targetNode = _PlayingPort.GetTargetFlow();
                if (targetNode != null)
                    QueueBlock(targetNode);
            }
            else
            {
                Stop();
                if (_PlayingPort.InvokeExit(node))
                    return;

                if (node == null || node is ExitNode) 
                    return;

                GraphRunner subgraphPlayer = null;
                if (_PlayingPort.Node is IBindable ownerNode)
                {
                    subgraphPlayer = ownerNode.GetTarget();
                    subgraphPlayer?.HandleExit(node);
                }
            }
        }

        /// <summary>
        /// Runs a node left queued after a step broke off early.
        /// </summary>
        private void ProcessActionNode()
        {
            if (_NextActionNode != null)
            {
                IBindable backupActionQueue = _NextActionNode;
                _NextActionNode = null;
                EnterNodeWithoutCheckState(backupActionQueue);
            }
        }
        /// <summary>
        /// Outside a running step the node is entered at once.
        /// </summary>
        internal void QueueBlock(IBindable node)
        {
            if (_Reentry)
            {
                _NextActionNode = node;
            }
            else
            {
                EnterNodeWithoutCheckState(node);
            }
        }
        public void Pause()
        {
            if (GetState() == PlayState.Playing)
            {
                SetPlayState(PlayState.Paused);
                _PlayingPort.TriggerWire(); 

                if (_ExecutingNode is IPauseReceiver pauseReceiver)
                    SafeInvokeExtensions.SafeInvoke(pauseReceiver, true);
            }
        }
        public void Resume()
        {
            if (GetState() == PlayState.Paused)
            {
                SetPlayState(PlayState.Playing);

                _PlayingPort.TriggerWire();   

                if (_ExecutingNode is IPauseReceiver pauseReceiver)    
                    SafeInvokeExtensions.SafeInvoke(pauseReceiver, false);
            }
        }

        /// <summary>
        /// With a node current, drops any queued node and enters null, which validates the current
        /// node and leaves nothing executing.
        /// </summary>
        public void Stop()
        {
            if (GetState() != PlayState.Stopped)
            {
                SetPlayState(PlayState.Stopped);

                _PlayingPort.TriggerWire(); 
                if (_ExecutingNode != null)
                {
                    _NextActionNode = null;
                    EnterNodeWithoutCheckState(null);
                }
            }
        }

        public void Update()
        {
            if (Trial.IsTrialExpired())
                return;
            if (GetState() == PlayState.Playing)
            {
                var restartProcess = GetRestartProcess();
                // A consumed breakpoint request skips the rest of this frame.
                if (restartProcess != null && restartProcess.TryResume())
                {
                    return;
                }

                // Draining before and after the update callback runs a node queued earlier and one
                // queued by the callback within the same frame.
                ProcessActionNode();

                if (_ExecutingNode is IUpdateReceiver updateReceiver)
                    SafeInvokeExtensions.SafeInvoke(updateReceiver);

                ProcessActionNode();
            }
        }

        /// <summary>
        /// Called by the pool on release; the breakpoint helper is kept but its pending state is
        /// cleared.
        /// </summary>
        private void Reset()
        {
            _PlayingPort = null;
            _ExecutingNode = null;
            _NextActionNode = null;
            _Reentry = false;
            _PreviousExecutingNode = null;
            _NextExecutingNode = null;
            _PlayState = PlayState.Stopped;
            _Guard = null;

            _RestartNodeProcess?.ClearBreak();
        }
    }
}
