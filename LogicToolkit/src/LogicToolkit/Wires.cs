/*
 * Defines the wire types for logic graphs: an abstract transitional base, an execute wire and a
 * transition wire. The execute wire relays play state and the current flow node to its listeners.
 * The transition wire carries an active flag with change notification. A serializable holder sets
 * a deserialized wire's identity to itself.
 */
using System;
using Core;
using Internal;

namespace LogicToolkit
{
    internal abstract class TransitionalWire : Wire
    {
    }
}
namespace Internal
{
    [Serializable]
    [LogicToolkit.IgnoreGenerator]
    internal class SerializedWireHolder : ManagedReference<LogicToolkit.Wire>
    {
        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // After deserialization the held wire's identity is set to this holder, so the wire
            // refers back to its container.
            if(GetManagedReference() != null)
            {
                GetManagedReference().identity = this;
            }
        }
    }
}
namespace LogicToolkit
{
    [PortArity(false, false)]
    internal class ExecuteWire : Wire
    {
        private PlayState _PlayState;
        private event Action<PlayState> _OnEnd;
        private event Action<IBindable> _OnExecuteStarted;
        internal IBindable flowNode;

        internal PlayState GetPlayState() => _PlayState;

        /// <summary>
        /// Play state is read from the output port only when it is an OutputExecutePort; any other
        /// port, or none, gives Stopped.
        /// </summary>
        private PlayState GetPlayingState()
        {
            return OutputPort is OutputExecutePort outputPort ? outputPort.PlayState : PlayState.Stopped;
        }

        public void AddFlowListener(Action<PlayState> callback) => _OnEnd += callback;
        public void RemoveFlowListener(Action<PlayState> callback) => _OnEnd -= callback;
        internal void AddFlowListener(Action<IBindable> callback) => _OnExecuteStarted += callback;
        internal void RemoveFlowListener(Action<IBindable> callback) => _OnExecuteStarted -= callback;
        /// <summary>
        /// Samples the output port's state into _PlayState before notifying, so listeners and
        /// GetPlayState see the same value.
        /// </summary>
        internal void Refresh()
        {
            _PlayState = GetPlayingState();
            _OnEnd?.Invoke(GetPlayState());
        }

        /// <summary>
        /// The node is stored before the event fires, so handlers reading flowNode see the new
        /// value.
        /// </summary>
        internal void SetFlowNode(IBindable lead)
        {
            flowNode = lead;
            _OnExecuteStarted?.Invoke(lead);
        }
    }

    /// <summary>
    /// Class representing wire connecting between nodes.
    /// </summary>
    [Serializable]
    [PortArity(false, true)]
    internal class TransitionWire : TransitionalWire, IActivatable
    {
        private bool _IsActive = false;

        /// <summary>
        /// Whether the condition is established or not.
        /// </summary>
        public bool IsActive { get => _IsActive;
            set
            {
                // Setting the same value is ignored, so handlers fire only on real changes.
                if(_IsActive == value)
                {
                    return;
                }
                _IsActive = value;
                _OnActivityChanged?.Invoke(value);
            }
        }

        private event Action<bool> _OnActivityChanged;

        public void AddCompletedHandler(Action<bool> callback) => _OnActivityChanged += callback;
        public void RemoveCompletedHandler(Action<bool> callback) => _OnActivityChanged -= callback;
    }
}
