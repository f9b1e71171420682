/*
 * Routes one input signal to one of two outputs: an On input clears Off and sends true on On, and
 * an Off input clears On and sends true on Off. An Unset input sends nothing and leaves both
 * outputs as they were. Input wires are switched on and off with the node's activation.
 */
using EncodedStrings;
using Internal;
using System;
using UnityEngine;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [FixedTitleName("Signal Branch")]
    [FlowTag]
    [MenuName("Signals/Signal Branch")]
    [AssetGuid("")]
    internal sealed class SignalBranchNode : SignalEvaluationNodeBase
    {
        [SerializeField]
        private InputSignalPort _Input = new InputSignalPort();
        /// <summary>
        /// These Property_ names return other fields than their names suggest: Property_Condition
        /// gives _Input, Property_Input gives _On and Property_Negate gives _Off.
        /// </summary>
        internal static string Property_Condition => nameof(_Input);
        [SerializeField]
        private OutputSignalPort _On = new OutputSignalPort();
        internal static string Property_Input => nameof(_On);
        [SerializeField]
        private OutputSignalPort _Off = new OutputSignalPort();
        internal static string Property_Negate => nameof(_Off);

        internal static string InputPortName => StringTable.GetString99();

        internal static string OnPortName => StringTable.GetString133();

        internal static string OffPortName => StringTable.GetString134();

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
            if (inputState == SignalState.Unset)
            {
                return false;
            }

            var sent = false;
            var isOn = (inputState == SignalState.On);
            if (isOn)
            {
                _Off.Reset();
                sent = _On.Send(true);
            }
            else
            {
                _On.Reset();
                sent = _Off.Send(!isOn);
            }
            // Only reached after a send; the Unset case returns before its wires are refreshed.
            _Input.ResetWires();
            return sent;
        }
    }
}
