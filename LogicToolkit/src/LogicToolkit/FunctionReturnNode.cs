/*
 * Ends a function graph run. When activated, it tells the owning graph to stop and notify with the
 * Result input's value, which defaults to true. Through IBindable, activity follows a bound
 * runner: SetTarget stores the runner and activates the node, and Validate clears it and
 * deactivates the node.
 */
using Core;
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [System.Serializable][MenuName("")][FixedTitleName("Return Function")][NodeKind(NodeAttributes.Unique | NodeAttributes.DontDelete)][AssetGuid("")]
    internal sealed class FunctionReturnNode : FunctionNodeBase, IBindable
    {
        [SerializeField]
        private InputExecutePort _InputPort = new();
        internal static string GetInputPortFieldName() => nameof(_InputPort);
        [SerializeField]
        private InputField<bool> _Result=new(true);
        internal static string GetResultFieldName() => nameof(_Result);
        [SerializeField]
        internal IdentifiedList<UniqueId, PortArgument<InputDataPortWithType>> _Parameters = new IdentifiedList<UniqueId, PortArgument<InputDataPortWithType>>();
        private GraphRunner target;

        internal static string TitleKey()
        {
            return StringTable.GetString114();
        }

        internal static string MenuKey()
        {
            return StringTable.GetString126();
        }

        internal static string GroupKey()
        {
            return StringTable.GetString13();
        }

        public GraphRunner GetTarget()
        {
            return target;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // The result is read at activation time, so any value feeding _Result must be ready
            // before this node activates.
            nodeRecord.Owner().StopAndNotify(_Result.Value);
        }

        void IBindable.SetTarget(GraphRunner functionCallNode)
        {
            target=functionCallNode;
            IsActive = true;
        }

        void IBindable.Validate()
        {
            IsActive = false;
            target=null;
        }
    }
}
