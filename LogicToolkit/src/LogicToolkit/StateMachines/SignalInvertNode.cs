/*
 * A signal node that, on each evaluation, reads its input's signal state and sends the opposite
 * state on its output. The input's wires are activated and deactivated together with the node, and
 * are reset only after a send.
 */
using Internal;
using System;
using UnityEngine;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [FixedTitleName("Signal Invert")]
    [FlowTag]
    [MenuName("Signals/Signal Invert")]
    [AssetGuid("")]
    internal sealed class SignalInvertNode : SignalEvaluationNodeBase
    {
        [SerializeField]
        private InputSignalPort _Input = new InputSignalPort();
        [SerializeField]
        private OutputSignalPort _Output = new OutputSignalPort();

        /// <summary>
        /// Give the serialized field names, so code outside the class can find these fields by
        /// name.
        /// </summary>
        internal static string Property_Input => nameof(_Input);

        internal static string Property_Output => nameof(_Output);

        protected override void OnActivated()
        {
            base.OnActivated();
            _Input.ActivateWires();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            _Input.DeactivateWires();
        }

        public override bool Evaluate()
        {
            var inputState = _Input.ReadSignalState();
            // Unset means no signal has been sent yet, so nothing is sent and the input wires are
            // not reset.
            if (inputState == SignalState.Unset)
            {
                return false;
            }

            // The output carries the opposite of the input: On becomes Off and Off becomes On.
            var sent = _Output.Send(inputState != SignalState.On);
            _Input.ResetWires();
            return sent;
        }
    }
}
