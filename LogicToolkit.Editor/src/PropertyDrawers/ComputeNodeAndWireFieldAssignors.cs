/*
 * Two static binders forward subscriptions to one KeyedUpdateDispatcher per target type. The
 * dispatcher is given add and remove delegates: compute nodes use their Recomputed event, and data
 * wires use AddChangedHandler and RemoveChangedHandler. IdentityComparer keys targets by
 * reference, so distinct objects that compare equal still get separate entries.
 */
using UnityEngine;
using UnityEditor;
using LogicToolkit;
using App.Blackboard.Data;

namespace PropertyDrawers
{
    internal static class ComputeNodeEventBinder
    {
        /// <summary>
        /// The first delegate attaches a callback to Recomputed and the second detaches it. The
        /// dispatcher is shared by every caller in the editor domain.
        /// </summary>
        static KeyedUpdateDispatcher<ComputeNodeBase> dispatcher = new KeyedUpdateDispatcher<ComputeNodeBase>(
            delegate(ComputeNodeBase obj, System.Action val) { obj.Recomputed += val; },
            delegate(ComputeNodeBase obj, System.Action val) { obj.Recomputed -= val; },
            IdentityComparer<ComputeNodeBase>.Instance());

        public static void Subscribe(ComputeNodeBase instance, System.Action callback)
        {
            dispatcher.Subscribe(instance, callback);
        }
        public static void Unsubscribe(ComputeNodeBase instance, System.Action callback)
        {
            dispatcher.Unsubscribe(instance, callback);
        }
    }

    /// <summary>
    /// Same pattern for data wires, but the wire exposes AddChangedHandler/RemoveChangedHandler methods
    /// rather than an event, so the add and remove delegates call those methods.
    /// </summary>
    internal static class DataWireEventBinder
    {
        static KeyedUpdateDispatcher<DataWire> dispatcher = new KeyedUpdateDispatcher<DataWire>(
            delegate(DataWire obj, System.Action val) { obj.AddChangedHandler(val); },
            delegate(DataWire obj, System.Action val) { obj.RemoveChangedHandler(val); },
            IdentityComparer<DataWire>.Instance());

        public static void Subscribe(DataWire instance, System.Action callback)
        {
            dispatcher.Subscribe(instance, callback);
        }
        public static void Unsubscribe(DataWire instance, System.Action callback)
        {
            dispatcher.Unsubscribe(instance, callback);
        }
    }
}
