/*
 * Entry point of a function graph. When activated, it plays its execute output, forwards update
 * and pause calls to that output, and stops it on deactivation. Its parameters are exposed as
 * output data variables keyed by UniqueId. When flow leaving the execute port reaches an exit
 * node, OnExit decides what happens next.
 */
using System;
using Core;
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][MenuName("")][FixedTitleName("Start Function")][NodeKind(NodeAttributes.Unique | NodeAttributes.DontDelete)][AssetGuid("")]
    internal sealed class FunctionStartNode : FunctionNodeBase, IPauseReceiver, IUpdateReceiver
    {
        [SerializeField]
        private OutputExecutePort _Execute = new();
        internal static string GetExecuteFieldName() => nameof(_Execute);
        [SerializeField]
        internal IdentifiedList<UniqueId, OutputDataVariable> _Parameters = new IdentifiedList<UniqueId, OutputDataVariable>();
        private Func<OutputExecutePort, FlowExitNode, bool> exitCallback;

        internal static string StartTitleKey()
        {
            return StringTable.GetString129();
        }

        internal static string StartMenuKey()
        {
            return StringTable.GetString13();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Created once and reused on later activations.
            exitCallback ??= OnExit;
            _Execute.Play(exitCallback);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            _Execute.Stop();
        }

        /// <summary>
        /// A ContinueNode restarts the execute flow from this node. Any other exit logs a warning
        /// and stops the owning graph with a true result. In both cases the exit counts as handled.
        /// </summary>
        private bool OnExit(OutputExecutePort s, FlowExitNode t)
        {
            switch (t)
            {
                case ContinueNode _:
                    s.Restart();
                    break;
                default:
                    Debug.LogWarning(StringTable.GetString130());
                    nodeRecord.Owner().StopAndNotify(true);
                    break;
            }
            return true;
        }

        public void OnPause(bool pause)
        {
            if (pause)
            {
                _Execute.Pause();
            }
            else
            {
                _Execute.Resume();
            }
        }

        public void OnUpdate()
        {
            _Execute.Update();
        }
    }
}
