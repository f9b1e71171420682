/*
 * A function graph node that, while active, plays its execute output and drives it with the update
 * and pause calls it receives. It stops that output when deactivated.
 */
using System;
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][MenuName("")][FixedTitleName("Cancel Function")][NodeKind(NodeAttributes.Unique | NodeAttributes.DontDelete)]
    internal sealed class FunctionCancelNode : FunctionNodeBase, IPauseReceiver, IUpdateReceiver
    {
        [SerializeField]
        private OutputExecutePort _Execute = new();
        internal static string GetExecuteFieldName() => nameof(_Execute);
        private Func<OutputExecutePort, FlowExitNode, bool> exitCallback;

        internal static string TitleKey()
        {
            return StringTable.GetString129();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // The delegate is created once and reused on later activations, so no new delegate is
            // allocated each time.
            exitCallback ??= OnExit;
            _Execute.Play(exitCallback);
        }

        /// <summary>
        /// Accepts every exit by returning true and takes no other action.
        /// </summary>
        private bool OnExit(OutputExecutePort s, FlowExitNode t)
        {
            return true;
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            _Execute.Stop();
        }

        /// <summary>
        /// Maps the pause flag to Pause or Resume on the execute port.
        /// </summary>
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
