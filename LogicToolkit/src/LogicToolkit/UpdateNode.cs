/*
 * Its update replaces the base one: each update plays the execution chain, then stops it.
 */
using System;
using UnityEngine;
namespace LogicToolkit
{
    [Serializable]
    [MenuName("Events/Update")]
    sealed class UpdateNode : EventNodeBase, IUpdateReceiver
    {
        void IUpdateReceiver.OnUpdate()
        {
            PlayExecution();
            StopExecution();
        }
    }
}
