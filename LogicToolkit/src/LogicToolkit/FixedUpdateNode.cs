/*
 * Each Apply signal plays the event's execution chain and then stops it within the same call.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [MenuName("Events/Fixed Update")]
    sealed class FixedUpdateNode : EventNodeBase, ISignalReceiver
    {
        void ISignalReceiver.Apply()
        {
            PlayExecution();
            StopExecution();
        }
    }
}
