/*
 * Graph node that, on activation, runs its single configured component once and then continues
 * along _Transition. If the component is enabled, it is switched active when it is an IActivatable
 * and passed to SafeInvokeExtensions.SafeInvoke when it is an IActionHandler. Deactivation
 * switches an IActivatable component back off.
 */
using System;
using UnityEngine;
using Internal;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [FieldGroup("Actions", "_Component")]
    [UssClass("execute-node")]
    [AssetGuid("")]
    sealed class ActionNode : ExecuteNode
    {
        public const string GroupName = "Actions";

        [SerializeField]
        OutputTransitionPort _Transition = new OutputTransitionPort();
        [SerializeField]
        [AllowedTypes(typeof(ActionComponent), typeof(EvaluateComponent))]
        [ExtendedTypes(typeof(ComputeExtendedEvaluateComponent))]
        [GroupNames("Evaluators")]
        NodeComponentData _Component = new NodeComponentData();

        /// <summary>
        /// These field names are exposed as constants so other code can look the fields up by name;
        /// renaming a field changes the string.
        /// </summary>
        internal const string TransitionFieldName = nameof(_Transition);
        internal const string ComponentFieldName = nameof(_Component);

        protected override void OnActivated()
        {
            base.OnActivated();

            if (_Component.IsEnabled())
            {
                var nodeComponent = _Component.GetManagedReference();
                if (nodeComponent is IActivatable actionComponent)
                {
                    actionComponent.IsActive = true;
                }
                if (nodeComponent is IActionHandler handler)
                {
                    SafeInvokeExtensions.SafeInvoke(handler);
                }
            }

            // The transition runs whether or not the component was enabled, so a disabled action
            // is simply passed through.
            Transition(_Transition);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            var nodeComponent = _Component.GetManagedReference();
            if (nodeComponent is IActivatable actionComponent)
            {
                actionComponent.IsActive = false;
            }
        }
    }
}
