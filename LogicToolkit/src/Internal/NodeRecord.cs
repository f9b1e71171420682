/*
 * Wraps a Node as a managed reference and keeps the editor data stored alongside it: name,
 * rectangle, comment flags and comment text. Create builds a record for a concrete Node type and
 * links node and record both ways. After loading, Initialize must be called with the owning graph;
 * it restores the node's back-link, clears the port list and refills it by walking the node's
 * object graph.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [System.Serializable][IgnoreGenerator]
    internal class NodeRecord : ManagedReference<Node>
    {
        [NonSerialized][System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NodeGraph owner;

        [SerializeField]
        private string _Name;
        [SerializeField]
        private RectInt _Position;
        [SerializeField]
        private bool _ShowComment;
        [SerializeField]
        private bool _CommentPin;
        [SerializeField]
        private string _Comment;

        /// <summary>
        /// Filled through AddPort by the walk in Initialize. GetPort indexes it directly, so an
        /// index outside 0 to PortCount()-1 throws.
        /// </summary>
        private List<PortBase> ports = new List<PortBase>();

        internal static string TitleKey()
        {
            return StringTable.GetString7();
        }

        internal static string DescriptionKey()
        {
            return StringTable.GetString30();
        }

        internal static string CategoryKey()
        {
            return StringTable.GetString31();
        }

        internal static string CommentKey()
        {
            return StringTable.GetString32();
        }

        internal static string ColorKey()
        {
            return StringTable.GetString33();
        }

        public NodeGraph Owner()
        {
            return owner;
        }

        private void SetOwner(NodeGraph nodeGraph)
        {
            owner = nodeGraph;
        }

        public string Name()
        {
            return _Name;
        }

        internal void SetName(string name)
        {
            _Name = name;
        }

        public RectInt Position()
        {
            return _Position;
        }

        internal void SetPosition(RectInt position)
        {
            _Position = position;
        }

        public bool ShowComment()
        {
            return _ShowComment;
        }

        public bool CommentPin()
        {
            return _CommentPin;
        }

        public string Comment()
        {
            return _Comment;
        }

        public int PortCount()
        {
            return ports.Count;
        }

        public PortBase GetPort(int index)
        {
            return ports[index];
        }

        public NodeRecord()
        {
        }

        public NodeRecord(Node node) : base(node)
        {
        }

        public void AddPort(PortBase port)
        {
            ports.Add(port);
        }

        public void ClearPorts()
        {
            ports.Clear();
        }

        public void Initialize(NodeGraph nodeGraph)
        {
            SetOwner(nodeGraph);
            // A record loaded without a node still gets its owner, but its port list is left as it
            // was.
            if (GetManagedReference() != null)
            {
                GetManagedReference().nodeRecord = this;
                // Clearing first keeps a repeated Initialize from adding each port twice.
                ClearPorts();
                // The filter stops the walk from entering any member whose type is a NodeGraph.
                ObjectWalker<NodeRecord>.Walk(GetManagedReference(), this, type => !typeof(NodeGraph).IsAssignableFrom(type));
            }
        }

        /// <summary>
        /// Rejects a null type, a type not derived from Node, and an abstract type, each with an
        /// argument exception. Only then is the instance created through the type's parameterless
        /// constructor.
        /// </summary>
        public static NodeRecord Create(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(StringTable.GetString34());
            }
            if (!typeof(Node).IsAssignableFrom(type))
            {
                throw new ArgumentException(string.Format(StringTable.GetString35(), type), StringTable.GetString34());
            }
            if (type.IsAbstract == true)
            {
                throw new ArgumentException(string.Format(StringTable.GetString36(), type), StringTable.GetString34());
            }
            var node = Activator.CreateInstance(type) as Node;
            var connector = new NodeRecord();
            connector.SetManagedReference(node);
            node.nodeRecord = connector;
            return connector;
        }
    }
}
