/*
 * Debounces payload-free notifications so that handlers run at most once per editor tick, however
 * many times the source fires. A pooled UpdateSlot is ticked by EditorApplication.update while it
 * is rented. SetDirty only sets a flag, and the next tick invokes every registered action and
 * clears the flag. KeyedUpdateDispatcher keeps one slot per key, hooking the source's SetDirty on
 * the first subscribe and unhooking, removing and pooling the slot on the last unsubscribe. The
 * static registries in PropertyDrawers bind this to concrete sources, except ProgressRegistry,
 * which uses the payload-carrying KeyedBatchRegistry.
 */
using System.Collections.Generic;
using App.Blackboard.Data;
using LogicToolkit;
using UnityEditor;
using UnityEngine.Pool;

namespace App.Blackboard.Data
{
    /// <summary>
    /// Using pool
    /// </summary>
    internal class UpdateSlot
    {
        /// <summary>
        /// As with ListBatcher, the pool hooks attach Update on get and detach it on release, so
        /// only rented slots are ticked.
        /// </summary>
        static ObjectPool<UpdateSlot> Pool = new(
            createFunc: () => new UpdateSlot(),

            actionOnGet: eventData =>
            {
                EditorApplication.update += eventData.Update;
            },

            actionOnRelease: eventData =>
            {
                EditorApplication.update -= eventData.Update;
            });

        public static UpdateSlot Get()
        {
            return Pool.Get();
        }

        public static void Release(UpdateSlot value)
        {
            Pool.Release(value);
        }

        /// <summary>
        /// The dispatcher modifies this list directly; a handler added twice runs twice per flush.
        /// </summary>
        public List<System.Action> ActionList = new();
        bool Dirty = false;

        UpdateSlot()
        {
            // Constructor can not public when use pool
        }
        
        /// <summary>
        /// This method is the callback given to the source. For example, five SetDirty calls before
        /// a tick still cause exactly one run of each action.
        /// </summary>
        public void SetDirty()
        {
            Dirty = true;
        }

        void Update()
        {
            if (!Dirty)
            {
                return;
            }

            // Actions must not add or remove handlers on this slot while it dispatches, because
            // the List is being enumerated.
            foreach (System.Action action in ActionList)
            {
                action?.Invoke();
            }

            // The reset comes after the loop, so a SetDirty raised by one of the actions during
            // dispatch is overwritten and does not cause another run.
            Dirty = false;
        }
    }

    /// <summary>
    /// Mirrors KeyedBatchRegistry, but handlers take no arguments and the source is given the
    /// slot's SetDirty.
    /// </summary>
    internal class KeyedUpdateDispatcher<TKey>
    {
        Dictionary<TKey, UpdateSlot> m_EvenDataDics;
        System.Action<TKey, System.Action> m_Subscribe;
        System.Action<TKey, System.Action> m_Unsubscribe;

        public KeyedUpdateDispatcher(System.Action<TKey, System.Action> subscribe, System.Action<TKey, System.Action> unsubscribe, IEqualityComparer<TKey> comparer = null)
        {
            m_Subscribe = subscribe;
            m_Unsubscribe = unsubscribe;
            m_EvenDataDics = new(comparer);
        }

        public void Subscribe(TKey obj, System.Action handler)
        {
            // Only the first subscription for a key rents a slot and hooks the source.
            if (!m_EvenDataDics.TryGetValue(obj, out UpdateSlot eventData))
            {
                eventData = UpdateSlot.Get();
                m_Subscribe?.Invoke(obj, eventData.SetDirty);
                m_EvenDataDics.Add(obj, eventData);
            }

            eventData.ActionList.Add(handler);
        }

        public void Unsubscribe(TKey obj, System.Action handler)
        {
            if (m_EvenDataDics.TryGetValue(obj, out UpdateSlot eventData))
            {
                eventData.ActionList.Remove(handler);
                // The last handler for a key unhooks the source with an equal SetDirty delegate,
                // drops the key and returns the slot to the pool.
                if (eventData.ActionList.Count == 0)
                {
                    m_Unsubscribe?.Invoke(obj, eventData.SetDirty);
                    m_EvenDataDics.Remove(obj);
                    UpdateSlot.Release(eventData);
                }
            }
        }
    }
}

namespace PropertyDrawers
{
    internal static class ValueChangeRegistry
    {
        /// <summary>
        /// The comparer is null, so SubGraphCaller keys are matched by their default equality
        /// rather than by reference.
        /// </summary>
        static KeyedUpdateDispatcher<Internal.SubGraphCaller> ValueChangedDispatcher = new(
            (value, handler) => value.AddActivatedHandler(handler),
            (value, handler) => value.RemoveActivatedHandler(handler),
            null);

        public static void Subscribe(Internal.SubGraphCaller value, System.Action handler)
        {
            ValueChangedDispatcher.Subscribe(value, handler);
        }

        public static void Unsubscribe(Internal.SubGraphCaller value, System.Action handler)
        {
            ValueChangedDispatcher.Unsubscribe(value, handler);
        }
    }

    internal static class AssignorEventRegistry
    {
        /// <summary>
        /// Keys are matched by reference, so each evaluator instance gets its own slot.
        /// </summary>
        static KeyedUpdateDispatcher<Core.IOperationEvaluator> ActivationChangedDispatcher = new(
            (component, handler) => component.AddChangedHandler(handler),
            (component, handler) => component.SetSatisfiedChangedHandler(handler),
            IdentityComparer<Core.IOperationEvaluator>.Instance());

        public static void Subscribe(Core.IOperationEvaluator component, System.Action handler)
        {
            ActivationChangedDispatcher.Subscribe(component, handler);
        }

        public static void Unsubscribe(Core.IOperationEvaluator component, System.Action handler)
        {
            ActivationChangedDispatcher.Unsubscribe(component, handler);
        }
    }

    internal static class NodeGraphEventRegistry
    {
        /// <summary>
        /// Keys are matched by reference, so each graph instance gets its own slot.
        /// </summary>
        static KeyedUpdateDispatcher<NodeGraph> NodeGraphChangedDispatcher = new(
            (graph, handler) => graph.AddPauseListener(handler),
            (graph, handler) => graph.RemovePauseListener(handler),
            IdentityComparer<NodeGraph>.Instance());

        public static void Subscribe(NodeGraph graph, System.Action handler)
        {
            NodeGraphChangedDispatcher.Subscribe(graph, handler);
        }

        public static void Unsubscribe(NodeGraph graph, System.Action handler)
        {
            NodeGraphChangedDispatcher.Unsubscribe(graph, handler);
        }
    }
    
    internal static class ProgressRegistry
    {
        /// <summary>
        /// Progress values arrive as a payload, so this uses the batching registry and passes each
        /// tick's floats as a list.
        /// </summary>
        static KeyedBatchRegistry<ProgressPlayer, float> ProgressChangedDispatcher = new(
            (component, handler) => component.AddProgressHandler(handler),
            (component, handler) => component.RemoveProgressHandler(handler),
            IdentityComparer<ProgressPlayer>.Instance());

        public static void SubscribeToProgress(ProgressPlayer component, System.Action<List<float>> handler)
        {
            ProgressChangedDispatcher.Subscribe(component, handler);
        }

        public static void UnsubscribeFromProgress(ProgressPlayer component, System.Action<List<float>> handler)
        { 
            ProgressChangedDispatcher.Unsubscribe(component, handler);
        }
    }
}
