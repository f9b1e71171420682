/*
 * Holds the serialized editor state of one node component around a managed reference to the
 * NodeComponent itself. The state is an expanded flag that starts false and an enabled flag that
 * starts true. After deserialization it writes itself into the component's componentData field, so
 * the component can reach its data again.
 */
using System;
using Core;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [Serializable]
    [IgnoreGenerator]
    internal class NodeComponentData : ManagedReference<NodeComponent>
    {
        internal static string DefaultComponentName => StringTable.GetString25();

        internal static string DefaultComponentCategory => StringTable.GetString26();

        public bool IsExpanded => _Expanded;

        public bool IsEnabled() => _Enabled;

        [SerializeField]
        private bool _Expanded = false;
        /// <summary>
        /// Returns the serialized field's name through nameof, so renaming the field keeps this
        /// path in step with it.
        /// </summary>
        internal static string GetDefaultBindingPath() => nameof(_Expanded);
        [SerializeField]
        private bool _Enabled = true;
        internal static string GetEnabledBindingPath() => nameof(_Enabled);

        public NodeComponentData()
        {
        }

        public NodeComponentData(NodeComponent implementation)
            : base(implementation)
        {
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            if (GetManagedReference() != null)
            {
                GetManagedReference().componentData = this;
            }
        }
    }
}
