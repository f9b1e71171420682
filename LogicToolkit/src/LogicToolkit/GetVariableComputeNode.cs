/*
 * A compute node fixed to one GetVariableCompute component. It keeps the base ShouldRecompute, so
 * it recomputes only when it or an upstream compute node is dirty, for example after the
 * variable's change handler fires.
 */
using System;
using System.ComponentModel;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [DisplayName("Compute")]
    [FlowTag]
    [FieldGroup(ComputeNode.GroupName, nameof(_Component), true, new string[] { })]
    internal sealed class GetVariableComputeNode : ComputeNodeBase
    {
        [SerializeField]
        [AllowedTypes(typeof(GetVariableCompute))]
        private NodeComponentData _Component = new (new GetVariableCompute());
        internal static string ComputeModelPropertyName() => nameof(_Component);

        internal static string Category => StringTable.GetString100();

        private protected sealed override void ComputeCore()
        {
            // Unlike ComputeNode, no enabled check is made before invoking the component.
            if (_Component.GetManagedReference() is not IActionHandler self)
                return;
            SafeInvokeExtensions.SafeInvoke(self);
        }
    }
}
