/*
 * Resolves a serialized pointer to a variable and caches the result. The target is either a
 * blackboard entry found by id in one of several blackboards or a function parameter of the owning
 * graph. The owning graph arrives through IPredicate<NodeRecord>.AddCompletedHandler, so
 * resolution yields null before that call. For external blackboards the target player is re-read
 * on each access, and a change of player drops the cache. During sub-graph cloning the reference
 * registers itself with SubGraphObject.graphRemappers, and NotifyChanged remaps local blackboard
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Core;
using EncodedStrings;
using Internal;
using LogicToolkit.Operations;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace LogicToolkit
{
    [Serializable]
    [IgnoreGenerator]
    public class VariableReference : IPredicate<NodeRecord>, ISerializationCallbackReceiver,
                                     IChangeListener
    {
        [SerializeField]
        private BlackboardSource _Source = BlackboardSource.Root;
        /// <summary>
        /// FormerlySerializedAs lets data saved under the name _DataLinkId load into this field.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_DataLinkId")]
        private UniqueId _UniqueId = UniqueId.Empty;
        [SerializeField]
        private long _VariableId = -2L;
        [SerializeField]
        private VariableSource _VariableSource;
        [SerializeField]
        [Preserve]
        private Object _Owner;
        /// <summary>
        /// Read only for External blackboards; the player it yields becomes the owner passed to
        /// resolution.
        /// </summary>
        [SerializeField]
        private InputField<LogicPlayerBase> _Target = new();

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeGraph nodeGraph;
        private LogicPlayerBase cachedPlayer;
        private IVariable cachedVariable;

        internal static string GetVariableSourceKey() => StringTable.GetString73();
        internal static string GetOwnerKey() => StringTable.GetString74();
        internal static string GetSourceKey() => StringTable.GetString75();
        internal static string GetUniqueIdKey() => StringTable.GetString76();
        internal static string GetVariableIdKey() => StringTable.GetString77();
        internal static string GetTargetKey() => StringTable.GetString78();

        public NodeGraph NodeGraph
        {
            get => nodeGraph;
            private set => nodeGraph = value;
        }

        public IVariable Variable
        {
            get
            {
                // Example: if _Target now yields a different player than last time, the cached
                // variable is cleared and resolved again against that player's controller.
                if (_VariableSource == VariableSource.Blackboard && _Source == BlackboardSource.External)
                {
                    var player = _Target.Value;
                    if (player != cachedPlayer)
                    {
                        cachedPlayer = player;
                        cachedVariable = null;
                    }
                }

                // Unresolved lookups leave the cache null, so every access retries until a
                // variable is found.
                if (cachedVariable == null)
                {
                    UpdateVariable();
                }

                return cachedVariable;
            }
        }

        internal static IVariable ResolveVariable(NodeGraph nodeGraph, Object owner,
                                                  VariableSource variableSource, BlackboardSource source,
                                                  UniqueId uniqueId, long variableId,
                                                  bool prepare)
        {
            switch (variableSource)
            {
                case VariableSource.Blackboard:
                    // The entry's managed reference is the variable, and a missing entry yields
                    // null.
                    return ResolveBlackboardEntry(nodeGraph, owner, source, uniqueId, variableId, prepare)?.GetManagedReference();
                case VariableSource.FunctionParameter:
                    if (nodeGraph is FunctionGraphBase functionGraph)
                    {
                        var startNode = functionGraph.GetStartNode();
                        if (startNode != null)
                        {
                            // The out value is returned whether or not TryGetById found a match.
                            startNode._Parameters.TryGetById(uniqueId, out var parameter);
                            return parameter;
                        }
                    }

                    break;
            }

            return null;
        }

        private static BlackboardEntry ResolveBlackboardEntry(NodeGraph nodeGraph, Object owner, BlackboardSource source,
                                                              UniqueId uniqueId, long variableId, bool prepare)
        {
            if (nodeGraph == null)
            {
                return null;
            }

            // Picks the blackboard by source: the controller's root or private one, the graph's
            // own, a data link looked up by uniqueId, or an external host's controller. The entry
            // is then looked up by variableId.
            var logicController = nodeGraph.LogicController;
            Blackboard blackboard = null;
            switch (source)
            {
                case BlackboardSource.Root:
                    blackboard = logicController?.Blackboard;
                    break;
                case BlackboardSource.Private:
                    blackboard = logicController?.GetPrivateBlackboard();
                    break;
                case BlackboardSource.Local:
                    blackboard = nodeGraph.Blackboard;
                    break;
                case BlackboardSource.DataLink:
                    if (logicController != null && logicController.BlackboardDataLink.TryGet(uniqueId, out var reference))
                    {
                        // When prepare is true, the link's own Blackboard is used; otherwise the
                        // effective asset's blackboard is used. UpdateVariable always passes true.
                        if (prepare)
                        {
                            blackboard = reference.Blackboard;
                        }
                        else
                        {
                            blackboard = reference.GetEffectiveAsset()?.Blackboard;
                        }
                    }
                    break;
                case BlackboardSource.External:
                    // External needs an owner that implements IControllerHost; any other owner
                    // resolves nothing.
                    if (owner != null && owner is IControllerHost host)
                    {
                        blackboard = host.LogicController?.Blackboard;
                    }
                    break;
            }

            if (blackboard != null && blackboard.TryGetEntry(variableId, out var entry))
            {
                return entry;
            }

            return null;
        }

        private void UpdateVariable()
        {
            // cachedPlayer is passed as the owner argument; it is set only for External sources,
            // which is the only case that reads owner.
            var variable = ResolveVariable(NodeGraph, cachedPlayer, _VariableSource, _Source, _UniqueId, _VariableId, true);
            if (variable != null)
            {
                cachedVariable = variable;
            }
        }

        bool IPredicate<NodeRecord>.AddCompletedHandler(NodeRecord record)
        {
            NodeGraph = record.Owner();
            return false;
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            /* do nothing but required */
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Registration happens only while a clone is in progress.
            if (SubGraphObject.IsCloning())
            {
                SubGraphObject.graphRemappers.Add(this);
            }
        }

        void IChangeListener.NotifyChanged(Object source, Object destination,
                                           List<(long, long)> changedIds)
        {
            // Only references to a local blackboard variable are remapped; all others return at
            // once.
            if (_VariableSource != VariableSource.Blackboard || _Source != BlackboardSource.Local) return;
            foreach (var (oldId, newId) in changedIds)
            {
                // Example: with _VariableId 4 and pairs (4, 9) then (4, 12), the id becomes 9, and
                // the cache is cleared so the next access resolves the new entry.
                if (oldId == _VariableId)
                {
                    _VariableId = newId;
                    cachedVariable = null;
                    break;
                }
            }
        }
    }

    [Serializable]
    public class VariableReference<T> : VariableReference
    {
        /// <summary>
        /// Fails with default when no variable resolves; otherwise the variable's own TryGetValue
        /// decides the result.
        /// </summary>
        public bool TryGetValue(out T value)
        {
            var variable = Variable;
            if (variable == null)
            {
                value = default;
                return false;
            }

            return variable.TryGetValue(out value);
        }

        public bool TrySetValue(T value)
        {
            // No write happens when nothing resolves; otherwise the variable's TrySetValue decides
            // the result.
            var variable = Variable;
            if (variable == null)
            {
                return false;
            }

            return variable.TrySetValue(value);
        }
    }
}
