/*
 * Base for event nodes that own one _Execute output and run it through PlayExecution, with the
 * runtime's update and pause calls forwarded to that port. A ContinueNode exit restarts the same
 * execution, every exit is reported as handled, and deactivation stops the execution. Activation
 * runs one OnUpdate at once unless the player is starting play.
 */
using System;
using Internal;
using EncodedStrings;

namespace LogicToolkit
{
    [UssClass("event-node")]
    abstract class EventNodeBase : ServiceNodeBase, IUpdateReceiver, IPauseReceiver
    {

        [UnityEngine.SerializeField]
        OutputExecutePort _Execute = new OutputExecutePort();
        internal static string EventReceiverPortPropertyName => nameof(_Execute);

        internal static string GetNodeCategory() => StringTable.GetString129();

        /// <summary>
        /// The interface call is routed through the virtual OnUpdate so derived nodes can extend
        /// the per-update work.
        /// </summary>
        void IUpdateReceiver.OnUpdate()
        {
            OnUpdate();
        }

        void IPauseReceiver.OnPause(bool paused)
        {
            if (paused)
            {
                _Execute.Pause();
            }
            else
            {
                _Execute.Resume();
            }
        }

        Func<OutputExecutePort, FlowExitNode, bool> onCompleted;

        protected bool PlayExecution()
        {
            // The callback delegate is created once and reused for every Play.
            onCompleted ??= OnCompleted;
            return _Execute.Play(onCompleted);
        }

        protected void StopExecution()
        {
            _Execute.Stop();
        }

        private bool OnCompleted(OutputExecutePort outputExecute, FlowExitNode exitNode)
        {
            if (exitNode is ContinueNode)
            {
                outputExecute.Restart();
            }
            // Returns true for every exit node; only ContinueNode also restarts the execution.
            return true;
        }

        protected virtual void OnUpdate()
        {
            _Execute.Update();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            if (!Player.GetIsStartingPlay())
            {
                OnUpdate();
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            StopExecution();
        }
    }
}
