/*
 * Runs a wrapped action at the moments selected in the _Methods flags: activation, deactivation,
 * every update, or any combination of these.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(ActionComponent))]
    internal class ServiceExtendedActionComponent : ExtendedActivatableComponent, IUpdateReceiver
    {
        [SerializeField, FieldPlacement(FieldPlacement.Top)]
        private CallMethods _Methods = CallMethods.OnActivated;

        private void OnService(CallMethods methods)
        {
            // Example: with _Methods set to OnActivated and OnUpdate, activation and each update
            // run the action but deactivation does not. A wrapped component that is not an
            // ActionComponent is skipped.
            if ((_Methods & methods) == 0)
            {
                return;
            }

            if (GetComponent() is not ActionComponent source1)
            {
                return;
            }

            SafeInvokeExtensions.SafeInvoke(source1);
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Runs after the IsActive setter has already activated the wrapped component; on
            // deactivation the action runs before base.OnDeactivated.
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
