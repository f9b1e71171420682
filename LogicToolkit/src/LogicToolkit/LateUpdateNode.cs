/*
 * Each Refresh call plays the execution chain and then stops it within the same call.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [MenuName("Events/Late Update")]
    sealed class LateUpdateNode : EventNodeBase, IRefreshable
    {
        void IRefreshable.Refresh()
        {
            PlayExecution();
            StopExecution();
        }
    }
}
