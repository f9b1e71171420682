/*
 * Exit marker that the If, loop and Parallel nodes treat as a normal finish.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("Exit")]
    [MenuName("Flow Controls/Exit")]
    [AssetGuid("")]
    public sealed class ExitNode : FlowExitNode
    {
    }
}
