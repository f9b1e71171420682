/*
 * Plays the execution chain whenever it is reset, without stopping it afterwards.
 */
using System;
using UnityEngine;
using Internal;
namespace LogicToolkit
{
    [Serializable]
    [MenuName("Events/Start")]
    [AssetGuid("")]
    sealed class StartNode : EventNodeBase, IResettable
    {
        void IResettable.Reset()
        {
            PlayExecution();
        }
    }
}
