/*
 * Static event hub keyed by SerializedPropertyKey, where each key has a table mapping event types
 * to multicast handlers. Subscribe creates tables on demand. Unsubscribe removes an event type
 * when its last handler goes, and removes the key's table when no types remain. Raise calls the
 * handlers for one key and one type, and does nothing when none are registered. A table lives
 * until every handler added to it has been unsubscribed.
 */
using System;
using System.Collections.Generic;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine.UIElements;

namespace Metadata
{
    internal static class SerializedPropertyEvents
    {
        private class HandlerTable
        {
            private Dictionary<SerializedPropertyEventType, Action> handlers = new Dictionary<SerializedPropertyEventType, Action>();
            public bool HasNoHandlers => handlers.Count == 0;
            public void Add(SerializedPropertyEventType eventType, Action handler)
            {
                if (handlers.ContainsKey(eventType))
                {
                    // += appends, so the same handler subscribed twice runs twice.
                    handlers[eventType] += handler;
                    return;
                }

                handlers[eventType] = handler;
            }

            public void Remove(SerializedPropertyEventType eventType, Action handler)
            {
                if (handlers.TryGetValue(eventType, out Action current))
                {
                    // -= removes the last matching occurrence; a handler that was never added
                    // leaves the delegate as it was.
                    current -= handler;
                    if (current != null)
                    {
                        // Delegates are immutable, so the result is a new delegate and must be
                        // written back to the dictionary.
                        handlers[eventType] = current;
                    }
                    else
                    {
                        // An event type that has lost its last handler is dropped, which lets
                        // HasNoHandlers report an empty table.
                        handlers.Remove(eventType);
                    }
                }
            }

            public void Invoke(SerializedPropertyEventType eventType)
            {
                if (handlers.TryGetValue(eventType, out Action handler))
                {
                    handler?.Invoke();
                }
            }
        }

        private static Dictionary<Controls.SerializedPropertyKey, HandlerTable> tables = new Dictionary<Controls.SerializedPropertyKey, HandlerTable>();
        public static void Subscribe(Controls.SerializedPropertyKey key, SerializedPropertyEventType eventType, Action handler)
        {
            if (!tables.TryGetValue(key, out HandlerTable table))
            {
                table = new HandlerTable();
                tables.Add(key, table);
            }
            table.Add(eventType, handler);
        }

        public static void Unsubscribe(Controls.SerializedPropertyKey key, SerializedPropertyEventType eventType, Action handler)
        {
            if (tables.TryGetValue(key, out HandlerTable table))
            {
                table.Remove(eventType, handler);
                if (table.HasNoHandlers)
                {
                    // Empty tables are dropped, so keys without subscribers do not accumulate.
                    tables.Remove(key);
                }
            }
        }

        public static void Raise(Controls.SerializedPropertyKey key, SerializedPropertyEventType eventType)
        {
            if (tables.TryGetValue(key, out HandlerTable table))
            {
                // When the key has no table, raising does nothing.
                table.Invoke(eventType);
            }
        }
    }
}
