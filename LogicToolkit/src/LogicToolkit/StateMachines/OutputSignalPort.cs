/*
 * Output port that sends On, Off or Unset signal states, either into a transition chain on the
 * owning state or along connected signal wires; repeating the last state does nothing. Each send
 * installs an expiration that decides when the signal falls back to Unset. Evaluating resets when
 * the port is deactivated, Once at the next Commit, and ActiveNode when the owning node's
 * completed handler reports false. Any other expiration resets only through Reset. _RoutingActive
 * marks that an expiration is installed, and ApplyNormalExpiration removes it before another is
 * installed or on Reset.
 */
using System;
using Core;
using EncodedStrings;
using Internal;
using UnityEngine;
using UnityEngine.Pool;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [AllowedWireTypes(new[] { typeof(TransitionWire), typeof(SignalWire) })]
    [UssClass("signal-port")]
    public class OutputSignalPort : TransitionalPort, IOutputSink, IOutputPort, IConnectablePort, IActivatable
    {
        // Serialized default used by Send(bool); Expiration holds the expiration currently in
        // effect.
        [SerializeField]
        private SignalExpiration _Expiration = SignalExpiration.Evaluating;
        internal static string Property_Expiration => nameof(_Expiration);

        // Last state sent. It starts as Unset, so a Reset before any Send propagates nothing.
        private SignalState _LastSignal = SignalState.Unset;
        private Action<bool> _IsActiveChangedAction;
        // Cached so that the same delegate instance can later be removed from the node.
        private Action<bool> _NormalExpirationHandler;

        internal static string DefaultPortName => StringTable.GetString139();

        public SignalExpiration Expiration { get; private set; } = SignalExpiration.Evaluating;

        void IActivatable.AddCompletedHandler(Action<bool> handler)
        {
            _IsActiveChangedAction += handler;
        }

        void IActivatable.RemoveCompletedHandler(Action<bool> handler)
        {
            _IsActiveChangedAction -= handler;
        }

        private bool _IsActive = false;
        bool IActivatable.IsActive
        {
            get => _IsActive;
            // Only a real change acts: deactivating with Evaluating expiration resets the signal,
            // and then listeners receive the new value.
            set
            {
                if (_IsActive == value) return;
                _IsActive = value;

                if (_IsActive)
                {
                    ApplyActiveExpiration();
                }
                else
                {
                    RestoreInactiveExpiration();
                }

                _IsActiveChangedAction?.Invoke(_IsActive);
            }
        }

        private bool _RoutingActive = false;

        private void ApplyActiveExpiration()
        {
        }

        private void RestoreInactiveExpiration()
        {
            if (Expiration == SignalExpiration.Evaluating)
            {
                Reset();
            }
        }

        // Does nothing when the state repeats the last one. An On signal first tries a transition
        // chain on the owning execute node, or on a signal evaluation node's owner state, and
        // stops if that returns true. Otherwise each signal wire gets the state in order until one
        // returns true, and later wires are skipped. The state is recorded before either step, so
        // resending it won't retry.
        private bool SignalWires(SignalState signal)
        {
            if (_LastSignal == signal)
            {
                return false;
            }

            _LastSignal = signal;
            bool isOn = signal == SignalState.On;

            if (isOn)
            {
                ExecuteNode execNode = Node as ExecuteNode;
                if (execNode == null && Node is SignalEvaluationNodeBase evalNode)
                {
                    execNode = evalNode.OwnerState;
                }

                if (execNode != null && execNode.RunTransitionChain(this, false))
                {
                    return true;
                }
            }

            //signal the wires
            for (int i = 0; i < ConnectedWiresCount; i++)
            {
                if (GetConnectedWireAt(i) is not SignalWire wire)
                {
                    continue;
                }

                if (wire.Propagate(signal))
                {
                    return true;
                }
            }

            return false;
        }

        // Reset removes this handler while it is being invoked; that doesn't affect the running
        // invocation, because delegates are immutable.
        private void NormalExpirationChange(bool active)
        {
            if (!active)
            {
                Reset();
            }
        }

        // Removes the installed expiration, unsubscribing from the node for ActiveNode; does
        // nothing when none is installed.
        private void ApplyNormalExpiration()
        {
            if (!_RoutingActive)
            {
                return;
            }

            IActivatable provider;
            switch (Expiration)
            {
                case SignalExpiration.ActiveNode:
                    provider = Node as IActivatable;
                    if (provider != null)
                    {
                        if (_NormalExpirationHandler != null)
                            provider.RemoveCompletedHandler(_NormalExpirationHandler);
                    }
                    break;
            }

            _RoutingActive = false;
        }

        // Keeps an identical installed expiration. Otherwise it removes the old one and installs
        // the new one, subscribing to the owning node's completion for ActiveNode.
        private void ApplyNormalExpirationState(SignalExpiration expiration)
        {
            if (_RoutingActive && Expiration == expiration) return;

            ApplyNormalExpiration();
            _RoutingActive = true;
            Expiration = expiration;

            switch (Expiration)
            {
                case SignalExpiration.ActiveNode:
                    var provider = Node as IActivatable;
                    if (provider != null)
                    {
                        if (_NormalExpirationHandler == null)
                        {
                            _NormalExpirationHandler = NormalExpirationChange;
                        }
                        provider.AddCompletedHandler(_NormalExpirationHandler);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends a signal through all connected <see cref="SignalWire"/>s.
        /// </summary>
        /// <param name="signal">The value to send.</param>
        /// <param name="expiration">Denotes when the signal should expire.</param>
        public bool Send(bool signal, SignalExpiration expiration)
        {
            // Example: Send(true, Once) installs Once and sends On; the next Commit resets the
            // signal to Unset.
            ApplyNormalExpirationState(expiration);
            return SignalWires(signal ? SignalState.On : SignalState.Off);
        }

        /// <summary>
        /// Sends a signal through all connected <see cref="SignalWire"/>s with the <see cref="Expiration"/> set on the port.
        /// </summary>
        /// <param name="signal">The value to send.</param>
        public bool Send(bool signal)
        {
            return Send(signal, _Expiration);
        }

        /// <summary>
        /// Resets a value back to <see cref="SignalState.Unset"/>. Typically coupled only with a <see cref="SignalExpiration.Manual"/> expiration.
        /// </summary>
        public void Reset()
        {
            // Removes the expiration first, so a later Send installs it afresh.
            ApplyNormalExpiration();
            SignalWires(SignalState.Unset);
        }

        void IOutputSink.Commit()
        {
            // Only an installed Once expiration resets here.
            if (_RoutingActive && Expiration == SignalExpiration.Once)
            {
                Reset();
            }
        }
    }
}
