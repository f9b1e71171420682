/*
 * Combines several signal inputs, and optionally a chain of condition components, into one output
 * signal. Evaluate runs EvaluatorExtensions.TryEvaluateAll over the input entries with a predicate
 * that an input's state is not Unset, and sends nothing when that call fails. Otherwise the
 * combined value switches the enabled conditions on or off through SetActive and, when true, must
 * also pass ApplyConditions before it is sent. Input wires follow the node's activation, and pause
 * reaches only enabled conditions that are active.
 */
using Core;
using EncodedStrings;
using Internal;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [DisallowTypes(new Type[] { typeof(SignalWire) })]
    [FieldGroup("SignalEvaluations", "_Conditions", false, new string[] { })]
    [MenuName("Signals/Signal Evaluation")]
    [AssetGuid("")]
    internal sealed class SignalEvaluationNode : SignalEvaluationNodeBase, IPauseReceiver
    {
        [SerializeField]
        [InlineField]
        private List<ConditionalEvaluator<InputSignalPort>> _Inputs = new List<ConditionalEvaluator<InputSignalPort>>();
        internal static string Property_Evaluators => nameof(_Inputs);
        [SerializeField]
        private OutputSignalPort _Output = new OutputSignalPort();
        internal static string Property_Output => nameof(_Output);
        [SerializeField]
        [AllowedTypes(typeof(TaskComponent), typeof(EvaluateComponent))]
        [ExtendedTypes(typeof(ConditionExtendedTaskComponent), typeof(ConditionExtendedEvaluateComponent))]
        private List<NodeComponentData> _Conditions = new List<NodeComponentData>();
        // Property_Input returns the name of _Conditions, and Property_Evaluators that of _Inputs.
        internal static string Property_Input => nameof(_Conditions);
        // Last activation pushed into the conditions, so SetActive only switches them when the
        // input result changes.
        private bool _IsActive = false;

        internal static string InputsFieldName => StringTable.GetString98();

        internal static string ConditionsFieldName => StringTable.GetString135();

        internal static string OutputFieldName => StringTable.GetString136();

        public OutputSignalPort GetOutputPort() => _Output;

        // Returns true when there are no conditions or no enabled one is an IOperationEvaluator;
        // otherwise the ConditionChain result. Example: one disabled evaluator and one enabled
        // non-evaluator give true.
        private bool ApplyConditions()
        {
            if (_Conditions.Count == 0)
            {
                return true;
            }

            // The chain starts from its default; when Accumulate returns true the loop stops, so
            // later conditions are neither evaluated nor switched on or off in this call.
            var logicOperator = default(ConditionChain);
            var foundTypeConditions = false;
            for (var i = 0; i < _Conditions.Count; ++i)
            {
                var condition = _Conditions[i];

                var component = condition.GetManagedReference();
                if (condition.IsEnabled())
                {
                    // Enabled conditions are switched on here if needed, and disabled ones are
                    // switched off and left out of the chain.
                    if (component is IActivatable activatableComponent && !activatableComponent.IsActive)
                    {
                        activatableComponent.IsActive = true;
                    }
                }
                else
                {
                    if (component is IActivatable activatableComponent2 && activatableComponent2.IsActive)
                    {
                        activatableComponent2.IsActive = false;
                    }
                    continue;
                }
                if (component is IOperationEvaluator evaluator)
                {
                    foundTypeConditions = true;
                    using var __component = PooledScope<NodeComponent>.Acquire(component);
                    if (logicOperator.Accumulate(evaluator))
                    {
                        break;
                    }
                }
            }

            if (!foundTypeConditions)
            {
                return true;
            }

            return logicOperator.Result;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            for (var i = 0; i < _Inputs.Count; ++i)
            {
                _Inputs[i].Evaluator.ActivateWires();
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // Conditions are switched off only if an earlier true result switched them on.
            SetActive(false);
            for (var i = 0; i < _Inputs.Count; ++i)
            {
                _Inputs[i].Evaluator.DeactivateWires();
            }
        }

        // Only enabled conditions are switched; disabled ones keep whatever ApplyConditions last
        // set.
        private void SetActive(bool isActive)
        {
            if (_IsActive == isActive)
            {
                return;
            }
            _IsActive = isActive;

            for (var i = 0; i < _Conditions.Count; ++i)
            {
                var condition = _Conditions[i];
                if (!condition.IsEnabled())
                {
                    continue;
                }

                var component = condition.GetManagedReference();
                if (component is IActivatable activatableComponent)
                {
                    activatableComponent.IsActive = isActive;
                }
            }
        }

        public override bool Evaluate()
        {
            if (!EvaluatorExtensions.TryEvaluateAll(_Inputs, out var value, i => i.Evaluator.ReadSignalState() != SignalState.Unset))
            {
                return false;
            }

            // A false value switches enabled conditions off before sending, and the && then skips
            // ApplyConditions so the output is false. Example: inputs true and chain false sends
            // false.
            SetActive(value);

            var sent = _Output.Send(value && ApplyConditions());

            // Input wires are refreshed after every send, true or false.
            foreach (var eachInput in _Inputs)
            {
                eachInput.Evaluator.ResetWires();
            }

            return sent;
        }

        void IPauseReceiver.OnPause(bool state)
        {
            using var __node = PooledScope<Node>.Acquire(this);
            for (var i = 0; i < _Conditions.Count; ++i)
            {
                var condition = _Conditions[i];
                if (!condition.IsEnabled())
                {
                    continue;
                }

                var component = condition.GetManagedReference();
                // Activatable conditions that are inactive get no pause call; enabled ones that
                // are not activatable do, if they receive pauses.
                if (component is IActivatable activatableComponent && !activatableComponent.IsActive)
                {
                    continue;
                }
                if (component is IPauseReceiver pauseReceiver)
                {
                    using var __component = PooledScope<NodeComponent>.Acquire(component);
                    SafeInvokeExtensions.SafeInvoke(pauseReceiver, state);
                }
            }
        }
    }
}
