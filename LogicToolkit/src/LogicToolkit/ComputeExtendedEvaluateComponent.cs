/*
 * Adds an action to an EvaluateComponent that stores its Evaluate result in a bool output. The
 * result is false when the wrapped component is not an IEvaluator.
 */
using System;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EvaluateComponent))]
    [GroupName("Actions")]
    internal class ComputeExtendedEvaluateComponent : ExtendedComponent, IActionHandler
    {
        [SerializeField]
        private OutputDataPort<bool> _Result = new();

        void IActionHandler.OnAction()
        {
            var self = GetComponent() as IEvaluator;
            _Result.SetValue(self != null && self.Evaluate());
        }
    }
}
