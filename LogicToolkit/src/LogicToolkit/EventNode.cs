/*
 * Event node that wraps a configurable component and plays its _Execute chain each time the
 * component reports completion. On activation it subscribes EventDispatched to the component and
 * switches the component on if enabled. Each update then keeps the component's active state in
 * step with its enabled flag, passes the update to the component and advances the running
 * execution. Deactivation unsubscribes and switches the component off.
 */
using System;
using UnityEngine;
using Internal;
using EncodedStrings;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [FieldGroup("Events", "_Component")]
    [AssetGuid("")]
    sealed class EventNode : EventNodeBase, IPauseReceiver
    {
        public const string GroupName = "Events";

        [SerializeField]
        InputField<bool> _Cancelable = new InputField<bool>();
        internal static string EventInterfaceIndexPropertyName => nameof(_Cancelable);
        [SerializeField]
        [AllowedTypes(typeof(EventComponent), typeof(TaskComponent), typeof(EvaluateComponent))]
        [ExtendedTypes(typeof(EventExtendedTaskComponent), typeof(EventExtendedEvaluateComponent))]
        NodeComponentData _Component = new NodeComponentData();
        internal static string OverrideIdPropertyName => nameof(_Component);

        internal static string GetDisplayName() => StringTable.GetString100();
        internal static string GetDisplayTooltip() => StringTable.GetString142();

        protected override void OnActivated()
        {
            // The handler is attached before the base activation runs, because that activation may
            // already call OnUpdate.
            var component = _Component.GetManagedReference();
            if (component is IActionNotifier eventComponent)
            {
                eventComponent.AddCompletedHandler(EventDispatched);
            }

            if (_Component.IsEnabled())
            {
                if (component is IActivatable actionComponent)
                {
                    actionComponent.IsActive = true;
                }
            }

            // base.OnActivated comes last so the component is subscribed and active before the
            // base may trigger an update.
            base.OnActivated();
        }

        private void EventDispatched()
        {
            // A dispatch that arrives while the component is disabled is ignored.
            if (!_Component.IsEnabled()) return;

            // When cancelable, a running execution is stopped first so the dispatch starts it
            // over; otherwise Play is called without any stop before it.
            if (_Cancelable.Value)
            {
                StopExecution();
            }
            PlayExecution();
        }

        protected override void OnUpdate()
        {
            var component = _Component.GetManagedReference();
            // The enabled flag is rechecked on every update, so toggling it at runtime switches
            // the component on or off at the next update.
            if (_Component.IsEnabled())
            {
                if (component is IActivatable actionComponent && !actionComponent.IsActive)
                {
                    actionComponent.IsActive = true;
                }
            }
            else
            {
                if (component is IActivatable actionComponent && actionComponent.IsActive)
                {
                    actionComponent.IsActive = false;
                }
                // A disabled component also skips base.OnUpdate, so the running execution is not
                // advanced while disabled.
                return;
            }

            if (component is IUpdateReceiver updateReceiver)
            {
                SafeInvokeExtensions.SafeInvoke(updateReceiver);
            }

            base.OnUpdate();
        }

        protected override void OnDeactivated()
        {
            // The base stops the execution before the handler is removed and the component is
            // switched off.
            base.OnDeactivated();

            var component = _Component.GetManagedReference();
            if (component is IActionNotifier eventComponent)
            {
                eventComponent.RemoveCompletedHandler(EventDispatched);
            }

            if (component is IActivatable actionComponent)
            {
                actionComponent.IsActive = false;
            }
        }

        /// <summary>
        /// Because the class lists IPauseReceiver again, this implementation replaces the base one
        /// for interface calls, so pause requests reach only the component.
        /// </summary>
        void IPauseReceiver.OnPause(bool paused)
        {
            var component = _Component.GetManagedReference();
            if (component is IPauseReceiver pauseReceiver)
            {
                SafeInvokeExtensions.SafeInvoke(pauseReceiver, paused);
            }
        }
    }
}
