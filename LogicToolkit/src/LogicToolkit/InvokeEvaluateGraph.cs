/*
 * Evaluates by running a sub-graph synchronously: within one OnEvaluate call the caller is
 * activated with a result callback, played and deactivated. The result the callback last received
 * is returned.
 */
using System;
using System.ComponentModel;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [DisplayName("Invoke")]
    [TargetFieldName("_Invoker")]
    [AssetGuid("")]
    internal class InvokeEvaluateGraph : EvaluateComponent, IValueProvider
    {
        [SerializeField, TargetType(typeof(EvaluateGraph))]
        private SubGraphCaller _Invoker = new SubGraphCaller();
        private Action<bool> _Delegate;
        private bool _EvaluateResult;

        SubGraphCaller IValueProvider.GetProvidedValue() => _Invoker;

        protected override bool OnEvaluate()
        {
            // The method group binds to the bool overload, and caching it avoids a new delegate on
            // each evaluation.
            _Delegate ??= OnEvaluate;

            // Reset so that a sub-graph which never reports a result evaluates to false.
            _EvaluateResult = false;

            _Invoker.Activate(this, _Delegate);
            _Invoker.Play();
            _Invoker.Deactivate();

            return _EvaluateResult;
        }

        private void OnEvaluate(bool result)
        {
            _EvaluateResult = result;
        }
    }
}
