/*
 * Base for node components. The owning node record arrives through the IPredicate interface, and
 * Node and Player are read through that record, so both are null until it is set. Exceptions
 * passed to AddCompletedHandler(Exception) go to the node's ReportError, or to the Unity console
 * when no node is attached.
 */
using System;
using Core;
using Internal;

namespace LogicToolkit
{
    [IgnoreGenerator]
    [HideInVariableMenu]
    public abstract class NodeComponent : IPredicate<NodeRecord>
    {
        [NonSerialized]
        private NodeRecord _NodeRecord;
        [NonSerialized]
        internal NodeComponentData componentData;

        public Node Node
            => _NodeRecord?.GetManagedReference();

        public LogicPlayerBase Player
            => _NodeRecord?.Owner()?.Player;

        #region implementation

        bool IPredicate<NodeRecord>.AddCompletedHandler(NodeRecord nodeRecord)
        {
            _NodeRecord = nodeRecord;
            return true;
        }

        internal void AddCompletedHandler(Exception exception)
        {
            if (Node != null)
            {
                Node.ReportError(exception);
            }
            else
            {
                UnityEngine.Debug.LogException(exception);
            }
        }

        #endregion
    }
}
