/*
 * Routes behavior-tree wire state subscriptions through one static keyed batch registry. The
 * registry attaches to a wire with AddStateChangedHandler, detaches with
 * RemoveStateChangedHandler, and keys wires with IdentityComparer. Handlers receive lists of
 * BehaviorTreeState.
 */
using App.Blackboard.Data;
using LogicToolkit.BehaviorTrees;
using System;
using System.Collections.Generic;

namespace Controls
{
    internal static class BehaviorTreeWireEvents
    {
        public static void SubscribeBehaviorTree(BehaviorTreeWire wire, Action<List<BehaviorTreeState>> handler)
        {
            registry.Subscribe(wire, handler);
        }

        public static void UnsubscribeBehaviorTree(BehaviorTreeWire wire, Action<List<BehaviorTreeState>> handler)
        {
            registry.Unsubscribe(wire, handler);
        }

        /// <summary>
        /// Built once per domain and shared by every caller of both methods, so subscribe and
        /// unsubscribe calls always reach the same registry.
        /// </summary>
        private static KeyedBatchRegistry<BehaviorTreeWire, BehaviorTreeState> registry = new KeyedBatchRegistry<BehaviorTreeWire, BehaviorTreeState>(
            static (wire, listener) => wire.AddStateChangedHandler(listener),
            static (wire, listener) => wire.RemoveStateChangedHandler(listener),
            IdentityComparer<BehaviorTreeWire>.Instance());
    }
}
