/*
 * Points at a function graph either through an asset or through a numeric graph id that the
 * LogicController resolves, and turns it into graph data on demand. The asset takes priority when
 * both are set.
 */
using System;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [Serializable]
    [IgnoreGenerator]
    internal struct FunctionGraphReference
    {
        internal const string PROP__Asset = nameof(_Asset);
        internal const string PROP__GraphId = nameof(_GraphId);

        [SerializeField] private FunctionGraphAssetBase _Asset;
        [SerializeField] private long _GraphId;

        public FunctionGraphAssetBase Asset
        {
            get => _Asset;
            internal set => _Asset = value;
        }

        public long GraphId
        {
            get => _GraphId;
            internal set => _GraphId = value;
        }

        public FunctionGraphReference(FunctionGraphAssetBase asset, long graphId)
        {
            _Asset = asset;
            _GraphId = graphId;
        }

        /// <summary>
        /// The asset-only form stores -2 as the graph id.
        /// </summary>
        public FunctionGraphReference(FunctionGraphAssetBase asset) : this(asset, -2L)
        {
        }

        public FunctionGraphReference(long graphId) : this(null, graphId)
        {
        }

        /// <summary>
        /// Returns true whenever an asset is set, even if GetGraph yields null, so callers must
        /// still check graphData as SubGraphCaller does.
        /// </summary>
        public bool TryGetFunctionGraph(LogicController logicController, out NodeGraphData graphData)
        {
            if (_Asset != null)
            {
                graphData = _Asset.GetGraph();
                return true;
            }

            // Reached only when no asset is set; logicController must then be non-null.
            if (logicController.TryGetFunctionGraph(_GraphId, out NodeGraph graph))
            {
                graphData = graph.graphData;
                return true;
            }

            // Neither the asset nor the id lookup produced a graph.
            graphData = null;
            return false;
        }
    }
}
