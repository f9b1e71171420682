/*
 * Runs a function graph as a nested subgraph for a node component. Activate resolves the
 * referenced graph, takes a pooled SubGraphObject, wires it to the component's controller and
 * player, copies input arguments into the start node's parameters by Id and plays the graph;
 * Deactivate copies the return node's parameters into output arguments by Id, stops the graph and
 * returns the object to the pool. Activation handlers fire when an object is assigned and again
 * when it is released, and an optional completion callback is attached to the graph as a pause
 * listener for the length of the call. Only one function graph can be active at a time.
 */
using System;
using System.Diagnostics;
using Core;
using LogicToolkit;
using UnityEngine;

namespace Internal 
{
    [Serializable]
    internal class SubGraphCaller
    {
        internal const string PROP__FunctionGraph = nameof(_FunctionGraph);
        internal const string PROP__InputArguments = nameof(_InputArguments);
        internal const string PROP__OutputArguments = nameof(_OutputArguments);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action _OnAssignSubgraphObject;

        /// <summary>
        /// Kept so Deactivate can remove the same delegate that Activate added.
        /// </summary>
        private Action<bool> _OnSubGraphComplete;

        [SerializeField]
        internal FunctionGraphReference _FunctionGraph = new FunctionGraphReference(null);
        [SerializeField]
        internal InputArgumentList _InputArguments = new InputArgumentList();
        [SerializeField]
        [FieldPlacement(FieldPlacement.Right)]
        internal OutputArgumentList _OutputArguments = new OutputArgumentList();

        /// <summary>
        /// Can stay set after an activation whose graph is not a FunctionGraphBase; the next
        /// Activate or Deactivate releases it.
        /// </summary>
        private SubGraphObject _AssignedSubgraphObject = null;
        private FunctionGraphBase _AssignedFunctionGraph = null;

        public SubGraphObject SubGraph => _AssignedSubgraphObject;

        public void AddActivatedHandler(Action handler)
        {
            _OnAssignSubgraphObject += handler;
        }

        public void RemoveActivatedHandler(Action handler)
        {
            _OnAssignSubgraphObject -= handler;
        }
        
        public bool Activate(NodeComponent component, Action<bool> onSubGraphComplete = null)
        {
            // Refuses while a function graph is active, so Deactivate must run before activating
            // again.
            if (component == null || _AssignedFunctionGraph != null)
                return false;

            LogicController logicController = component.Node.NodeGraph.LogicController;
            // Fails when the reference resolves to nothing or to null data.
            if(!_FunctionGraph.TryGetFunctionGraph(logicController, out NodeGraphData graphData)|| graphData == null)
                return false;

            if(_AssignedSubgraphObject != null)
            {
                SubGraphObject.Release(_AssignedSubgraphObject);
                _AssignedSubgraphObject = null;
            }
            
            _AssignedSubgraphObject = SubGraphObject.Acquire(graphData);
            _AssignedSubgraphObject.SetOwnerComponent(component);

            NodeGraph graph = _AssignedSubgraphObject.GetNodeGraph();
            // Controller and player come from the calling component and must be set before the
            // graph plays.
            graph.LogicController = logicController;
            graph.Player = component.Player;
            
            _AssignedFunctionGraph = graph as FunctionGraphBase;

            // Handlers run even if the graph is not a function graph, in which case the object
            // stays assigned and false is returned.
            _OnAssignSubgraphObject?.Invoke();

            if (_AssignedFunctionGraph == null)
                return false;

            _OnSubGraphComplete = onSubGraphComplete;
            if (_OnSubGraphComplete != null)
                _AssignedFunctionGraph.AddPauseListener(_OnSubGraphComplete);
            
            // Start-node parameters without a matching input argument get their default value and
            // a warning naming the parameter.
            var parameters = _AssignedFunctionGraph.GetStartNode()._Parameters.GetItemEnumerator();
            try
            {
                while (parameters.MoveNext())
                {
                    var parameter = parameters.Current;
                    if (_InputArguments.TryGetById(parameter.Id, out var v))
                    {
                        parameter.SetValue(v.InputValue);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarningFormat(EncodedStrings.StringTable.GetString22(), parameter.Name);
                        parameter.SetDefault();
                    }
                }
            }
            finally
            {
                // Disposed in finally so the enumerator is released even if a SetValue throws.
                parameters.Dispose();
            }

            _AssignedFunctionGraph.Play();
            return true;
        }

        /// <summary>
        /// This and the three methods below forward to the active function graph and do nothing
        /// when none is active.
        /// </summary>
        public void Play()
        {
            if (_AssignedFunctionGraph == null)
                return;
            
            _AssignedFunctionGraph.RequestCancel();
        }
        public void Pause()
        {
            if (_AssignedFunctionGraph == null)
                return;
            
            _AssignedFunctionGraph.RunUpdate();
        }
        public void Resume()
        {
            if (_AssignedFunctionGraph == null)
                return; 
            
            _AssignedFunctionGraph.Pause();
        }
        public void Stop()
        {
            if (_AssignedFunctionGraph == null)
                return;   
            
            _AssignedFunctionGraph.Resume();
        }
        /// <summary>
        /// Output values are read from the return node before the graph is stopped; an output
        /// argument with no matching parameter gets its default and a warning.
        /// </summary>
        public void Deactivate()
        {
            if (_AssignedFunctionGraph != null)
            {
                for (int i = 0; i < _OutputArguments.Count; i++)
                {
                    var parameter = _OutputArguments.GetAt(i);
                    if (_AssignedFunctionGraph.GetReturnNode()._Parameters.TryGetById(parameter.Id, out var v))
                    {
                        IInputDataPort port = v.Port;
                        parameter.OutputValue.SetValue(port);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(EncodedStrings.StringTable.GetString23());
                        parameter.OutputValue.SetDefault();
                    }
                }
                
                if (_OnSubGraphComplete != null)
                    _AssignedFunctionGraph.RemovePauseListener(_OnSubGraphComplete);
                
                _AssignedFunctionGraph.Stop();

                _AssignedFunctionGraph = null;
            }
            if (_AssignedSubgraphObject != null)
            {
                SubGraphObject.Release(_AssignedSubgraphObject);
                _AssignedSubgraphObject = null;
                // Handlers run after the object is released, so they see SubGraph as null.
                _OnAssignSubgraphObject?.Invoke();
            }
        }
        
    }
}
