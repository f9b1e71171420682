/*
 * Exit marker that makes loops advance and event nodes restart their execution.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("Continue")]
    [MenuName("Flow Controls/Continue")]
    [AssetGuid("")]
    public sealed class ContinueNode : FlowExitNode
    {
    }
}
