/*
 * Runs callbacks when a Unity object goes away. Callers register actions under an object's
 * instance ID, and a handler on EditorApplication.update checks every registered ID on each editor
 * tick. When an ID no longer maps to an object, its actions fire once and the entry is dropped.
 * The first Schedule attaches the update handler. It is detached once the dictionary empties,
 * either through Unschedule or after firing, so no per-tick work runs while nothing is pending.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEditor;
using UnityEngine;
using UnityEngine.Pool;

#nullable enable

namespace Metadata
{
    internal static class EditorCallbackScheduler
    {
        /// <summary>
        /// Maps an instance ID to the actions waiting for that object to disappear; each key holds
        /// one ActionList.
        /// </summary>
        private static Dictionary<int, ActionList> callbacks = new();
        private static bool isSubscribed = false;

        public static void Schedule(int a, System.Action b)
        {
            if (!callbacks.TryGetValue(a, out var action)) {
                action = new();
                callbacks.Add(a, action);
            }

            // Removing before adding means that scheduling the same delegate twice for one ID
            // leaves it registered once, so it fires once.
            action.RemoveHandler(b);
            action.AddHandler(b);

            // The flag keeps OnUpdate from being added to the update event more than once.
            if (!isSubscribed) {
                EditorApplication.update += OnUpdate;
                isSubscribed = true;
            }
        }
        
        public static void Unschedule(int a, System.Action b)
        {
            if (callbacks.TryGetValue(a, out var action)) {
                action.RemoveHandler(b);

                if (action.IsEmpty()) {
                    callbacks.Remove(a);

                    if (callbacks.Count == 0) {
                        Unsubscribe();
                    }
                }
            }
        }
        
        private static void Unsubscribe()
        {
            if (isSubscribed) {                                    
                EditorApplication.update -= OnUpdate;                                    
                isSubscribed = false;            
            }
        }

        private static void OnUpdate()
        {
            // Keys are collected into a pooled list and removed afterwards, because removing from
            // the dictionary while enumerating it would throw. The pooled list is returned when
            // the method ends.
            using var _ = UnityEngine.Pool.CollectionPool<List<int>, int>.Get(out var keysToRemove);
            
            foreach (var keyValuePair in callbacks) {
                var key = keyValuePair.Key;
                var value = keyValuePair.Value;

                // Check if the Object with the specified instance ID exists
                var obj = EditorUtility.InstanceIDToObject(key);

                // If the Object does not exist, mark it for removal
                if (obj == null) {
                    keysToRemove.Add(key);
                }
            }

            // Remove the keys marked for removal from the dictionary
            foreach (var key in keysToRemove) {
                // Each entry's handlers run before the entry is removed from the dictionary.
                if (callbacks.TryGetValue(key, out var action)) { 
                    action.Fire();
                    callbacks.Remove(key);
                }
            }
            
            if (callbacks.Count == 0) {
                Unsubscribe();
            } 
        }

        private sealed class ActionList
        {
            private System.Action? handlers;

            /// <summary>
            /// Delegate.Combine returns a new delegate. CompareExchange installs it only if
            /// handlers still holds the value that was read; otherwise the loop retries with the
            /// newer value.
            /// </summary>
            public void AddHandler(System.Action a)
            {
                System.Action? value = this.handlers;

                System.Action? comparand;
                do {
                    comparand = value;
                    System.Action? action = (System.Action)System.Delegate.Combine(comparand, a);
                    value = Interlocked.CompareExchange(ref this.handlers, action, comparand);
                } while (value != comparand);
            }

            public void RemoveHandler(System.Action a)
            {
                System.Action? value = this.handlers;

                System.Action? comparand;
                do {
                    comparand = value;
                    // Delegate.Remove returns null once the last handler is gone, which is what
                    // IsEmpty checks. Removing a handler that is not present leaves the list
                    // unchanged.
                    System.Action? action = (System.Action)System.Delegate.Remove(comparand, a);
                    value = Interlocked.CompareExchange(ref this.handlers, action, comparand);
                } while (value != comparand);
            }

            public bool IsEmpty() => this.handlers == null;

            public void Fire()
            {
                this.handlers?.Invoke();
            }
        }
    }
}
