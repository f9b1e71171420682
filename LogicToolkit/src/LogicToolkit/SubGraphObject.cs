/*
 * Pools ScriptableObject instances that carry a copy of a node graph, keyed by the source graph
 * data. Acquire reuses a pooled instance when one exists. Otherwise it clones a shared prototype
 * while a static cloning flag and two static lists are set, then lets the resolvers and listeners
 * gathered there remap ids and wires. Only after that does it reconnect the wires and release the
 * new graph's nodes. Release returns an instance to the pool for its original graph data.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Core;
using EncodedStrings;
using Internal;
using UnityEngine;
using UnityEngine.Pool;
using Object = UnityEngine.Object;

namespace LogicToolkit
{
    [TargetFieldName("_NodeGraphData")]
    [MenuName("")]
    [IgnoreGenerator]
    internal class SubGraphObject : ScriptableObject, IGraphBehaviorHost, IGraphObject, IBlackboardHost
    {
        [SerializeField]
        private NodeGraphData _NodeGraphData;
        NodeGraphData IGraphBehaviorHost.GetGraph() => _NodeGraphData;

        /// <summary>
        /// The source graph data this copy was made from. Release uses it as the pool key, so a
        /// copy returns to the list for the graph it was cloned from.
        /// </summary>
        private NodeGraphData _OriginalGraphData;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeComponent _NodeComponent;

        public NodeGraph GetNodeGraph() => _NodeGraphData.GetManagedReference();

        public NodeComponent GetOwnerComponent() => _NodeComponent;

        internal void SetOwnerComponent(NodeComponent nodeComponent)
        {
            _NodeComponent = nodeComponent;
        }

        private static SubGraphObject _Prototype = null;
        private static Dictionary<NodeGraphData, List<SubGraphObject>> _Pool = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static bool _IsActive = false;

        /// <summary>
        /// Set only inside Acquire to lists rented from CollectionPool, which are returned to the
        /// pool when Acquire exits.
        /// </summary>
        internal static List<IIdResolver> wireMappers;
        internal static List<IChangeListener> graphRemappers;

        internal static string GetStringKey() => StringTable.GetString131();

        internal static bool IsCloning()
        {
            return _IsActive;
        }

        private static void SetIsCloning(bool value)
        {
            _IsActive = value;
        }

        public static SubGraphObject Acquire(NodeGraphData nodeGraphData)
        {
            // Search by NodeGraphData
            if(_Pool.TryGetValue(nodeGraphData, out var pool))
            {
                // Reuse pool objects
                if(pool.Count > 0)
                {
                    // Takes the last pooled instance so that removing it does not shift the list.
                    var lastIndex = pool.Count - 1;
                    var component = pool[lastIndex];
                    pool.RemoveAt(lastIndex);
                    return component;
                }
            }

            if(_Prototype == null)
            {
                _Prototype = CreateInstance<SubGraphObject>();
            }
            // Points the shared prototype at the requested graph data so that Instantiate copies
            // it into the new instance.
            _Prototype._NodeGraphData = nodeGraphData;
            
            // Create an instance by copying the prototype object.
            SetIsCloning(true);

            using var _0 = CollectionPool<List<IIdResolver>, IIdResolver>.Get(out wireMappers);
            using var _1 = CollectionPool<List<IChangeListener>, IChangeListener>.Get(out graphRemappers);

            var subGraphObject = Instantiate(_Prototype);
            subGraphObject._OriginalGraphData = nodeGraphData;
            SetIsCloning(false);

            // Each resolver's result, a pair of input and output port ids, is collected and passed
            // to every change listener along with the graph owner and the new object.
            using var _2 = CollectionPool<List<(long inputPortId, long outputPortId)>, (long, long)>.Get(out var removedWires);
            foreach(var requester in wireMappers)
            {
                var wiresToRemove = requester.ResolveId(subGraphObject);
                removedWires.Add(wiresToRemove);
            }
            var ownerObject = nodeGraphData.GetManagedReference().Owner;
            foreach(var builder in graphRemappers)
            {
                builder.NotifyChanged(ownerObject, subGraphObject, removedWires);
            }

            // Wires are reconnected only after all remapping, then the new object takes ownership
            // of the graph before ReleaseNodes.
            subGraphObject.GetNodeGraph().ReconnectWires();

            subGraphObject.GetNodeGraph().Owner = subGraphObject;
            subGraphObject.GetNodeGraph().ReleaseNodes();
            return subGraphObject;
        }

        public static void Release(SubGraphObject instance)
        {
            var nodeGraphData = instance._OriginalGraphData;

            // Search by NodeGraphData
            if(!_Pool.TryGetValue(nodeGraphData, out var pool))
            {
                // Create and register a new pool
                pool = new List<SubGraphObject>();
                // The first release for a given graph data creates its pool list. Instances are
                // added without any check for duplicates.
                _Pool.Add(nodeGraphData, pool);
            }

            // Store instances that are no longer needed in the pool.
            pool.Add(instance);
        }
    }
}
