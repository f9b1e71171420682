using System;
using Internal;

namespace LogicToolkit
{
    /// <summary>
    /// Port that outputs execution timing.
    /// </summary>
    [Serializable]
    [AllowedWireTypes(typeof(ExecuteWire))]
    [UssClass("execute-port")]
    public class OutputExecutePort : Port, IOutputPort
    {
        /// <summary>
        /// Restart in PlayStart only queues _Lead; OnPlay then drives the restart loop, so restarts
        /// requested during start do not nest.
        /// </summary>
        private PlayingState _PlayingState;
        private Func<OutputExecutePort, FlowExitNode, bool> _OnExit;
        private GraphRunner _ExecutionNestBridge;
        private IBindable _Lead;
        [NonSerialized]
        private ExecuteWire _Wire;
        [NonSerialized]
        private IBindable _InputDataPort;

        /// <summary>
        /// Gets the execution state of the port output.
        /// </summary>
        public PlayState PlayState => _ExecutionNestBridge?.GetState() ?? PlayState.Stopped;

        /// <summary>
        /// Starts the execution of this port.
        /// </summary>
        /// <returns>Returns if there is a destination to execute and the setting is correct.</returns>
        public bool Play(Func<OutputExecutePort, FlowExitNode, bool> onExit)
        {
            _OnExit = onExit;
            // The runner is reused across plays and returned to the pool only by Stop.
            _ExecutionNestBridge ??= GraphRunner.Acquire();
            _PlayingState = PlayingState.PlayStart;
            _Lead = null;

            EnsureWire();

            if(_ExecutionNestBridge.Start(this))
            {
                OnPlay();
                return true;
            }

            // When Start fails, the state is set to Stopping, so later Restart calls do not queue
            // a restart.
            _PlayingState = PlayingState.Stopping;
            return false;
        }

        /// <summary>
        /// Runs restarts queued during start one after another, each time taking the single queued
        /// _Lead.
        /// </summary>
        private void OnPlay()
        {
            var debugSettings = Node.Player.GetDebugSettings();
            var loopCount = 0;

            // Continue execution while restart is requested.
            while(_PlayingState == PlayingState.Restart)
            {
                // Use the next execution destination subject to restart.
                if (_Lead != null)
                {
                    _PlayingState = PlayingState.PlayStart;

                    // Copy the next execution destination and disable it next time.
                    var lead = _Lead;
                    _Lead = null;

                    // Restart the execution.
                    _ExecutionNestBridge.StartFrom(lead);
                }
                // Abort execution if the next execution destination is not set.
                else
                {
                    _PlayingState = PlayingState.Stopping;
                    break;
                }

                loopCount++;
                // The loop limit check stops a chain of restarts that keeps queueing itself; when
                // it fires, the method returns early and the state stays PlayStart.
                if(debugSettings.CheckLoopLimit(loopCount, Node))
                {
                    return;
                }
            }

            // Transition to Playing state if execution is not interrupted by restart.
            if(_PlayingState == PlayingState.PlayStart)
            {
                _PlayingState = PlayingState.Playing;
            }
        }

        /// <summary>
        /// Restarts execution of the port connection destination.
        /// </summary>
        /// <returns>Returns true if the destination of the port connection is specified.</returns>
        public bool Restart()
        {
            // Cannot restart if not playing.
            if(_ExecutionNestBridge == null)
            {
                return false;
            }

            EnsureWire();
            var execPort = GetTargetFlow();
            if(execPort == null)
            {
                return false;
            }

            // During PlayStart, Restart is deferred to the OnPlay loop; once Playing, it jumps
            // straight away. Stopping and an already queued Restart are left as they are.
            switch(_PlayingState)
            {
                case PlayingState.PlayStart:
                    _Lead = execPort;
                    _PlayingState = PlayingState.Restart;
                    break;
                
                case PlayingState.Playing:
                    _Lead = null;
                    _ExecutionNestBridge.StartFrom(execPort);
                    break;

                default:
                    // Cannot change the intention of stop Stopping or Restart.
                    break;
            }

            return true;
        }

        private void EnsureWire()
        {
            if(_Wire == null)
            {
                _Wire = this.GetConnectedWire<ExecuteWire>();
            }
        }

        internal bool InvokeExit(FlowExitNode node)
        {
            return _OnExit?.Invoke(this, node) ?? false;
        }

        internal void TriggerWire()
        {
            EnsureWire();
            _Wire?.Refresh();
        }

        internal void NotifyFlow(IBindable node)
        {
            EnsureWire();
            _Wire?.SetFlowNode(node);
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public void Update()
        {
            // Continue the execution if it is set to Restart from the destination node.
            if(_ExecutionNestBridge != null && _PlayingState == PlayingState.Restart)
            {
                OnPlay();
            }

            // Update execution source
            _ExecutionNestBridge?.Update();
        }

        /// <summary>
        /// Stops the execution of this playback and releases all resources.
        /// </summary>
        public void Stop()
        {
            // Stop releases the runner to the pool, so after Stop, PlayState reports Stopped and
            // Restart returns false.
            if(_ExecutionNestBridge != null)
            {
                _PlayingState = PlayingState.Stopping;
                _ExecutionNestBridge.Stop();
                GraphRunner.Release(_ExecutionNestBridge);
                _ExecutionNestBridge = null;
            }
        }

        /// <summary>
        /// Pauses execution.
        /// </summary>
        public void Pause()
        {
            _ExecutionNestBridge?.Pause();
        }

        /// <summary>
        /// Resumes execution from the paused state.
        /// </summary>
        public void Resume()
        {
            _ExecutionNestBridge?.Resume();
        }

        /// <summary>
        /// Gets the port on the destination of the execution after a conditional branch.
        /// </summary>
        /// <returns>Returns the port on the destination of the execution after a conditional branch</returns>
        internal IBindable GetTargetFlow()
        {
            if(_InputDataPort == null)
            {
                EnsureWire();
                var inputPort = _Wire?.InputPort as PortBase;
                if(inputPort == null)
                {
                    return null;
                }

                if(inputPort.Node is not IBindable node)
                {
                    return null;
                }

                _InputDataPort = node;
            }
            return _InputDataPort;
        }

        /// <summary>
        /// Set Wire and InputPort to null.
        /// </summary>
        private protected override void GetName()
        {
            base.GetName();
            _Wire = null;
            _InputDataPort = null;
        }

        private enum PlayingState
        {
            /// <summary>
            /// Stop processing from this point.
            /// </summary>
            Stopping,

            /// <summary>
            /// Maintains a procedure handling a game runtime state conversion just before Playing.
            /// </summary>
            PlayStart,

            /// <summary>
            /// State in which the ExecutionRunner is created and node execution is allowed.
            /// </summary>
            Playing,

            /// <summary>
            /// Restart processing.
            /// </summary>
            Restart,
        }
    }
}
