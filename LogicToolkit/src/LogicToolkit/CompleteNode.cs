/*
 * Exit node that also exposes a boolean Result read from its input, which defaults to true.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("Complete")]
    [MenuName("Flow Controls/Complete")]
    [AssetGuid("")]
    public sealed class CompleteNode : FlowExitNode
    {
        [SerializeField]
        InputField<bool> _Result = new InputField<bool>(true);

        public bool Result => _Result.Value;
    }
}
