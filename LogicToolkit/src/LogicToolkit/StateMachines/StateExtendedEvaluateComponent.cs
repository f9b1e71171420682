/*
 * Each update sends the wrapped component's Evaluate result on the signal port when that component
 * is an IEvaluator, and resets the port otherwise.
 */
using Internal;
using System;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EvaluateComponent))]
    internal class StateExtendedEvaluateComponent : ExtendedActivatableComponent, IUpdateReceiver
    {
        [SerializeField]
        private OutputSignalPort _Signal;

        public void OnUpdate()
        {
            if (GetComponent() is IEvaluator evaluator)
            {
                _Signal.Send(evaluator.Evaluate());
            }
            else _Signal.Reset();
        }
    }
}
