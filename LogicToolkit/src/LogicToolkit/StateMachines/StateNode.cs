/*
 * A state in a state machine graph that runs a list of component entries and drives the signal
 * evaluation nodes wired downstream of its output ports. Activation switches enabled components on
 * one at a time and each update also runs their updates, with the cached signal nodes evaluated
 * after every step so the loop stops as soon as one of them sends. AssembleSignalEvaluations walks
 * the graph to cache those signal nodes and the output sinks feeding them; the cache is built once
 * and rebuilt only after deserialization. Deactivation switches the cached nodes, ports and
 * enabled components off and resets the state's own output.
 */
using Core;
using EncodedStrings;
using Internal;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [FieldGroup("States", "_Components", false, new string[] { })]
    [UssClass("execute-node")]
    [AssetGuid("")]
    internal sealed class StateNode : ExecuteNode, IUpdateReceiver, IPauseReceiver, ISerializationCallbackReceiver
    {
        // Component entries the state runs in list order; disabled entries are skipped on
        // activation, deactivation and pause, and switched off on update.
        [SerializeField]
        [AllowedTypes(typeof(TaskComponent), typeof(ActionComponent), typeof(EventComponent), typeof(EvaluateComponent), typeof(ServiceComponent))]
        [ExtendedTypes(typeof(StateExtendedTaskComponent), typeof(ServiceExtendedActionComponent), typeof(StateExtendedEventComponent), typeof(StateExtendedEvaluateComponent))]
        private List<NodeComponentData> _Components = new List<NodeComponentData>();
        internal static string Property_Statements => nameof(_Components);
        // The state's own output; when wired, activation sends true on it with no expiration and
        // deactivation resets it.
        [SerializeField]
        private OutputSignalPort _OutputSignalPort = new OutputSignalPort();
        internal static string Property_Output => nameof(_OutputSignalPort);

        // Signal evaluation nodes reached from this state, in the order EvaluateSignalEvaluations
        // runs them; filled by AssembleSignalEvaluations.
        private List<SignalEvaluationNodeBase> _SignalEvaluationNodes = new List<SignalEvaluationNodeBase>();
        // True until the next AssembleSignalEvaluations call rebuilds the caches; set again only
        // by OnAfterDeserialize.
        private bool _AssembleSignalEvaluations = true;
        // Output sinks found on the forward and backward walks, switched on and off together with
        // the cached signal nodes.
        private List<IOutputSink> _OutputPorts = new List<IOutputSink>();

        internal static string ComponentsFieldName => StringTable.GetString137();

        internal static string OutputSignalFieldName => StringTable.GetString138();

        // Builds the caches in non-diff mode, where nothing is switched on or off during the
        // build.
        private protected override void OnRun()
        {
            base.OnRun();
            AssembleSignalEvaluations(false);
        }

        // Walks forward from this node: for every output sink on a visited node it follows signal
        // wires, passing through reroute ports, to the input ports of signal evaluation nodes. For
        // each such node it also walks backward from that node's other signal inputs to collect
        // the output sinks and signal nodes feeding them, then continues forward from the reached
        // node. With resultResetUnusedNodes true it diffs against the previous cache: newly found
        // nodes and ports are switched on and ones no longer found are switched off; with false
        // the cache is replaced and nothing is switched.
        private void AssembleSignalEvaluations(bool resultResetUnusedNodes)
        {
            if (!_AssembleSignalEvaluations)
            {
                return;
            }
            // Cleared before walking, so later calls return at once until the flag is set again.
            _AssembleSignalEvaluations = false;

            using var __pooledStack = StackPool<NodeRecord>.RentPooled(out var nodeStack);
            using var __pooledHashSet = HashSetPool<NodeRecord>.Get(out var visited);
            {
                // The forward walk starts from this node's own record, marked visited so it is not
                // pushed again.
                nodeStack.Push(nodeRecord);
                visited.Add(nodeRecord);

                // The previous cache is copied into a pooled set before clearing; entries removed
                // from it while walking are those still reached, and whatever remains is switched
                // off at the end.
                HashSet<SignalEvaluationNodeBase> unusedSignalEvaluationNodes = null;
                if (resultResetUnusedNodes)
                {
                    unusedSignalEvaluationNodes = CollectionPool<HashSet<SignalEvaluationNodeBase>, SignalEvaluationNodeBase>.Get();
                    unusedSignalEvaluationNodes.UnionWith(_SignalEvaluationNodes);
                }
                _SignalEvaluationNodes.Clear();

                HashSet<IOutputSink> unusedOutputPorts = null;
                if (resultResetUnusedNodes)
                {
                    unusedOutputPorts = CollectionPool<HashSet<IOutputSink>, IOutputSink>.Get();
                    unusedOutputPorts.UnionWith(_OutputPorts);
                }
                _OutputPorts.Clear();
                using var __pooledHashSet2 = HashSetPool<IOutputSink>.Get(out var visitedOutputPorts);

                while (nodeStack.Count > 0)
                {
                    var eachNode = nodeStack.Pop();
                    // Ports are visited from last to first.
                    for (var portCount = eachNode.PortCount(); portCount-- != 0;)
                    {
                        // Get a copy of current port count, in case a port has added during iteration
                        var port = eachNode.GetPort(portCount);
                        // Only output sinks start a forward search; the sink itself is recorded
                        // even when no signal wire leaves it.
                        if (port is not IOutputSink outputPort)
                        {
                            continue;
                        }
                        using var __pooledStack2 = StackPool<IOutputPort>.RentPooled(out var outputPortStack);
                        outputPortStack.Push(outputPort);
                        // The shared visitedOutputPorts set keeps a sink reached both here and on
                        // a backward walk from being recorded twice.
                        if (visitedOutputPorts.Add(outputPort))
                        {
                            _OutputPorts.Add(outputPort);
                            // Remove returns false only for a sink missing from the previous
                            // cache, so only new sinks are switched on; in non-diff mode the set
                            // is null, the comparison is false and nothing is switched.
                            if (unusedOutputPorts?.Remove(outputPort) == false)
                            {
                                if (outputPort is IActivatable activatableComponent)
                                {
                                    activatableComponent.IsActive = true;
                                }
                            }
                        }

                        while (outputPortStack.Count > 0)
                        {
                            var currentOutputPort = outputPortStack.Pop();
                            // Wires are visited from last to first; a wire whose input end is not
                            // a PortBase is skipped.
                            for (var connectedWireCount = currentOutputPort.ConnectedWiresCount; connectedWireCount-- != 0;)
                            {
                                if (currentOutputPort.GetConnectedWireAt(connectedWireCount) is not SignalWire connectedWire)
                                {
                                    continue;
                                }

                                var inputPort = connectedWire.InputPort as PortBase;
                                if (inputPort == null)
                                {
                                    continue;
                                }
                                // A reroute port is continued through its output side instead of
                                // ending the path.
                                if (inputPort is RerouteSignalPort reroutePort)
                                {
                                    outputPortStack.Push(reroutePort.AsOutputPort());
                                    continue;
                                }

                                var nextGraphNode = inputPort.GetOwner();
                                // Nodes that are not signal evaluation nodes end the forward path,
                                // so signals are not followed through other node types.
                                if (nextGraphNode.GetManagedReference() is not SignalEvaluationNodeBase nextSignalEvaluationNode)
                                {
                                    continue;
                                }
                                // A signal node already cached from another path is not walked
                                // again.
                                if (_SignalEvaluationNodes.Contains(nextSignalEvaluationNode))
                                {
                                    continue;
                                }

                                using var __pooledStack3 = StackPool<NodeRecord>.RentPooled(out var nextNodeContainer);
                                nextNodeContainer.Push(nextGraphNode);

                                using var __pooledStack4 = StackPool<SignalEvaluationNodeBase>.RentPooled(out var nextSignalEvaluationNodeContainer);

                                // Backward walk: on each node in nextNodeContainer, every
                                // InputSignalPort except the one the wire arrived on is traced
                                // upstream, through reroutes, to the output ports that feed it.
                                while (nextNodeContainer.Count > 0)
                                {
                                    var nextNextNode = nextNodeContainer.Pop();
                                    for (var targetVisitedCount = nextNextNode.PortCount(); targetVisitedCount-- != 0;)
                                    {
                                        var targetPort = nextNextNode.GetPort(targetVisitedCount);
                                        if (targetPort == inputPort || targetPort is not InputSignalPort targetInputPort)
                                        {
                                            continue;
                                        }

                                        using var __pooledStack5 = StackPool<IInputPort>.RentPooled(out var inputPortStack);
                                        inputPortStack.Push(targetInputPort);

                                        while (inputPortStack.Count > 0)
                                        {
                                            var currentInputPort = inputPortStack.Pop();
                                            for (var connectedWireCount2 = currentInputPort.ConnectedWiresCount; connectedWireCount2-- != 0;)
                                            {
                                                if (currentInputPort.GetConnectedWireAt(connectedWireCount2) is not SignalWire nextConnectedWire)
                                                {
                                                    continue;
                                                }
                                                var outputPort2 = nextConnectedWire.OutputPort as PortBase;
                                                if (outputPort2 == null)
                                                {
                                                    continue;
                                                }

                                                if (outputPort2 is RerouteSignalPort rerouteSignalPort)
                                                {
                                                    inputPortStack.Push(rerouteSignalPort.AsInputPort());
                                                    continue;
                                                }

                                                // Feeding output sinks are recorded and, in diff
                                                // mode, switched on when new, just as forward sinks
                                                // are.
                                                if (outputPort2 is IOutputSink signalEvaluationNodeOutputSignalPort && visitedOutputPorts.Add(signalEvaluationNodeOutputSignalPort))
                                                {
                                                    _OutputPorts.Add(signalEvaluationNodeOutputSignalPort);
                                                    if (unusedOutputPorts?.Remove(signalEvaluationNodeOutputSignalPort) == false)
                                                    {
                                                        if (signalEvaluationNodeOutputSignalPort is IActivatable activatableComponent)
                                                        {
                                                            activatableComponent.IsActive = true;
                                                        }
                                                    }
                                                }

                                                var signalEvaluationGraphNode = outputPort2.GetOwner();
                                                // Only signal evaluation nodes not yet visited are
                                                // queued; each is then walked backward in turn, and
                                                // the shared visited set keeps it from being pushed
                                                // onto the forward stack later.
                                                if (signalEvaluationGraphNode.GetManagedReference() is not SignalEvaluationNodeBase signalEvaluationNode ||
                                                    visited.Contains(signalEvaluationGraphNode))
                                                {
                                                    continue;
                                                }

                                                visited.Add(signalEvaluationGraphNode);
                                                nextSignalEvaluationNodeContainer.Push(signalEvaluationNode);
                                                nextNodeContainer.Push(signalEvaluationGraphNode);
                                            }
                                        }
                                    }
                                }

                                // Upstream nodes are appended before the node they were found
                                // from, so EvaluateSignalEvaluations runs them first; the stack
                                // pops the most recently found upstream node first.
                                while (nextSignalEvaluationNodeContainer.Count > 0)
                                {
                                    var signalEvaluationNode = nextSignalEvaluationNodeContainer.Pop();
                                    // Ownership and activation are set here only for nodes new in
                                    // diff mode; in non-diff mode neither is set during the walk.
                                    if (unusedSignalEvaluationNodes?.Remove(signalEvaluationNode) == false)
                                    {
                                        signalEvaluationNode.OwnerState = this;
                                        signalEvaluationNode.IsActive = true;
                                    }
                                    _SignalEvaluationNodes.Add(signalEvaluationNode);
                                }
                                if (unusedSignalEvaluationNodes?.Remove(nextSignalEvaluationNode) == false)
                                {
                                    nextSignalEvaluationNode.OwnerState = this;
                                    nextSignalEvaluationNode.IsActive = true;
                                }
                                _SignalEvaluationNodes.Add(nextSignalEvaluationNode);

                                // The reached node is walked forward once, so its own output sinks
                                // can lead to further signal nodes.
                                if (!visited.Contains(nextGraphNode))
                                {
                                    nodeStack.Push(nextGraphNode);
                                    visited.Add(nextGraphNode);
                                }
                            }
                        }
                    }
                }

                // Nodes left in the set were cached before but are no longer reached, so they are
                // switched off before the pooled set is returned.
                if (unusedSignalEvaluationNodes != null)
                {
                    foreach (var item in unusedSignalEvaluationNodes)
                    {
                        item.IsActive = false;
                    }
                    CollectionPool<HashSet<SignalEvaluationNodeBase>, SignalEvaluationNodeBase>.Release(unusedSignalEvaluationNodes);
                }

                if (unusedOutputPorts != null)
                {
                    foreach (var item in unusedOutputPorts)
                    {
                        if (item is IActivatable activatableComponent)
                        {
                            activatableComponent.IsActive = false;
                        }
                    }
                    CollectionPool<HashSet<IOutputSink>, IOutputSink>.Release(unusedOutputPorts);
                }
            }
        }

        // Switches every cached signal node and output sink to state, taking ownership of the
        // nodes when switching on. When node is a StateNode, entries it also caches are skipped,
        // so nodes and ports shared with it keep their current activation, though ownership is
        // still set on them. Called with the runner's entry block on activation and its exit block
        // on deactivation.
        private void SetSignalEvaluationNodesActive(bool state, IBindable node)
        {
            foreach (var eachSignalEvaluationNode in _SignalEvaluationNodes)
            {
                if (state)
                {
                    eachSignalEvaluationNode.OwnerState = this;
                }

                if (node is StateNode stateNode && stateNode._SignalEvaluationNodes.Contains(eachSignalEvaluationNode))
                {
                    continue;
                }

                eachSignalEvaluationNode.IsActive = state;
            }

            foreach (var eachOutputPort in _OutputPorts)
            {
                if (node is StateNode stateNode && stateNode._OutputPorts.Contains(eachOutputPort))
                {
                    continue;
                }
                if (eachOutputPort is IActivatable activatableComponent)
                {
                    activatableComponent.IsActive = state;
                }
            }
        }

        // Evaluates cached signal nodes in order and returns true at the first that reports a
        // send, leaving the rest unevaluated in this call. An inactive state also returns true, so
        // the component loops stop.
        private bool EvaluateSignalEvaluations()
        {
            if (!IsActive)
            {
                return true;
            }

            foreach (var eachSignalEvaluationNode in _SignalEvaluationNodes)
            {
                if (eachSignalEvaluationNode.Evaluate())
                {
                    return true;
                }
            }
            return false;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Every OutputSignalPort on this node's record is reset before anything is sent.
            var record = nodeRecord;
            for (var i = 0; i < record.PortCount(); ++i)
            {
                if (record.GetPort(i) is not OutputSignalPort outputPort)
                {
                    continue;
                }
                outputPort.Reset();
            }

            var graphRunner = Runner;
            var entryBlock = graphRunner.GetEntryBlock();
            // The caches are built only if flagged, without switching, and then all cached entries
            // not shared with the entry block are switched on.
            AssembleSignalEvaluations(false);
            SetSignalEvaluationNodesActive(true, entryBlock);

            for (var i = 0; i < _Components.Count; ++i)
            {
                var mappedComponent = _Components[i];
                if (!mappedComponent.IsEnabled())
                {
                    continue;
                }

                var component = mappedComponent.GetManagedReference();
                // Only activatable components trigger an evaluation here; an evaluation that sends
                // ends activation, leaving later components inactive and skipping the output
                // signal and the first updates.
                if (component is IActivatable activatableComponent)
                {
                    activatableComponent.IsActive = true;
                    if (EvaluateSignalEvaluations())
                    {
                        return;
                    }
                }
            }

            // The output is sent only when something is wired to it, with infinite expiration so
            // it lasts until OnDeactivated resets it.
            if (_OutputSignalPort.ConnectedWiresCount > 0)
            {
                _OutputSignalPort.Send(true, SignalExpiration.Infinite);
                EvaluateSignalEvaluations();
            }

            // Unless play is just starting, each enabled updatable component other than
            // ServiceExtendedActionComponent entries gets one immediate update, each followed by
            // an evaluation.
            if (!Player.GetIsStartingPlay())
            {
                for (var i = 0; i < _Components.Count; ++i)
                {
                    var mappedComponent = _Components[i];
                    if (!mappedComponent.IsEnabled())
                    {
                        continue;
                    }

                    var component = mappedComponent.GetManagedReference();
                    if (component is not ServiceExtendedActionComponent and IUpdateReceiver updateReceiver)
                    {
                        using var __component = PooledScope<NodeComponent>.Acquire(component);
                        SafeInvokeExtensions.SafeInvoke(updateReceiver);
                        if (EvaluateSignalEvaluations())
                        {
                            return;
                        }
                    }
                }
            }
        }

        // Rebuilds the caches in diff mode if flagged, then handles each component in order: a
        // disabled entry is switched off, an enabled inactive one is switched on and evaluated,
        // and an updatable one is updated and evaluated. An evaluation that sends ends the update
        // at once. Example: A inactive, then B; A is switched on and evaluated, then updated and
        // evaluated again before B is reached, if neither evaluation sends.
        public void OnUpdate()
        {
            using var __node = PooledScope<Node>.Acquire(this);
            AssembleSignalEvaluations(true);
            for (var i = 0; i < _Components.Count; ++i)
            {
                var mappedComponent = _Components[i];
                var component = mappedComponent.GetManagedReference();
                if (mappedComponent.IsEnabled())
                {
                    if (component is IActivatable activatableComponent && !activatableComponent.IsActive)
                    {
                        activatableComponent.IsActive = true;
                        if (EvaluateSignalEvaluations())
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // Disabled activatable entries are switched off on every update, whether or
                    // not they were active.
                    if (component is IActivatable activatableComponent2)
                    {
                        activatableComponent2.IsActive = false;
                    }
                    continue;
                }

                if (component is IUpdateReceiver updateReceiver)
                {
                    using var __component = PooledScope<NodeComponent>.Acquire(component);
                    SafeInvokeExtensions.SafeInvoke(updateReceiver);
                    if (EvaluateSignalEvaluations())
                    {
                        return;
                    }
                }
            }
            // With a wired output, the signal nodes get one more evaluation even when no component
            // is updatable.
            if (_OutputSignalPort.ConnectedWiresCount > 0)
            {
                EvaluateSignalEvaluations();
            }
        }

        // Entries shared with the exit block keep their activation; only enabled components are
        // switched off, and the state's own output is reset last.
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            var graphRunner = Runner;
            var exitBlock = graphRunner.GetExitBlock();
            SetSignalEvaluationNodesActive(false, exitBlock);

            for (var i = 0; i < _Components.Count; ++i)
            {
                var mappedComponent = _Components[i];
                if (!mappedComponent.IsEnabled())
                {
                    continue;
                }

                var component = mappedComponent.GetManagedReference();
                if (component is IActivatable activatableComponent)
                {
                    activatableComponent.IsActive = false;
                }
            }

            _OutputSignalPort.Reset();
        }

        // Pause reaches only enabled components that are active or not activatable, and that
        // receive pause calls.
        void IPauseReceiver.OnPause(bool state)
        {
            using var __node = PooledScope<Node>.Acquire(this);
            for (var i = 0; i < _Components.Count; ++i)
            {
                var mappedComponent = _Components[i];
                if (!mappedComponent.IsEnabled())
                {
                    continue;
                }

                var component = mappedComponent.GetManagedReference();
                if (component is IActivatable activatableComponent && !activatableComponent.IsActive)
                {
                    continue;
                }
                if (component is IPauseReceiver pauseReceiver)
                {
                    using var __component = PooledScope<NodeComponent>.Acquire(component);
                    SafeInvokeExtensions.SafeInvoke(pauseReceiver, state);
                }
            }
        }

        #region Serialization Workaround

        void ISerializationCallbackReceiver.OnBeforeSerialize() { }

        // The caches are private fields without SerializeField, which Unity does not serialize, so
        // after deserialization the next OnRun, OnActivated or OnUpdate rebuilds them.
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            _AssembleSignalEvaluations = true;
        }

        #endregion
    }
}
