/*
 * Static broadcast of a node to registered handlers; the graph runner's breakpoint uses it to
 * report the node where execution stopped.
 */
using System;
using System.Diagnostics;
using LogicToolkit;

namespace Internal
{
    internal static class NodeEvents
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Action<Node> _MetadataExposure;

        internal static void AddNodeHandler(Action<Node> handler)
        {
            _MetadataExposure += handler;
        }

        internal static void RemoveNodeHandler(Action<Node> handler)
        {
            _MetadataExposure -= handler;
        }

        /// <summary>
        /// Null nodes are ignored, and with no handlers nothing is called.
        /// </summary>
        public static void RaiseNode(Node node)
        {
            if (node != null)
                _MetadataExposure?.Invoke(node);
        }
    }
}
