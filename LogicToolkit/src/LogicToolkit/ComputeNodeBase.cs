/*
 * Base for nodes whose outputs are computed lazily. Reading an OutputDataPort calls Recompute,
 * which runs ComputeCore only when this node or some upstream compute node is dirty. Input ports
 * and variable hooks call MarkDirty. Subclasses add their own triggers through ShouldRecompute and
 * react to dirtying in OnDirty.
 */
using System;
using System.Collections.Generic;
using Internal;
using UnityEngine;
using UnityEngine.Pool;

namespace LogicToolkit
{
    [DisallowTypes(new Type[] { })]
    [UssClass("compute-node")]
    public abstract class ComputeNodeBase : Node, ISerializationCallbackReceiver
    {
        internal Action Recomputed = null;


        // Starts true so that the first read always computes.
        private bool _dirty = true;
        internal int lastComputedFrame = -1;

        private protected virtual void OnDirty()
        { }

        private protected virtual bool ShouldRecompute() => false;

        internal void MarkDirty()
        {
            _dirty = true;
            OnDirty();
        }

        private bool CheckDirty()
        {
            // Upstream nodes are only checked here, not recomputed. They recompute when this
            // node's ComputeCore reads their output ports.
            if (_dirty || ShouldRecompute())
                return true;

            // The visited set exists per call, so it only removes duplicates among upstream nodes
            // reached through this node's own inputs.
            using var handle = CollectionPool<HashSet<ComputeNodeBase>, ComputeNodeBase>.Get(out var prevList);

            for (int i = 0, count = nodeRecord.PortCount(); i < count; i++)
            {
                var port = nodeRecord.GetPort(i);
                if (port is not IInputDataPortBase input)
                    continue;

                for (int j = 0; j < input.ConnectedWiresCount; j++)
                {
                    var wire = input.GetConnectedWireAt(j);

                    if (wire.OutputPort is not PortBase outputPort)
                        continue;

                    var node = outputPort.Node;
                    // Reroute nodes are skipped by following the first wire into each reroute's
                    // port. A reroute with no input ends the search along that wire.
                    while (node is RerouteDataNode reroute)
                    {
                        var rport = reroute._ReroutePort;
                        var rinput = rport.AsInputPort();

                        if (rinput is null || rinput.ConnectedWiresCount <= 0)
                        {
                            node = null;
                            break;
                        }

                        if (rinput.ConnectedWiresCount > 0)
                        {
                            var rwire = rinput.GetConnectedWireAt(0);
                            if (rwire.OutputPort is not PortBase routPort)
                            {
                                node = null;
                                break;
                            }

                            node = routPort.Node;
                            continue;
                        }
                    }

                    // The search stops at the first dirty upstream node it finds.
                    if (node is ComputeNodeBase comp && prevList.Add(comp))
                        if (comp.CheckDirty())
                            return true;
                }
            }
            return false;
        }

        internal void Recompute()
        {
            if (CheckDirty())
            {
                ComputeCore();
                // The flag is cleared after ComputeCore, so a MarkDirty on this node made during
                // ComputeCore does not survive.
                _dirty = false;
                lastComputedFrame = Time.frameCount;

                Recomputed?.Invoke();
            }
        }

        private protected abstract void ComputeCore();

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            OnBeforeSerialize();
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Deserialized data may differ from what was last computed, so the node is dirtied
            // before the subclass hook runs.
            MarkDirty();
            OnAfterDeserialize();
        }

        /// <summary>
        /// 序列化之前调用
        /// </summary>
        protected virtual void OnBeforeSerialize()
        { }
        /// <summary>
        /// 反序列化之后调用
        /// </summary>
        protected virtual void OnAfterDeserialize()
        { }
    }
}
