/*
 * Base of all node graphs: it owns the serialized node list, wire list and blackboard, and runs a
 * play state machine. Play, Stop, Pause and Resume set the new PlayState first and then call the
 * matching virtual hook for subclasses. RunUpdate, RunLateUpdate and RunFixedUpdate reach their
 * hooks only while Playing. After Unity deserializes the graph, ReconnectWires rebinds every wire
 * to the ports that list it and then calls the subclass's OnAfterDeserialize.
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
    [HideInVariableMenu]
    public abstract class NodeGraph : IBlackboardOwner, IBlackboardHost, ISerializationCallbackReceiver
    {
        private LogicPlayerBase _Player;
        [NonSerialized]
        private LogicController _LogicController;
        private UnityEngine.Object _Owner;
        /// <summary>
        /// Invoked by the PlayState setter; listeners are added through the
        /// AddPauseListener(Action) overload.
        /// </summary>
        private Action _PlayStateChanged;
        [NonSerialized]
        internal NodeGraphData graphData;
        /// <summary>
        /// Invoked by StopAndNotify with its flag; listeners are added through the
        /// AddPauseListener(Action&lt;bool&gt;) overload.
        /// </summary>
        private Action<bool> _Stopped;

        [SerializeField]
        private IdentifiedList<long, NodeRecord> _Nodes = new IdentifiedList<long, NodeRecord>();
        internal static string GetNodesPropertyName() => nameof(_Nodes);
        [SerializeField]
        private IdentifiedList<long, SerializedWireHolder> _Wires = new IdentifiedList<long, SerializedWireHolder>();
        internal static string GetWiresPropertyName() => nameof(_Wires);
        [SerializeField]
        private Blackboard _Blackboard = new Blackboard();
        internal static string BlackboardPropertyName() => nameof(_Blackboard);

        private PlayState _PlayState = PlayState.Stopped;

        /// <summary>
        /// Shared by all graphs; ReconnectWires borrows a list only for a port that has ids to
        /// delete and always hands it back.
        /// </summary>
        private static LockedPool<List<long>> _WireIdListPool = new LockedPool<List<long>>(
            () => new List<long>(), null, list => list.Clear(), null, true, 10, 10000);

        internal static string DefaultNodesName => StringTable.GetString112();

        internal static string DefaultWiresName => StringTable.GetString113();

        internal static string DefaultBlackboardName => StringTable.GetString96();

        public LogicPlayerBase Player
        {
            get => _Player;
            internal set => _Player = value;
        }

        public LogicController LogicController
        {
            get => _LogicController;
            internal set => _LogicController = value;
        }

        public UnityEngine.Object Owner
        {
            get => _Owner;
            internal set => _Owner = value;
        }

        #region implementation

        internal void AddPauseListener(Action callback)
        {
            _PlayStateChanged += callback;
        }

        internal void RemovePauseListener(Action callback)
        {
            _PlayStateChanged -= callback;
        }

        public PlayState PlayState
        {
            get => _PlayState;
            private set
            {
                // Setting the same state again is ignored, so listeners fire only on real
                // transitions.
                if (_PlayState == value)
                {
                    return;
                }

                _PlayState = value;
                _PlayStateChanged?.Invoke();
            }
        }

        public string Name
        {
            // Reads through graphData, which this class does not serialize and NodeGraphData
            // assigns after deserialization; while graphData is null, Name and Id throw
            // NullReferenceException.
            get => graphData.GetName();
            set => graphData.SetName(value);
        }

        public long Id
        {
            get => graphData.Id;
        }

        public Blackboard Blackboard => _Blackboard;

        public int NodeCount => _Nodes.Count;

        protected virtual void OnPlay()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnLateUpdate()
        {
        }

        protected virtual void OnFixedUpdate()
        {
        }

        #region update

        internal virtual void ReleaseNodes()
        {
            for (var i = 0; i < _Nodes.Count; i++)
            {
                // Calls RunHook on every node record whose managed reference is set and skips
                // records whose reference is null.
                _Nodes.GetAt(i).GetManagedReference()?.RunHook();
            }
        }

        /// <summary>
        /// Only a stopped graph starts, so Play while playing or paused changes nothing. The state
        /// is set before OnPlay, so the hook and any state listener already see Playing.
        /// </summary>
        internal void Play()
        {
            // While Trial.IsTrialExpired() returns true, Play and the three update entry points
            // return without doing anything.
            if (Trial.IsTrialExpired())
            {
                return;
            }

            if (PlayState == PlayState.Stopped)
            {
                PlayState = PlayState.Playing;
                OnPlay();
            }
        }

        internal void Stop()
        {
            // Stopping works from Playing or Paused, and a stopped graph ignores it, so OnStop
            // runs once per play.
            if (PlayState != PlayState.Stopped)
            {
                PlayState = PlayState.Stopped;
                OnStop();
            }
        }

        internal void Pause()
        {
            // Pause applies only while Playing and Resume only while Paused, so repeated calls
            // don't run the hooks again.
            if (PlayState == PlayState.Playing)
            {
                PlayState = PlayState.Paused;
                OnPause();
            }
        }

        internal void Resume()
        {
            if (PlayState == PlayState.Paused)
            {
                PlayState = PlayState.Playing;
                OnResume();
            }
        }

        internal void AddPauseListener(Action<bool> callback)
        {
            _Stopped += callback;
        }

        internal void RemovePauseListener(Action<bool> callback)
        {
            _Stopped -= callback;
        }

        /// <summary>
        /// Listeners receive the flag before Stop runs, so they see the graph still in its previous
        /// state. Stop then skips OnStop if the graph was already stopped.
        /// </summary>
        internal void StopAndNotify(bool stopped)
        {
            _Stopped?.Invoke(stopped);
            Stop();
        }

        internal void RunUpdate()
        {
            if (Trial.IsTrialExpired())
            {
                return;
            }

            if (PlayState == PlayState.Playing)
            {
                OnUpdate();
            }
        }

        internal void RunLateUpdate()
        {
            if (Trial.IsTrialExpired())
            {
                return;
            }

            if (PlayState == PlayState.Playing)
            {
                OnLateUpdate();
            }
        }

        internal void RunFixedUpdate()
        {
            if (Trial.IsTrialExpired())
            {
                return;
            }

            if (PlayState == PlayState.Playing)
            {
                OnFixedUpdate();
            }
        }

        #endregion

        #region component

        internal void AddNode(NodeRecord node)
        {
            _Nodes.Add(node);
        }
        
        internal int IndexOfNode(NodeRecord node)
        {
            return _Nodes.IndexOf(node);
        }
        
        public Node GetNodeAt(int index)
        {
            // Returns the node held by the record at that index; ReleaseNodes treats this value as
            // possibly null.
            return _Nodes.GetAt(index).GetManagedReference();
        }

        public bool TryGetNode(long id, out Node node)
        {
            if (_Nodes.TryGetById(id, out var component))
            {
                node = component.GetManagedReference();
                return true;
            }

            // On a miss, node is set to default and false is returned.
            node = default;
            return false;
        }
        
        #endregion

        #endregion

        protected virtual void OnAfterDeserialize()
        {
        }

        /// <summary>
        /// Rebuilds wire endpoints in two passes. First both ends of every wire are cleared; then
        /// each node is initialized with this graph, and each of its ports claims the wires whose
        /// ids it lists.
        /// </summary>
        internal void ReconnectWires()
        {
            for (var i = 0; i < _Wires.Count; i++)
            {
                var extendedWire = _Wires.GetAt(i);
                var wire = extendedWire.GetManagedReference();
                wire.OutputPort = null;
                wire.InputPort = null;
            }

            for (var n = 0; n < _Nodes.Count; n++)
            {
                var item = _Nodes.GetAt(n);
                item.Initialize(this);

                for (int i = 0, portCount = item.PortCount(); i < portCount; i++)
                {
                    var port = item.GetPort(i);
                    List<long> deleteWireIdList = null;

                    try
                    {
                        if (port is IInputPort inputPort)
                        {
                            for (var j = 0; j < inputPort.ConnectedWiresCount; j++)
                            {
                                var wireId = inputPort.GetConnectedWireIdAt(j);

                                // A wire joins an input port only if its id exists and no earlier
                                // port has claimed its input end; otherwise the id is queued for
                                // removal from this port. For example, if two input ports both
                                // list wire 5, the first gets it and the second drops id 5.
                                if (_Wires.TryGetById(wireId, out var extendedWire))
                                {
                                    var wire = extendedWire.GetManagedReference();
                                    if (wire.InputPort == null)
                                    {
                                        wire.InputPort = inputPort;
                                        continue;
                                    }
                                }

                                deleteWireIdList ??= _WireIdListPool.Get();
                                deleteWireIdList.Add(wireId);
                            }

                            // Deletion waits until the loop ends, so removing ids does not shift
                            // the indexes still being read.
                            if (deleteWireIdList != null)
                            {
                                inputPort.DeleteWireIds(deleteWireIdList);
                            }
                        }

                        if (port is IOutputPort outputPort)
                        {
                            for (var j = 0; j < outputPort.ConnectedWiresCount; j++)
                            {
                                var wireId = outputPort.GetConnectedWireIdAt(j);

                                // Output ends follow the same claim-or-drop rule as inputs.
                                if (_Wires.TryGetById(wireId, out var extendedWire))
                                {
                                    var wire = extendedWire.GetManagedReference();
                                    if (wire.OutputPort == null)
                                    {
                                        wire.OutputPort = outputPort;
                                        continue;
                                    }
                                }

                                deleteWireIdList ??= _WireIdListPool.Get();
                                deleteWireIdList.Add(wireId);
                            }

                            if (deleteWireIdList != null)
                            {
                                outputPort.DeleteWireIds(deleteWireIdList);
                            }
                        }
                    }
                    finally
                    {
                        // The borrowed list goes back to the pool even when DeleteWireIds throws.
                        if (deleteWireIdList != null)
                        {
                            _WireIdListPool.Release(deleteWireIdList);
                        }
                    }
                }
            }

            // The subclass hook runs last, after every wire has its ports, so overrides see a
            // fully connected graph.
            OnAfterDeserialize();
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Reconnection is skipped while SubGraphObject reports cloning, so in that case
            // neither the wires nor the subclass hook are processed.
            if (!SubGraphObject.IsCloning())
            {
                ReconnectWires();
            }
        }

        protected virtual void OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            // Forwards Unity's pre-serialization callback to the subclass hook, which does nothing
            // in this base class.
            OnBeforeSerialize();
        }
    }
}
