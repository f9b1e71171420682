/*
 * Base for function graph assets. After Unity deserializes the asset, it sets the asset as Owner
 * of the graph from GetGraph, so the graph points back to this asset after every load.
 */
using System.Runtime.CompilerServices;
using Core;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [IgnoreGenerator]
    internal abstract class FunctionGraphAssetBase : ScriptableObject, IGraphBehaviorHost, IGraphObject, IBlackboardHost, ISerializationCallbackReceiver
    {
        public abstract NodeGraphData GetGraph();

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            GetGraph().GetManagedReference().Owner = this;
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }
    }
}
