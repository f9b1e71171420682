/*
 * Flow node that reads its boolean condition on activation and transitions through _True or _False
 * to match it.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [FixedTitleName("Branch")]
    [MenuName("Flow Controls/Branch")]
    [AssetGuid("")]
    sealed class BranchNode : FlowNode
    {
        [SerializeField]
        OutputTransitionPort _True = new OutputTransitionPort();
        [SerializeField]
        OutputTransitionPort _False = new OutputTransitionPort();
        /// <summary>
        /// The condition input defaults to true, so an unset condition follows the _True port.
        /// </summary>
        [SerializeField]
        InputField<bool> _Condition = new InputField<bool>(true);

        protected override void OnActivated()
        {
            base.OnActivated();

            if (_Condition.Value)
            {
                Transition(_True);
            }
            else
            {
                Transition(_False);
            }
        }
    }
}
