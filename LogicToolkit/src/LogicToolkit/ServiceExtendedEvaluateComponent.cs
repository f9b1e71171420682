/*
 * Evaluates a wrapped evaluator at the moments selected in the _Methods flags and writes the
 * answer to the Result output port, so other nodes can read it between evaluations.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EvaluateComponent))]
    internal class ServiceExtendedEvaluateComponent : ExtendedActivatableComponent, IUpdateReceiver
    {
        [SerializeField, FieldPlacement(FieldPlacement.Top)]
        private CallMethods _Methods = CallMethods.OnActivated;
        [SerializeField]
        private OutputDataPort<bool> _Result = new OutputDataPort<bool>();

        private void OnService(CallMethods methods)
        {
            if ((_Methods & methods) == 0)
            {
                return;
            }

            var source1 = GetComponent() as IEvaluator;
            // A missing wrapped component, or one that is not an evaluator, writes false. At
            // moments that are not selected, the port keeps its previous value.
            _Result.SetValue(source1 != null && source1.Evaluate());
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            OnService(CallMethods.OnActivated);
        }

        protected override void OnDeactivated()
        {
            OnService(CallMethods.OnDeactivated);

            base.OnDeactivated();
        }

        public void OnUpdate()
        {
            OnService(CallMethods.OnUpdate);
        }
    }
}
