/*
 * A compute node that runs one action or evaluator component and uses RecomputeMode to decide when
 * its cached outputs become stale. Node and Component modes hook MarkDirty onto whichever
 * PooledScope is current at compute time, so the node goes dirty when that scope is disposed.
 * Frame mode recomputes once per frame, and Always recomputes on every read. A
 * FixedRecomputeModeAttribute on the component's type overrides the serialized mode.
 */
using System;
using Core;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [FieldGroup(GroupName, nameof(_Component), true, new string[] { })]
    [AssetGuid("")]
    internal sealed class ComputeNode : ComputeNodeBase
    {
        public const string GroupName = "Computes";

        [SerializeField]
        private RecomputeMode _RecomputeMode = RecomputeMode.Node;
        internal static string RecomputeModeFieldName() => nameof(_RecomputeMode);

        [SerializeField]
        [AllowedTypes(typeof(ActionComponent), typeof(EvaluateComponent))]
        [DisallowedTypes(typeof(GetVariableCompute))]
        [ExtendedTypes(new Type[] { typeof(ComputeExtendedEvaluateComponent) })]
        [GroupNames(new string[] { "Actions", "Evaluators" })]
        [ComponentField]
        private NodeComponentData _Component = new();
        internal static string ComponentPropertyName() => nameof(_Component);

        internal static string Category => StringTable.GetString100();

        internal static string Title => StringTable.GetString101();

        // The fixed mode, cached at deserialization, takes precedence over the serialized field.
        private RecomputeMode RecomputeMode => fixedRecomputeMode?.RecomputeMode ?? _RecomputeMode;


        PooledScope<Node> nodeRecomputeToken = null;
        PooledScope<NodeComponent> componentRecomputeToken = null;
        Action _recompute;

        private FixedRecomputeModeAttribute fixedRecomputeMode = null;

        // Runs from MarkDirty, including when a scope's dispose callback fires. It detaches from
        // any held scope so that a later dispose of that scope cannot mark the node again.
        private protected override void OnDirty()
        {
            // One cached delegate is reused for every add and remove, so no new delegate is
            // allocated each time.
            _recompute ??= MarkDirty;

            if (nodeRecomputeToken != null)
            {
                nodeRecomputeToken.RemoveDisposeCallback(_recompute);
                nodeRecomputeToken = null;
            }

            if (componentRecomputeToken != null)
            {
                componentRecomputeToken.RemoveDisposeCallback(_recompute);
                componentRecomputeToken = null;
            }
        }

        private protected override bool ShouldRecompute()
        {
            // Example for Node mode: if no Node scope was current at the last compute, the token
            // is null and every read recomputes. Once a scope has been captured, reads inside it
            // fall through to the component's check.
            switch (RecomputeMode)
            {
                case RecomputeMode.Frame:
                    // A read in the same frame falls through to the component's own check; it does
                    // not return false here.
                    if (lastComputedFrame != Time.frameCount) return true;
                    break;
                case RecomputeMode.Node:
                    if (nodeRecomputeToken == null) return true;
                    break;
                case RecomputeMode.Component:
                    if (componentRecomputeToken == null) return true;
                    break;
                case RecomputeMode.Always:
                    return true;
            }

            if (!_Component.IsEnabled())
                return false;

            if (_Component.GetManagedReference() is not ICheckRecompute self)
                return false;

            // An exception from the component is reported and treated as meaning no recompute is
            // needed.
            try
            {
                return self.OnCheckRecompute();
            }
            catch (Exception ex)
            {
                ReportError(ex);
                return false;
            }
        }

        private protected sealed override void ComputeCore()
        {
            // The component runs first. A disabled component, or one without IActionHandler, is
            // skipped, but the scope tokens below are still refreshed.
            if (_Component.IsEnabled())
            {
                if (_Component.GetManagedReference() is IActionHandler self)
                    SafeInvokeExtensions.SafeInvoke(self);
            }

            _recompute ??= MarkDirty;

            if (nodeRecomputeToken != null)
            {
                nodeRecomputeToken.RemoveDisposeCallback(_recompute);
                nodeRecomputeToken = null;
            }

            if (componentRecomputeToken != null)
            {
                componentRecomputeToken.RemoveDisposeCallback(_recompute);
                componentRecomputeToken = null;
            }

            // Frame and Always modes keep no token. A null current scope leaves the token null, so
            // the next read recomputes.
            switch (RecomputeMode)
            {
                case RecomputeMode.Node:
                    nodeRecomputeToken = PooledScope<Node>.GetCurrent();
                    nodeRecomputeToken?.AddDisposeCallback(_recompute);

                    break;
                case RecomputeMode.Component:
                    componentRecomputeToken = PooledScope<NodeComponent>.GetCurrent();
                    componentRecomputeToken?.AddDisposeCallback(_recompute);
                    break;
            }
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            // An ExtendedComponent is unwrapped so that the attribute is looked up on the wrapped
            // component's type.
            var comp = _Component.GetManagedReference();
            if (comp is ExtendedComponent ext)
                comp = ext.GetComponent();

            var type = comp?.GetType();
            if (type != null)
            {
                fixedRecomputeMode = AttributeCache.GetAttribute<FixedRecomputeModeAttribute>(type);
            }
            else
            {
                fixedRecomputeMode = null;
            }
        }
    }
}
