/*
 * Holds a logic player's graphs and blackboards and routes events between Receive Event
 * components. The main graph and the id-keyed function graphs each point back to this controller;
 * the constructor sets this, and it is set again after deserialization. Receivers register under
 * an event key while they are active, and DispatchEvent looks up that key and calls every receiver
 * filed under it, in registration order. ResolveReference normalises keys, so a key owned by the
 * player's runtime asset is filed under the player's Asset.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [IgnoreGenerator]
    public class LogicController : IBlackboardOwner, IBlackboardHost, ISerializationCallbackReceiver
    {
        [SerializeField]
        private NodeGraphData _MainGraph;
        internal static string GetRootGraphPropertyPath() => nameof(_MainGraph);
        internal LogicPlayerBase _Player;
        public NodeGraph MainGraph
        {
            get => _MainGraph?.GetManagedReference();
        }
        public Blackboard Blackboard
        {
            get => _Blackboard;
        }
        internal Blackboard GetPrivateBlackboard() => _PrivateBlackboard;
        public BlackboardDataLink BlackboardDataLink
        {
            get => _BlackboardDataLink;
        }
        [SerializeField]
        private IdentifiedList<long, NodeGraphData> _Functions = new IdentifiedList<long, NodeGraphData>();
        internal static string GetGraphsPropertyPath() => nameof(_Functions);
        [SerializeField]
        private Blackboard _Blackboard = new Blackboard();
        internal static string GetBlackboardPropertyName() => nameof(_Blackboard);
        [SerializeField]
        private Blackboard _PrivateBlackboard = new Blackboard();
        internal static string BackupBlackboardPropertyName() => nameof(_PrivateBlackboard);
        [SerializeField]
        private BlackboardDataLink _BlackboardDataLink = new BlackboardDataLink();
        internal static string DataLinkPropertyName() => nameof(_BlackboardDataLink);
        [SerializeField]
        private FunctionDefinitionMap _EventDefinitions = new FunctionDefinitionMap();
        internal static string EventInterfaceMapPropertyName => nameof(_EventDefinitions);
        [SerializeField]
        private List<EventInterfaceAsset> _EventInterfaces = new List<EventInterfaceAsset>();
        internal static string Events => nameof(_EventInterfaces);
        /// <summary>
        /// Builds a fresh LogicGraph as the main graph, links it back to this controller and names
        /// it from the string table.
        /// </summary>
        internal LogicController()
        {
            LogicGraph graph = new LogicGraph();
            graph.LogicController = this;
            NodeGraphData mainGraph = new NodeGraphData(graph);
            mainGraph.SetName(StringTable.GetString109());
            _MainGraph = mainGraph;
        }
        public int FunctionGraphCount
        {
            get => _Functions.Count;
        }
        public NodeGraph GetFunctionGraphAt(int index)
        {
            // If GetAt returns null, null is returned instead of throwing.
            return _Functions.GetAt(index)?.GetManagedReference();
        }
        public bool TryGetFunctionGraph(long id, out NodeGraph nodeGraph)
        {
            NodeGraphData graphData;
            if (_Functions.TryGetById(id, out graphData))
            {
                nodeGraph = graphData.GetManagedReference();
                return true;
            }
            else
            {
                nodeGraph = null;
                return false;
            }
        }
        internal FunctionDefinitionMap GetEventDefinitions() => _EventDefinitions;
        internal List<EventInterfaceAsset> GetEventInterfaces() => _EventInterfaces;

        /// <summary>
        /// Receivers grouped by resolved event key. Entries are added without a duplicate check, so
        /// a component registered twice receives each event twice. Emptied lists stay in the
        /// dictionary.
        /// </summary>
        private Dictionary<OwnerIdKey, List<ReceiveEventComponent>> _ReceiveComponents = new Dictionary<OwnerIdKey, List<ReceiveEventComponent>>();
        internal void RegisterReceiver(ReceiveEventComponent receiveEventComponent)
        {
            OwnerIdKey reference = ResolveReference(receiveEventComponent.GetReference());
            if (!_ReceiveComponents.TryGetValue(reference, out List<ReceiveEventComponent> list))
            {
                list = new List<ReceiveEventComponent>();
                _ReceiveComponents.Add(reference, list);
            }
            list.Add(receiveEventComponent);
        }

        internal void DispatchEvent(OwnerIdKey reference, LogicPlayerBase player, InputArgumentList arguments)
        {
            // An event with no registered receivers is dropped silently. The same argument list is
            // passed to each receiver.
            if (_ReceiveComponents.TryGetValue(reference, out List<ReceiveEventComponent> list))
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    ReceiveEventComponent component = list[i];
                    component.Receive(player, arguments);
                }
            }
        }

        internal void UnregisterReceiver(ReceiveEventComponent receiveEventComponent)
        {
            // Resolved the same way as in RegisterReceiver, so the component is found under the
            // key it was filed by. List.Remove takes out only the first matching entry.
            OwnerIdKey reference = ResolveReference(receiveEventComponent.GetReference());
            if (_ReceiveComponents.TryGetValue(reference, out List<ReceiveEventComponent> list))
            {
                list.Remove(receiveEventComponent);
            }
        }

        /// <summary>
        /// Example: when _Player is a LogicPlayer whose GetRuntimeAsset() equals the key's Owner,
        /// the returned key carries logicPlayer.Asset instead. With no player, another player type
        /// or a different owner, the key comes back as given.
        /// </summary>
        private OwnerIdKey ResolveReference(OwnerIdKey reference)
        {
            LogicPlayer logicPlayer;
            if (_Player != null)
            {
                logicPlayer = _Player as LogicPlayer;
                if (logicPlayer != null && logicPlayer.GetRuntimeAsset() == reference.Owner)
                {
                    reference.Owner = logicPlayer.Asset;
                }
            }

            return reference;
        }

        internal void SetOwner(UnityEngine.Object owner)
        {
            // Applies the owner to the main graph and to every function graph. The main graph data
            // is dereferenced without a null check.
            _MainGraph.GetManagedReference().Owner = owner;
            for (int i = 0; i < _Functions.Count; ++i)
            {
                NodeGraphData function = _Functions.GetAt(i);
                function.GetManagedReference().Owner = owner;
            }
        }

        internal void ResetDataLinks()
        {
            BlackboardDataLink dataLinks = BlackboardDataLink;
            // Calls Unlink on every blackboard data link entry. The link list itself is not
            // cleared here.
            for (int i = 0; i < dataLinks.Count; ++i)
            {
                BlackboardDataLinkReference dataLink = dataLinks[i];
                dataLink.Unlink();
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Relinks every graph to this controller, because the constructor links only the graph
            // it builds itself and deserialization supplies the graph objects from saved data.
            _MainGraph.GetManagedReference().LogicController = this;
            for (int i = 0; i < _Functions.Count; ++i)
            {
                NodeGraphData function = _Functions.GetAt(i);
                function.GetManagedReference().LogicController = this;
            }
        }
    }
}
