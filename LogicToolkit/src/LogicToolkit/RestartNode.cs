/*
 * Exit marker whose only effect is reporting itself to the runner's HandleExit.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("Restart")]
    [MenuName("Flow Controls/Restart")]
    [AssetGuid("")]
    sealed class RestartNode : FlowExitNode
    {
    }
}
