/*
 * Base for graphs that behave like functions: each newly constructed graph is seeded with a start,
 * a return and a cancel node. Play activates the start node, and a cancel request activates the
 * cancel node. Update and pause reach only those two nodes, cancel first, behind null checks
 * because the cached references stay empty until the constructor or RefreshNodes fills them.
 * Blackboard defaults are stored on play and restored on stop, so variable changes from one run
 * don't carry into the next.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [DisallowedTypes(typeof(ServiceNodeBase))]
    [AssetGuid("")]
    internal abstract class FunctionGraphBase : NodeGraph
    {
        private FunctionStartNode _FunctionStartNode;
        private FunctionReturnNode _FunctionReturnNode;
        private FunctionCancelNode _FunctionCancelNode;

        public FunctionGraphBase()
        {
            _FunctionStartNode = new FunctionStartNode();
            var startComponent = new NodeRecord(_FunctionStartNode);
            // RectInt takes x, y, width and height. Start sits at the origin, return 300 to the
            // right and cancel 300 below, each 150 wide.
            startComponent.SetPosition(new RectInt(0, 0, 150, 0));
            AddNode(startComponent);

            _FunctionReturnNode = new FunctionReturnNode();
            var returnComponent = new NodeRecord(_FunctionReturnNode);
            returnComponent.SetPosition(new RectInt(300, 0, 150, 0));
            AddNode(returnComponent);

            _FunctionCancelNode = new FunctionCancelNode();
            var cancelComponent = new NodeRecord(_FunctionCancelNode);
            cancelComponent.SetPosition(new RectInt(0, 300, 150, 0));
            AddNode(cancelComponent);
        }

        #region implementation

        internal FunctionStartNode GetStartNode() => _FunctionStartNode;

        internal FunctionReturnNode GetReturnNode() => _FunctionReturnNode;

        internal FunctionCancelNode GetCancelNode() => _FunctionCancelNode;

        internal void RequestCancel()
        {
            // Requests made while stopped are dropped, so the cancel node can't already be active
            // when the next play begins.
            if (PlayState == PlayState.Stopped)
                return;

            if (_FunctionCancelNode != null)
            {
                _FunctionCancelNode.IsActive = true;
            }
        }

        protected override void OnPlay()
        {
            base.OnPlay();

            // Rescans the node list when no start node is cached, so play still finds a start node
            // that exists in the graph.
            if (_FunctionStartNode == null)
            {
                RefreshNodes();
            }

            // Defaults are stored before the start node activates, so the snapshot is taken before
            // any node of this run can write to the blackboard.
            Blackboard.StoreAllDefaults();

            if (_FunctionStartNode != null)
            {
                _FunctionStartNode.IsActive = true;
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (_FunctionCancelNode != null)
            {
                _FunctionCancelNode.IsActive = false;
            }

            if (_FunctionStartNode != null)
            {
                _FunctionStartNode.IsActive = false;
            }

            // Restoring runs after both nodes are deactivated and undoes blackboard writes made
            // during the run.
            Blackboard.RestoreAllDefaults();
        }

        protected override void OnPause()
        {
            base.OnPause();

            PauseNodes(true);
        }

        private void PauseNodes(bool paused)
        {
            if (_FunctionCancelNode != null)
            {
                SafeInvokeExtensions.SafeInvoke(_FunctionCancelNode, paused);
            }

            if (_FunctionStartNode != null)
            {
                SafeInvokeExtensions.SafeInvoke(_FunctionStartNode, paused);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            PauseNodes(false);
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (_FunctionCancelNode != null)
            {
                SafeInvokeExtensions.SafeInvoke(_FunctionCancelNode);
            }

            if (_FunctionStartNode != null)
            {
                SafeInvokeExtensions.SafeInvoke(_FunctionStartNode);
            }
        }

        private void RefreshNodes()
        {
            _FunctionStartNode = null;
            _FunctionReturnNode = null;
            _FunctionCancelNode = null;

            // Scans nodes in order and stops as soon as all three types are found; until then a
            // later match of a type replaces an earlier one. For example, with two start nodes and
            // no cancel node, the whole list is scanned and the second start node is kept.
            for (var i = 0; i < NodeCount; i++)
            {
                var node = GetNodeAt(i);
                if (node is FunctionStartNode functionStartNode)
                {
                    _FunctionStartNode = functionStartNode;
                }
                else if (node is FunctionReturnNode functionReturnNode)
                {
                    _FunctionReturnNode = functionReturnNode;
                }
                else if (node is FunctionCancelNode functionCancelNode)
                {
                    _FunctionCancelNode = functionCancelNode;
                }

                if (_FunctionStartNode != null
                    && _FunctionReturnNode != null
                    && _FunctionCancelNode != null)
                {
                    break;
                }
            }
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // Runs as the hook at the end of NodeGraph.ReconnectWires, so the cached nodes match
            // the deserialized node list.
            RefreshNodes();
        }

        #endregion
    }
}
