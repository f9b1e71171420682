/*
 * Implements a reroute port that is both an input and an output port, keeping separate serialized
 * wire lists for each side. The input and output interfaces are implemented explicitly, so callers
 * reach each side through AsInputPort or AsOutputPort. Wire counts, lookups and deletions on one
 * side never touch the other side's list.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    /// <summary>
    /// Type that implements a reroute port.
    /// </summary>
    internal abstract class ReroutePort : PortBase, IReroutePort, IInputPort, IOutputPort
    {
        internal static string GetInputKey() => StringTable.GetString118();
        internal static string GetOutputKey() => StringTable.GetString119();

        [SerializeField]
        private List<TypedManagedReference<Wire>> _InputConnectedWires = new();
        [SerializeField]
        private List<TypedManagedReference<Wire>> _OutputConnectedWires = new();

        public IInputPort AsInputPort() => this;

        int IInputPort.ConnectedWiresCount => _InputConnectedWires.Count;
        /// <summary>
        /// A null entry in the list yields -2 rather than a null dereference.
        /// </summary>
        long IInputPort.GetConnectedWireIdAt(int index) => _InputConnectedWires[index]?.GetRid() ?? -2L;
        Wire IInputPort.GetConnectedWireAt(int index) => _InputConnectedWires[index]?.GetTyped();

        public IOutputPort AsOutputPort() => this;

        int IOutputPort.ConnectedWiresCount => _OutputConnectedWires.Count;
        long IOutputPort.GetConnectedWireIdAt(int index) => _OutputConnectedWires[index]?.GetRid() ?? -2L;
        Wire IOutputPort.GetConnectedWireAt(int index) => _OutputConnectedWires[index]?.GetTyped();

        void IInputPort.DeleteWireIds(List<long> wireIds)
        {
            // Removal walks from the end so that RemoveAt does not shift entries not yet checked.
            // Every entry whose id is in wireIds is removed, including repeated ones.
            for(var i = _InputConnectedWires.Count - 1; i >= 0; i--)
            {
                if(wireIds.Contains(_InputConnectedWires[i].GetRid()))
                {
                    _InputConnectedWires.RemoveAt(i);
                }
            }
        }

        void IOutputPort.DeleteWireIds(List<long> wireIds)
        {
            for(var i = _OutputConnectedWires.Count - 1; i >= 0; i--)
            {
                if(wireIds.Contains(_OutputConnectedWires[i].GetRid()))
                {
                    _OutputConnectedWires.RemoveAt(i);
                }
            }
        }
    }
}
