/*
 * Keeps the wires of a Port as a serialized array of managed-reference entries; each entry stores
 * the owning Unity object and a wire's reference id. Every query and edit acts only when the
 * requested port type equals this connector's PortType, and otherwise reports false, an empty
 * array or no change. ApplyWireConnection appends an entry, ShouldRaiseChanged removes the first
 * entry with a matching id, and RebuildPort clears all entries.
 */
using System;
using System.Collections.Generic;

using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;

using UnityEditor;

namespace Reflection
{
    [RepeatableNodeEditor(typeof(LogicToolkit.Port), true)]
    internal class WirePortConnector : PortConnector
    {
        protected SerializedProperty ItemsProperty { get; private set; }

        private protected override void OnInitialized()
        {
            base.OnInitialized();
            // ItemsProperty is looked up here, so every member below requires OnInitialized to
            // have run.
            ItemsProperty = Property.FindPropertyRelative(LogicToolkit.Port.GetWireKey());
        }

        internal override IEnumerable<SerializedProperty> EnumerateProperties()
        {
            yield return ItemsProperty;
        }

        /// <summary>
        /// Compares the wire's exact runtime type, so a subclass of wireType does not count.
        /// Entries whose reference is not a Wire are skipped.
        /// </summary>
        internal override bool IsTypeConnectable(PortType portType, Type wireType)
        {
            if (portType == PortType)
            {
                for (int i = 0; i < ItemsProperty.arraySize; i++)
                {
                    var reference = new SerializedManagedReference(ItemsProperty.GetArrayElementAtIndex(i));
                    var wire = reference.GetManagedReference() as Wire;
                    if (wire != null && wire.GetType() == wireType)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal override bool HasConnectableWires(PortType portType)
        {
            if (portType == PortType)
            {
                // True with at least one entry, whatever the entries hold.
                return ItemsProperty.arraySize != 0;
            }

            return false;
        }

        internal override long[] GetConnectedWireIds(PortType portType)
        {
            if (portType == PortType)
            {
                // Ids come back in array order; for entries holding ids 7 and 9 the result is [7,
                // 9].
                var ids = new long[ItemsProperty.arraySize];
                for (int i = 0; i < ItemsProperty.arraySize; i++)
                {
                    var reference = new SerializedManagedReference(ItemsProperty.GetArrayElementAtIndex(i));
                    ids[i] = reference.GetReferenceId();
                }

                return ids;
            }

            return Array.Empty<long>();
        }

        internal override void RebuildPort(PortType portType)
        {
            if (portType == PortType)
            {
                ItemsProperty.ClearArray();
            }
        }

        private protected override bool ApplyWireConnection(long wireId, PortType portType)
        {
            if (portType == PortType)
            {
                // arraySize++ yields the old size, which is the index of the new last slot: with 2
                // entries, index is 2 and the size becomes 3.
                int index = ItemsProperty.arraySize++;
                var reference = new SerializedManagedReference(ItemsProperty.GetArrayElementAtIndex(index));
                // The new entry records the owning object first and then the wire id.
                reference.SetObjectReference(reference.Property.serializedObject.targetObject);
                reference.SetReferenceId(wireId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes only the first entry with a matching id and returns true, so a duplicate id
        /// would stay. Returns false when no entry matches.
        /// </summary>
        private protected override bool ShouldRaiseChanged(long wireId, PortType portType)
        {
            if (portType == PortType)
            {
                for (int i = 0; i < ItemsProperty.arraySize; i++)
                {
                    var reference = new SerializedManagedReference(ItemsProperty.GetArrayElementAtIndex(i));
                    if (reference.GetReferenceId() == wireId)
                    {
                        ItemsProperty.DeleteArrayElementAtIndex(i);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
