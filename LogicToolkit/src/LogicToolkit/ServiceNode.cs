/*
 * Runs an attached component alongside the graph while this node is active. Activation switches
 * the component on if it is enabled. Each update first brings the component's active state in line
 * with its enabled flag, and forwards the update only when the component is enabled. Deactivation
 * always switches the component off, and pause calls pass straight through. Each call reaches the
 * component only if it implements the matching interface.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][MenuName("")][FieldGroup("Services", "_Component", true, new string[]{})][AssetGuid("")]
    public sealed class ServiceNode : ServiceNodeBase, IUpdateReceiver, IPauseReceiver
    {
        internal const string ServicesGroup = "Services";

        [SerializeField]
        [AllowedTypes(new Type[]
        {
            typeof(ServiceComponent), 
            typeof(ActionComponent), 
            typeof(TaskComponent), 
            typeof(EvaluateComponent)
        })][ExtendedTypes(new Type[]
        {
            typeof(ServiceExtendedActionComponent), 
            typeof(ServiceExtendedTaskComponent), 
            typeof(ServiceExtendedEvaluateComponent)
        })]
        private NodeComponentData _Component = new();

        protected override void OnActivated()
        {
            base.OnActivated();
            var c=_Component.GetManagedReference();
            if (_Component.IsEnabled())
            {
                if (c is IActivatable component)
                {
                    component.IsActive = true;
                }
            }
        }

        // The enabled flag is checked on every update, so toggling it takes effect on the next
        // update. For example, a component disabled while active gets IsActive set to false and
        // its update skipped.
        void IUpdateReceiver.OnUpdate()
        {
            var c=_Component.GetManagedReference();
            if (_Component.IsEnabled())
            {
                if (c is IActivatable component)
                {
                    if (component.IsActive == false)
                    {
                        component.IsActive = true;
                    }
                }
            }
            else
            {
                if (c is IActivatable component)
                {
                    if (component.IsActive is true)
                    {
                        component.IsActive = false;
                    }
                }
                return;
            }
            if (c is IUpdateReceiver executable)
            {
                SafeInvokeExtensions.SafeInvoke(executable);
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            var c=_Component.GetManagedReference();
            // IsActive is cleared even for a disabled component, so nothing stays active after the
            // node stops.
            if (c is IActivatable component)
            {
                component.IsActive = false;
            }
        }

        void IPauseReceiver.OnPause(bool pause)
        {
            var c=_Component.GetManagedReference();
            if (c is IPauseReceiver pauseReceiver)
            {
                pauseReceiver.OnPause(pause);
            }
        }
    }
}
