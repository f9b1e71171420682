/*
 * Wraps a NodeGraph in a managed reference and stores its serialized name, which starts from a
 * string table entry. After deserialization it assigns itself to the graph's graphData field, and
 * NodeGraph's Name and Id read through that field.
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
    internal class NodeGraphData : ManagedReference<NodeGraph>
    {
        internal static string DefaultGraphName => StringTable.GetString7();

        public string GetName() => _Name;

        public void SetName(string value) => _Name = value;

        [SerializeField]
        private string _Name = StringTable.GetString27();

        public NodeGraphData()
        {
        }

        public NodeGraphData(NodeGraph implementation)
            : base(implementation)
        {
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            if (GetManagedReference() != null)
            {
                GetManagedReference().graphData = this;
            }
        }
    }
}
