/*
 * Top-level graph that starts with a single named start node and drives its service nodes while
 * playing. Play collects every ServiceNodeBase in node order, activating each one, then resets
 * those that are resettable; stop deactivates the collected nodes and clears the list. Pause,
 * resume, update, late update and fixed update each reach only listed nodes that implement the
 * matching receiver interface.
 */
using System;
using System.Collections.Generic;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [DisallowedTypes(typeof(FunctionNodeBase))]
    [AssetGuid("")]
    internal class LogicGraph : NodeGraph
    {
        private List<ServiceNodeBase> _ServiceNodes;

        public LogicGraph()
        {
            var startComponent = new NodeRecord(new StartNode());
            startComponent.SetPosition(new RectInt(0, 0, 150, 0));
            startComponent.SetName(StringTable.GetString128());
            AddNode(startComponent);
        }

        #region implementation

        protected override void OnPlay()
        {
            base.OnPlay();

            if (_ServiceNodes == null)
            {
                _ServiceNodes = new List<ServiceNodeBase>();
            }
            else
            {
                // The list is reused across plays, and clearing it drops nodes collected by an
                // earlier run.
                _ServiceNodes.Clear();
            }

            for (var i = 0; i < NodeCount; i++)
            {
                var node = GetNodeAt(i);
                if (node is ServiceNodeBase serviceNode)
                {
                    _ServiceNodes.Add(serviceNode);
                    serviceNode.IsActive = true;
                }
            }

            // Resetting happens in a second pass, so every service node is already active when any
            // of them is reset.
            for (var i = 0; i < _ServiceNodes.Count; i++)
            {
                var serviceNode = _ServiceNodes[i];
                if (serviceNode is IResettable resettable)
                {
                    resettable.Reset();
                }
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Only nodes collected on play are deactivated; nodes added to the graph after play
            // are not touched.
            foreach (var serviceNode in _ServiceNodes)
            {
                serviceNode.IsActive = false;
            }

            _ServiceNodes.Clear();
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Unlike the update loops, pause and resume reach every listed receiver without
            // checking the play state in between.
            foreach (var serviceNode in _ServiceNodes)
            {
                if (serviceNode is IPauseReceiver pauseReceiver)
                {
                    SafeInvokeExtensions.SafeInvoke(pauseReceiver, true);
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            foreach (var serviceNode in _ServiceNodes)
            {
                if (serviceNode is IPauseReceiver pauseReceiver)
                {
                    SafeInvokeExtensions.SafeInvoke(pauseReceiver, false);
                }
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            foreach (var serviceNode in _ServiceNodes)
            {
                if (serviceNode is IUpdateReceiver updateReceiver)
                {
                    SafeInvokeExtensions.SafeInvoke(updateReceiver);

                    // A node may stop or pause the graph during its call. Breaking then skips the
                    // remaining nodes, and after a stop it also avoids continuing to enumerate the
                    // list that OnStop has just cleared.
                    if (PlayState != PlayState.Playing) break;
                }
            }
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            foreach (var serviceNode in _ServiceNodes)
            {
                if (serviceNode is IRefreshable refreshable)
                {
                    SafeInvokeExtensions.SafeInvoke(refreshable);

                    if (PlayState != PlayState.Playing) break;
                }
            }
        }

        protected override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            foreach (var serviceNode in _ServiceNodes)
            {
                if (serviceNode is ISignalReceiver signalReceiver)
                {
                    SafeInvokeExtensions.SafeInvoke(signalReceiver);

                    if (PlayState != PlayState.Playing) break;
                }
            }
        }

        #endregion
    }
}
