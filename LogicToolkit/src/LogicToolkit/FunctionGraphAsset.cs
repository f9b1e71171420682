/*
 * Gives each function graph asset type its own serialized graph data, created with a fresh graph
 * of type T and returned from GetGraph.
 */
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [IgnoreGenerator][TargetFieldName("_NodeGraphData")]
    internal abstract class FunctionGraphAsset<T> : FunctionGraphAssetBase where T : NodeGraph, new()
    {
        [SerializeField]
        private NodeGraphData _NodeGraphData = new NodeGraphData(new T());

        public override NodeGraphData GetGraph()
        {
            return _NodeGraphData;
        }
    }
}
