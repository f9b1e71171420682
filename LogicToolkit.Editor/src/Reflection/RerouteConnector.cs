/*
 * Stores the wires of a reroute port in two serialized arrays, one for outputs and one for inputs,
 * and answers the PortConnector queries by reading and editing them. OnInitialized looks up both
 * arrays and must run before any other member, because the rest dereference them without null
 * checks. Each element is read through SerializedManagedReference, whose reference id is the
 * wire's instance id. Connecting appends an element, and disconnecting deletes one.
 */
#nullable enable

using LogicToolkit;
using LogicToolkit.Editors;
using Metadata;
using System;
using UnityEditor;

namespace Reflection
{
    [RepeatableNodeEditor(typeof(ReroutePort), true)]
    class RerouteConnector : PortConnector
    {
        /// <summary>
        /// These stay null until OnInitialized finds the relative properties named by ReroutePort's
        /// output and input keys.
        /// </summary>
        SerializedProperty? m_OutputWiresProp;
        SerializedProperty? m_InputWiresProp;

        private protected override void OnInitialized()
        {
            base.OnInitialized();

            m_OutputWiresProp = Property.FindPropertyRelative(ReroutePort.GetOutputKey());
            m_InputWiresProp = Property.FindPropertyRelative(ReroutePort.GetInputKey());
        }

        /// <summary>
        /// Yields the output array first and then the input array.
        /// </summary>
        internal override System.Collections.Generic.IEnumerable<SerializedProperty> EnumerateProperties()
        {
            yield return m_OutputWiresProp!;
            yield return m_InputWiresProp!;
        }

        /// <summary>
        /// True only when an element on that side resolves to a Wire whose exact runtime type
        /// equals type, so a subclass does not match. An empty array, or any other portType, gives
        /// false.
        /// </summary>
        internal override bool IsTypeConnectable(PortType portType, Type type)
        {
            switch (portType)
            {
                case PortType.Output:
                    for (int i = 0; i < m_OutputWiresProp!.arraySize; ++i)
                    {
                        SerializedProperty outputWireProp = m_OutputWiresProp.GetArrayElementAtIndex(i);
                        SerializedManagedReference managedReference = new(outputWireProp);
                        if (managedReference.GetManagedReference() is Wire wire && wire.GetType() == type)
                            return true;
                    }
                    break;
                case PortType.Input:
                    for (int i = 0; i < m_InputWiresProp!.arraySize; ++i)
                    {
                        SerializedProperty inputWireProp = m_InputWiresProp.GetArrayElementAtIndex(i);
                        SerializedManagedReference managedReference = new(inputWireProp);
                        if (managedReference.GetManagedReference() is Wire wire && wire.GetType() == type)
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Answers from array size alone, so an element whose reference cannot be resolved still
        /// counts.
        /// </summary>
        internal override bool HasConnectableWires(PortType portType)
        {
            switch (portType)
            {
                case PortType.Output:
                    return m_OutputWiresProp!.arraySize > 0;
                case PortType.Input:
                    return m_InputWiresProp!.arraySize > 0;
            }

            return false;
        }

        /// <summary>
        /// Builds a new array in element order; for example, three input entries give three ids at
        /// indexes 0 to 2. An unknown portType yields an empty array.
        /// </summary>
        internal override long[] GetConnectedWireIds(PortType portType)
        {
            switch (portType)
            {
                case PortType.Output:
                    long[] outputWireInstanceIds = new long[m_OutputWiresProp!.arraySize];
                    for (int i = 0; i < m_OutputWiresProp.arraySize; ++i)
                    {
                        SerializedProperty outputWireProp = m_OutputWiresProp.GetArrayElementAtIndex(i);
                        SerializedManagedReference managedReference = new(outputWireProp);
                        outputWireInstanceIds[i] = managedReference.GetReferenceId();
                    }
                    return outputWireInstanceIds;
                case PortType.Input:
                    long[] inputWireInstanceIds = new long[m_InputWiresProp!.arraySize];
                    for (int i = 0; i < m_InputWiresProp.arraySize; ++i)
                    {
                        SerializedProperty inputWireProp = m_InputWiresProp.GetArrayElementAtIndex(i);
                        SerializedManagedReference managedReference = new(inputWireProp);
                        inputWireInstanceIds[i] = managedReference.GetReferenceId();
                    }
                    return inputWireInstanceIds;
                default:
                    return Array.Empty<long>();
            }
        }

        /// <summary>
        /// Empties the array for the given side in one call; any other portType value changes
        /// nothing.
        /// </summary>
        internal override void RebuildPort(PortType portType)
        {
            switch (portType)
            {
                case PortType.Output:
                    m_OutputWiresProp!.ClearArray();
                    break;
                case PortType.Input:
                    m_InputWiresProp!.ClearArray();
                    break;
            }
        }

        private protected override bool ApplyWireConnection(long wireInstanceId, PortType portType)
        {
            switch (portType)
            {
                case PortType.Output:
                    {
                        // The postfix increment returns the old size, which is the index of the
                        // new last slot. With two entries, index is 2 and the size becomes 3.
                        int index = m_OutputWiresProp!.arraySize++;
                        SerializedProperty outputWireProp = m_OutputWiresProp.GetArrayElementAtIndex(index);
                        SerializedManagedReference managedReference = new(outputWireProp);
                        // The new element refers to this serialized object's own target and
                        // carries the wire id. Entries are appended without looking for an
                        // existing one with the same id.
                        managedReference.SetObjectReference(managedReference.Property.serializedObject.targetObject);
                        managedReference.SetReferenceId(wireInstanceId);
                        return true;
                    }

                case PortType.Input:
                    {
                        // This is the same append as the output side, done on the input array.
                        int index = m_InputWiresProp!.arraySize++;
                        SerializedProperty inputWireProp = m_InputWiresProp.GetArrayElementAtIndex(index);
                        SerializedManagedReference managedReference = new(inputWireProp);
                        managedReference.SetObjectReference(managedReference.Property.serializedObject.targetObject);
                        managedReference.SetReferenceId(wireInstanceId);
                        return true;
                    }
            }

            return false;
        }

        /// <summary>
        /// Removes the first entry on that side whose reference id equals wireInstanceId and
        /// returns true. It returns right after the delete, so shifted indexes are never read and
        /// only one duplicate is removed. With no match, or another portType, nothing changes and
        /// it returns false.
        /// </summary>
        private protected override bool ShouldRaiseChanged(long wireInstanceId, PortType portType)
        {
            switch (portType)
            {
                case PortType.Output:
                    for (int i = 0; i < m_OutputWiresProp!.arraySize; ++i)
                    {
                        SerializedProperty outputWireProp = m_OutputWiresProp.GetArrayElementAtIndex(i);
                        SerializedManagedReference managedReference = new(outputWireProp);
                        if (managedReference.GetReferenceId() == wireInstanceId)
                        {
                            m_OutputWiresProp.DeleteArrayElementAtIndex(i);
                            return true;
                        }
                    }
                    break;
                case PortType.Input:
                    for (int i = 0; i < m_InputWiresProp!.arraySize; ++i)
                    {
                        SerializedProperty inputWireProp = m_InputWiresProp.GetArrayElementAtIndex(i);
                        SerializedManagedReference managedReference = new(inputWireProp);
                        if (managedReference.GetReferenceId() == wireInstanceId)
                        {
                            m_InputWiresProp.DeleteArrayElementAtIndex(i);
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }
    }
}
