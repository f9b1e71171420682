/*
 * Exit marker; ForEach, For and Parallel nodes finish early when it is reached.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("Break")]
    [MenuName("Flow Controls/Break")]
    [AssetGuid("")]
    public sealed class BreakNode : FlowExitNode
    {
    }

}
