/*
 * Collects values that event sources push between editor ticks and hands each batch to listeners
 * once per editor update. A pooled ListBatcher<T> is attached to EditorApplication.update while it
 * is rented and detached when it is released. Its Add appends a value and marks it dirty, and its
 * Update passes the same list to every listener and then clears it. BatchedListRegistry keeps one
 * batcher for a single global source, and KeyedBatchRegistry keeps one batcher per key. Both hook
 * a source's callback on the first subscriber, and when the last listener leaves they unhook it
 * and return the batcher to the pool. The static registries at the end bind these helpers to
 * concrete sources.
 */
using System.Collections.Generic;
using LogicToolkit;
using UnityEditor;
using UnityEngine.Pool;

namespace App.Blackboard.Data
{
    /// <summary>
    /// When doing debounce processing(every editor update), list data cannot allocate memory every update.
    /// Instead, it has to be eliminated after one round of processing to prevent memory allocation to the extreme. 
    /// </summary>
    internal class ListBatcher<T>
    {
        /// <summary>
        /// The pool's get and release hooks attach and detach Update, so the editor ticks only
        /// batchers that are currently rented; a batcher sitting in the pool receives no updates.
        /// </summary>
        static ObjectPool<ListBatcher<T>> Pool = new(
            createFunc: () => new ListBatcher<T>(),

            actionOnGet: eventData =>
            {
                EditorApplication.update += eventData.Update;
            },

            actionOnRelease: eventData =>
            {
                EditorApplication.update -= eventData.Update;
            });

        public static ListBatcher<T> Get()
        {
            return Pool.Get();
        }

        /// <summary>
        /// Release only detaches Update and clears neither list; the registries in this file
        /// release a batcher only after its last listener has been removed, so Listeners is empty
        /// when the batcher is reused.
        /// </summary>
        public static void Release(ListBatcher<T> value)
        {
            Pool.Release(value);
        }

        /// <summary>
        /// The registries modify this list directly. Duplicates are allowed: a handler added twice
        /// is invoked twice per flush, and each Remove drops one occurrence.
        /// </summary>
        public List<System.Action<List<T>>> Listeners = new();
        /// <summary>
        /// One list is reused across every flush, and listeners receive this same instance. A
        /// listener that keeps the reference will find it emptied once dispatch ends.
        /// </summary>
        List<T> DispatchData = new();
        bool Dirty = false;

        ListBatcher()
        {
            // Constructor can not public when use pool
        }
        
        /// <summary>
        /// This method is the callback handed to the source. For example, three Add calls between
        /// two ticks produce a single Update that passes a 3-element list to each listener.
        /// </summary>
        public void Add(T value)
        {
            Dirty = true;
            DispatchData.Add(value);
        }

        /// <summary>
        /// Runs on every editor tick while the batcher is rented, and returns at once unless Add
        /// was called since the last flush.
        /// </summary>
        void Update()
        {
            if (!Dirty)
            {
                return;
            }

            // Listeners must not subscribe or unsubscribe on this same batcher during dispatch,
            // because modifying a List while foreach enumerates it throws.
            foreach (System.Action<List<T>> action in Listeners)
            {
                action?.Invoke(DispatchData);
            }

            // The reset and clear run only after every listener has returned. If a listener
            // throws, Dirty stays set and the data is kept.
            Dirty = false;
            DispatchData.Clear();
        }
    }

    /// <summary>
    /// Batches a single source that takes no key, renting one batcher lazily and sharing it among
    /// all handlers.
    /// </summary>
    internal class BatchedListRegistry<T>
    {
        /// <summary>
        /// Null while there are no handlers; a non-null value means the batcher's Add is attached
        /// to the source.
        /// </summary>
        ListBatcher<T> m_EvenData;
        System.Action<System.Action<T>> m_Subscribe;
        System.Action<System.Action<T>> m_Unsubscribe;

        /// <summary>
        /// Both delegates receive the batcher's Add as the callback. If either is null, that hook
        /// is skipped.
        /// </summary>
        public BatchedListRegistry(System.Action<System.Action<T>> subscribe, System.Action<System.Action<T>> unsubscribe)
        {
            m_Subscribe = subscribe;
            m_Unsubscribe = unsubscribe;
        }

        public void Subscribe(System.Action<List<T>> handler)
        {
            // Only the first subscriber rents a batcher and attaches it to the source; later
            // subscribers just join its listener list.
            if (m_EvenData == null)
            {
                m_EvenData = ListBatcher<T>.Get();
                m_Subscribe?.Invoke(m_EvenData.Add);
            }

            m_EvenData.Listeners.Add(handler);
        }

        public void Unsubscribe(System.Action<List<T>> handler)
        {
            if (m_EvenData != null)
            {
                m_EvenData.Listeners.Remove(handler);
                // When the last handler leaves, the source is unhooked and the batcher is pooled.
                // The field is nulled so that the next Subscribe starts over with a fresh rent and
                // hook.
                if (m_EvenData.Listeners.Count == 0)
                {
                    // This creates a new delegate for the same Add method on the same instance,
                    // which compares equal to the one given at subscribe time, so the source can
                    // remove it.
                    m_Unsubscribe?.Invoke(m_EvenData.Add);
                    ListBatcher<T>.Release(m_EvenData);
                    m_EvenData = null;
                }
            }
        }
    }
    
    /// <summary>
    /// When doing debounce processing(every editor update), list data cannot allocate memory every update.
    /// Instead, it has to be eliminated after one round of processing to prevent memory allocation to the extreme. 
    /// </summary>
    internal class KeyedBatchRegistry<TKey, TValue>
    {
        /// <summary>
        /// One batcher per key. With a null comparer, the dictionary uses the key type's default
        /// equality.
        /// </summary>
        Dictionary<TKey, ListBatcher<TValue>> m_EvenDataDics;
        System.Action<TKey, System.Action<TValue>> m_Subscribe;
        System.Action<TKey, System.Action<TValue>> m_Unsubscribe;

        public KeyedBatchRegistry(System.Action<TKey, System.Action<TValue>> subscribe, System.Action<TKey, System.Action<TValue>> unsubscribe, IEqualityComparer<TKey> comparer = null)
        {
            m_Subscribe = subscribe;
            m_Unsubscribe = unsubscribe;
            m_EvenDataDics = new(comparer);
        }

        public void Subscribe(TKey obj, System.Action<List<TValue>> handler)
        {
            // The first subscription for a key rents a batcher and hooks the source for that key
            // only.
            if (!m_EvenDataDics.TryGetValue(obj, out ListBatcher<TValue> dataStruct))
            {
                dataStruct = ListBatcher<TValue>.Get();
                m_Subscribe?.Invoke(obj, dataStruct.Add);
                m_EvenDataDics.Add(obj, dataStruct);
            }

            dataStruct.Listeners.Add(handler);
        }

        public void Unsubscribe(TKey obj, System.Action<List<TValue>> handler)
        {
            if (m_EvenDataDics.TryGetValue(obj, out ListBatcher<TValue> evenData))
            {
                evenData.Listeners.Remove(handler);
                // The last handler for this key triggers unhooking, removal from the map and
                // return to the pool, so a later Subscribe on the same key starts fresh.
                if (evenData.Listeners.Count == 0)
                {
                    m_Unsubscribe?.Invoke(obj, evenData.Add);
                    m_EvenDataDics.Remove(obj);
                    ListBatcher<TValue>.Release(evenData);
                }
            }
        }
    }

    /// <summary>
    /// Keys match only when they are the same reference, so distinct objects that override Equals
    /// to compare equal still get separate batchers. Equal references always give equal hash codes,
    /// which keeps this comparer consistent.
    /// </summary>
    internal class IdentityComparer<T> : IEqualityComparer<T>
    {
        private static IdentityComparer<T> instance;

        /// <summary>
        /// Lazily creates one instance per T on first use and returns that instance every time
        /// after.
        /// </summary>
        public static IdentityComparer<T> Instance()
        {
            instance ??= new IdentityComparer<T>();
            return instance;
        }

        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }
    }
    
    /// <summary>
    /// Keeps two keyed registries per wire, one for PlayState values and one for Internal.IBindable
    /// values. Each hooks the wire through the AddFlowListener overload that matches its handler
    /// type.
    /// </summary>
    internal static class ExecuteWireRegistry
    {
        static KeyedBatchRegistry<ExecuteWire, PlayState> PlayStateChangedDispatcher = new(
            (wire, handler) => wire.AddFlowListener(handler),
            (wire, handler) => wire.RemoveFlowListener(handler),
            IdentityComparer<ExecuteWire>.Instance());

        static KeyedBatchRegistry<ExecuteWire, Internal.IBindable> ExecuteStateChangedDispatcher = new(
            (wire, handler) => wire.AddFlowListener(handler),
            (wire, handler) => wire.RemoveFlowListener(handler),
            IdentityComparer<ExecuteWire>.Instance());

        public static void SubscribeToPlayStates(ExecuteWire wire, System.Action<List<PlayState>> handler)
        {
            PlayStateChangedDispatcher.Subscribe(wire, handler);
        }

        public static void UnsubscribeFromPlayStates(ExecuteWire wire, System.Action<List<PlayState>> handler)
        {
            PlayStateChangedDispatcher.Unsubscribe(wire, handler);
        }

        /// <summary>
        /// This overload shares the PlayStates name, but because it takes an IBindable list
        /// handler, overload resolution routes it to the second registry.
        /// </summary>
        public static void SubscribeToPlayStates(ExecuteWire wire, System.Action<List<Internal.IBindable>> handler)
        {
            ExecuteStateChangedDispatcher.Subscribe(wire, handler);
        }

        public static void UnsubscribeFromPlayStates(ExecuteWire wire, System.Action<List<Internal.IBindable>> handler)
        {
            ExecuteStateChangedDispatcher.Unsubscribe(wire, handler);
        }
    }

    internal static class BoolListenerRegistry
    {
        /// <summary>
        /// Batches bool notifications per IActivatable instance, keyed by reference identity.
        /// </summary>
        static KeyedBatchRegistry<Internal.IActivatable, bool> HandshakingStateChangeDispatcher = new(
            (input, handler) => input.AddCompletedHandler(handler),
            (input, handler) => input.RemoveCompletedHandler(handler),
            IdentityComparer<Internal.IActivatable>.Instance());

        public static void SubscribeToBools(Internal.IActivatable input, System.Action<List<bool>> handler)
        {
            HandshakingStateChangeDispatcher.Subscribe(input, handler);
        }

        public static void UnsubscribeFromBools(Internal.IActivatable input, System.Action<List<bool>> handler)
        { 
            HandshakingStateChangeDispatcher.Unsubscribe(input, handler);
        }
    }

    internal static class NodeListRegistry
    {
        /// <summary>
        /// Uses the unkeyed registry because NodeEvents is reached through static methods rather
        /// than through an instance.
        /// </summary>
        static BatchedListRegistry<LogicToolkit.Node> NodeTexturesChangedEvenDispatcher = new(
            handler => Internal.NodeEvents.AddNodeHandler(handler),
            handler => Internal.NodeEvents.RemoveNodeHandler(handler));

        public static void SubscribeToNodes(System.Action<List<LogicToolkit.Node>> handler)
        {
            NodeTexturesChangedEvenDispatcher.Subscribe(handler);
        }

        public static void UnsubscribeFromNodes(System.Action<List<LogicToolkit.Node>> handler)
        { 
            NodeTexturesChangedEvenDispatcher.Unsubscribe(handler);
        }
    }
}
