/*
 * Shares one SerializedObject per Unity object among several users by counting references. Acquire
 * keys the cache by instance ID, creates an entry on first use, and hands out a scope. Disposing a
 * scope removes it from its entry. When the last scope is gone, the SerializedObject is disposed
 * and the entry is dropped, so a later Acquire builds a fresh one.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Metadata
{
    internal class SerializedObjectScope : IDisposable
    {
        /// <summary>
        /// Usable only until the last scope of this entry is disposed.
        /// </summary>
        public SerializedObject SerializedObject => entry.serializedObject;
        private readonly SerializedObjectCache.CacheEntry entry;
        internal SerializedObjectScope(SerializedObjectCache.CacheEntry entry)
        {
            this.entry = entry;
        }

        public void Dispose()
        {
            entry.ReleaseScope(this);
        }
    }
    internal static class SerializedObjectCache
    {
        internal class CacheEntry
        {
            public readonly int instanceId;
            public readonly SerializedObject serializedObject;
            /// <summary>
            /// The live scopes; the entry stays cached while this set is not empty.
            /// </summary>
            public readonly HashSet<SerializedObjectScope> scopes = new HashSet<SerializedObjectScope>();

            public CacheEntry(int instanceId, Object target)
            {
                this.instanceId = instanceId;
                serializedObject = new SerializedObject(target);
            }

            public SerializedObjectScope CreateScope()
            {
                SerializedObjectScope scope = new SerializedObjectScope(this);
                scopes.Add(scope);
                return scope;
            }

            public void ReleaseScope(SerializedObjectScope scope)
            {
                scopes.Remove(scope);
                // When the count reaches zero, the entry ends: its SerializedObject is disposed
                // and its key is freed for a new entry.
                if (scopes.Count == 0)
                {
                    serializedObject.Dispose();
                    cache.Remove(instanceId);
                }
            }
        }

        private static Dictionary<int, CacheEntry> cache = new Dictionary<int, CacheEntry>();
        public static SerializedObjectScope Acquire(Object target)
        {
            // Unity's overloaded == also treats destroyed objects as null, so those are rejected
            // here as well.
            if (target == null)
            {
                throw new ArgumentNullException(Localization.StringTable.GetString319());
            }

            // Keyed by instance ID, so every Acquire for the same object shares one entry and one
            // SerializedObject.
            int id = target.GetInstanceID();
            if (!cache.TryGetValue(id, out var val))
            {
                val = new CacheEntry(id, target);
                cache.Add(id, val);
            }

            return val.CreateScope();
        }
    }
}
