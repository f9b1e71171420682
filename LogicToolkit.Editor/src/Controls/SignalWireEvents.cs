/*
 * Routes signal wire subscriptions through one static keyed batch registry, which delivers lists
 * of SignalState to handlers such as SignalWireView. The registry attaches with
 * AddCompletedHandler, detaches with RemoveCompletedHandler, and keys wires with IdentityComparer.
 */
using App.Blackboard.Data;
using LogicToolkit;
using LogicToolkit.StateMachines;
using System;
using System.Collections.Generic;

namespace Controls
{
    internal static class SignalWireEvents
    {
        public static void SubscribeSignals(SignalWire wire, Action<List<SignalState>> handler)
        {
            registry.Subscribe(wire, handler);
        }

        public static void UnsubscribeSignals(SignalWire wire, Action<List<SignalState>> handler)
        {
            registry.Unsubscribe(wire, handler);
        }

        /// <summary>
        /// One shared instance, so a handler unsubscribes from the same registry it subscribed to.
        /// </summary>
        private static KeyedBatchRegistry<SignalWire, SignalState> registry = new KeyedBatchRegistry<SignalWire, SignalState>(
            static (wire, listener) => wire.AddCompletedHandler(listener),
            static (wire, listener) => wire.RemoveCompletedHandler(listener),
            IdentityComparer<SignalWire>.Instance());
    }
}
