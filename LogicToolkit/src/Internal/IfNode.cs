/*
 * Runs the first condition branch whose boolean input is true, or the else port if none is, and
 * moves on through _Completed once that branch finishes. Activation picks and plays one port;
 * update and pause calls go only to that port, and deactivation stops it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Internal;

namespace Internal
{
    [Serializable]
    class ConditionBranch
    {
        public LogicToolkit.InputField<bool> Input = new LogicToolkit.InputField<bool>();
        public LogicToolkit.OutputExecutePort Then = new LogicToolkit.OutputExecutePort();
    }
}

namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("If")]
    [MenuName("Flow Controls/If")]
    [AssetGuid("")]
    sealed class IfNode : FlowNode, IUpdateReceiver, IPauseReceiver
    {
        [SerializeField]
        [FieldPlacement(FieldPlacement.Top)]
        [InlineField]
        List<ConditionBranch> _Conditions = new List<ConditionBranch>();
        [SerializeField]
        OutputExecutePort _Else = new OutputExecutePort();
        [SerializeField]
        OutputTransitionPort _Completed = new OutputTransitionPort();

        /// <summary>
        /// The port currently playing, or null when inactive, so the update, pause and stop calls
        /// skip it.
        /// </summary>
        OutputExecutePort runningActionPort = null;

        protected override void OnActivated()
        {
            base.OnActivated();

            runningActionPort = null;
            // Conditions are tested in list order and the first true one wins; with inputs false,
            // true, true only the second branch runs.
            foreach (var test in _Conditions)
            {
                if (test.Input.Value)
                {
                    runningActionPort = test.Then;
                    break;
                }
            }
            if (runningActionPort == null)
            {
                runningActionPort = _Else;
            }

            // The delegate is built once and the same instance is handed to every Play call.
            onCompleted ??= OnCompleted;
            // If Play returns false, the node goes straight on to _Completed.
            if (runningActionPort.Play(onCompleted))
            {
            }
            else Completed();
        }

        private void Completed()
        {
            Transition(_Completed);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            runningActionPort?.Stop();
            runningActionPort = null;
        }


        Func<OutputExecutePort, FlowExitNode, bool> onCompleted;

        bool OnCompleted(OutputExecutePort outputExecute, FlowExitNode exitNode)
        {
            // Only a plain finish (null) or an ExitNode counts as completion here; any other exit
            // node makes the callback return false without a transition.
            if (exitNode == null || exitNode is ExitNode)
            {
                Completed();
                return true;
            }
            return false;
        }

        void IUpdateReceiver.OnUpdate()
        {
            runningActionPort?.Update();
        }

        void IPauseReceiver.OnPause(bool paused)
        {
            if (paused)
            {
                runningActionPort?.Pause();
            }
            else
            {
                runningActionPort?.Resume();
            }
        }
    }
}
