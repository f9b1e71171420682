/*
 * Counting loops for float, int and long share ForNode<T>, and each subclass supplies addition and
 * a step of one. ForNode starts from the start value and plays the body while the running value
 * compares true against the comparison value. It adds the amount after each normal finish,
 * Continue or Exit; Break or a failing comparison moves on through _Completed. If the body does
 * not start, RunLoop counts on without it, resuming from update calls and capped by the debug
 * settings' loop limit.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("For Float")]
    [MenuName("Flow Controls/For Float")]
    [AssetGuid("")]
    sealed class ForFloatNode : ForNode<float>
    {
        protected override float Add(float a, float b)
        {
            return a + b;
        }

        protected override float GetStep()
        {
            return 1f;
        }
    }

    [Serializable]
    [FixedTitleName("For Int")]
    [MenuName("Flow Controls/For Int")]
    [AssetGuid("")]
    sealed class ForIntNode : ForNode<int>
    {
        protected override int Add(int a, int b)
        {
            return a + b;
        }

        protected override int GetStep()
        {
            return 1;
        }
    }

    [Serializable]
    [FixedTitleName("For Long")]
    [MenuName("Flow Controls/For Long")]
    [AssetGuid("")]
    sealed class ForLongNode : ForNode<long>
    {
        protected override long Add(long a, long b)
        {
            return a + b;
        }

        protected override long GetStep()
        {
            return 1;
        }
    }

    [AssetGuid("")]
    abstract class ForNode<T> : FlowNode, IUpdateReceiver, IPauseReceiver
        where T : IComparable<T>
    {
        [SerializeField]
        InputField<T> _StartValue = new InputField<T>(default);
        [SerializeField]
        InputField<T> _Amount;
        [SerializeField]
        InputField<ComparisonOp> _ComparisonOp = new InputField<ComparisonOp>(ComparisonOp.LessThan);
        [SerializeField]
        InputField<T> _ComparisonValue = new InputField<T>(default);
        [SerializeField]
        OutputExecutePort _Body = new OutputExecutePort();
        [SerializeField]
        OutputDataPort<T> _Value = new OutputDataPort<T>();
        [SerializeField]
        OutputTransitionPort _Completed = new OutputTransitionPort();

        T runningValue = default;
        bool runloop;

        protected abstract T GetStep();
        protected abstract T Add(T value1, T value2);

        /// <summary>
        /// GetStep is called from the base constructor, before any derived constructor body runs;
        /// the shown overrides return constants.
        /// </summary>
        public ForNode()
        {
            _Amount = new InputField<T>(GetStep());
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            runloop = false;
            runningValue = _StartValue.Value;
            // The output gets the start value before the first check, so it is set even when the
            // loop never runs.
            _Value.SetValue(runningValue);

            // With start 0, LessThan 3 and amount 1, the body runs for 0, 1 and 2; at 3 the check
            // fails and the node completes.
            if (!IsValid())
            {
                Completed();
            }
            else
            {
                onCompleted ??= OnCompleted;
                if (_Body.Play(onCompleted))
                {
                    return;
                }
                // When the body does not start, runloop lets RunLoop and later update calls keep
                // counting without it.
                runloop = true;
                RunLoop();
            }
        }

        void RunLoop()
        {
            if (!runloop)
                return;

            var accessor = Player.GetDebugSettings();
            var loopCount = 0;
            do
            {
                // The amount is added before each check, as on the body path; the output is
                // written only after the comparison fails.
                runningValue = Add(runningValue, _Amount.Value);
                loopCount++;
                // When the limit check returns true, RunLoop leaves with runloop still set, so the
                // next update calls it again with loopCount starting from zero.
                if (accessor.CheckLoopLimit(loopCount, this)) return;
            }
            while (IsValid());

            _Value.SetValue(runningValue);

            runloop = false;
            Completed();
        }

        bool IsValid()
        {
            return CompareUtility.Compare(runningValue, _ComparisonValue.Value, _ComparisonOp.Value);
        }

        Func<OutputExecutePort, FlowExitNode, bool> onCompleted;
        private void Completed()
        {
            runloop = false;
            Transition(_Completed);
        }

        bool OnCompleted(OutputExecutePort outputExecute, FlowExitNode exitNode)
        {
            if (exitNode == null || exitNode is ExitNode || exitNode is ContinueNode)
            {
                runningValue = Add(runningValue, _Amount.Value);
                _Value.SetValue(runningValue);
                if (IsValid())
                {
                    outputExecute.Restart();
                }
                else
                {
                    Completed();
                }
                return true;
            }
            else if (exitNode is BreakNode breakNode)
            {
                Completed();
                return true;
            }
            return false;
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // Clearing runloop keeps update calls from resuming the bodiless loop after
            // deactivation.
            runloop = false;

            _Body.Stop();
        }

        void IUpdateReceiver.OnUpdate()
        {
            if (runloop)
            {
                RunLoop();
            }
            _Body.Update();
        }

        void IPauseReceiver.OnPause(bool paused)
        {
            if (paused)
            {
                _Body.Pause();
            }
            else
            {
                _Body.Resume();
            }
        }
    }
}
