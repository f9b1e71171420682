/*
 * Starts each task port in list order on activation and transitions to _Completed once none of
 * them is playing. A task that ends normally or through an ExitNode completes the node only if no
 * task is still playing; a Break stops all tasks and completes at once. The runningPlayGroup flag
 * marks the start-up loop, so completions reported while tasks are still being started do not
 * complete the node early or twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("Parallel")]
    [MenuName("Flow Controls/Parallel")]
    [AssetGuid("")]
    sealed class ParallelNode : FlowNode, IUpdateReceiver, IPauseReceiver
    {
        [SerializeField]
        [FieldPlacement(FieldPlacement.Right)]
        [InlineField]
        List<OutputExecutePort> _Tasks = new List<OutputExecutePort>();
        [SerializeField]
        OutputTransitionPort _Completed = new OutputTransitionPort();

        protected override void OnActivated()
        {
            base.OnActivated();

            onCompleted ??= OnCompleted;

            runningPlayGroup = true;
            try
            {
                foreach (var task in _Tasks)
                {
                    task.Play(onCompleted);
                    // A Break during start-up clears runningPlayGroup, and then the remaining
                    // tasks are not started.
                    if (!runningPlayGroup)
                    {
                        break;
                    }
                }
            }
            finally
            {
                runningPlayGroup = false;
            }

            // After start-up the node completes here if no task is still playing, for example when
            // every task finished inside Play or the list is empty.
            if (IsPlaying()) { }
            else Completed();
        }

        private void Completed()
        {
            Transition(_Completed);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            StopAll();
        }

        private void StopAll()
        {
            foreach (var task in _Tasks)
            {
                task.Stop();
            }
        }

        private bool IsPlaying()
        {
            foreach (var task in _Tasks)
            {
                if (task.PlayState != PlayState.Stopped)
                {
                    return true;
                }
            }
            return false;
        }

        bool runningPlayGroup = false;

        Func<OutputExecutePort, FlowExitNode, bool> onCompleted;

        bool OnCompleted(OutputExecutePort outputExecute, FlowExitNode exitNode)
        {
            if (exitNode == null || exitNode is ExitNode)
            {
                // During start-up this branch never completes the node; the check after the start
                // loop does that instead.
                if (!runningPlayGroup && !IsPlaying())
                {
                    Completed();
                }
                return true;
            }
            else if (exitNode is BreakNode breakNode)
            {
                StopAll();

                // During start-up the Break only ends the start loop and leaves completion to the
                // check after it; otherwise it completes directly.
                if (runningPlayGroup) runningPlayGroup = false;
                else Completed();
                return true;
            }
            return false;
        }

        void IUpdateReceiver.OnUpdate()
        {
            foreach (var task in _Tasks)
            {
                task.Update();
            }
        }

        void IPauseReceiver.OnPause(bool paused)
        {
            if (paused)
            {
                foreach (var task in _Tasks)
                {
                    task.Pause();
                }
            }
            else
            {
                foreach (var task in _Tasks)
                {
                    task.Resume();
                }
            }
        }
    }
}
