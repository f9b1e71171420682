/*
 * Input and output port types with no members of their own, both accepting only BehaviorTreeWire
 * connections and styled with the tree-port class.
 */
using System;
using Internal;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [AllowedWireTypes(typeof(BehaviorTreeWire))]
    [UssClass("tree-port")]
    internal class InputBehaviorTreePort : Port, IInputPort
    {
    }

    [Serializable]
    [AllowedWireTypes(typeof(BehaviorTreeWire))]
    [UssClass("tree-port")]
    internal class OutputBehaviorTreePort : Port, IOutputPort
    {
    }
}
