/*
 * Turns the wrapped component's completion notifications into a signal. While active, OnReceived
 * is subscribed to the component's completed handler; a completion raised outside the wrapped
 * update sends the _Result value at once, while one raised inside it is only recorded and sent at
 * the end of OnUpdate. Once a completion has been received, every later update sends the value
 * again until the next activation.
 */
using EncodedStrings;
using Internal;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace LogicToolkit.StateMachines
{
    [Serializable]
    [MenuName("")]
    [TargetType(typeof(EventComponent))]
    internal class StateExtendedEventComponent : ExtendedActivatableComponent, IUpdateReceiver
    {
        [SerializeField]
        private InputField<bool> _Result = new InputField<bool>(true);
        [SerializeField]
        private OutputSignalPort _Completed = new OutputSignalPort();
        private bool _Received = false;
        /// <summary>
        /// True only while the wrapped update runs, so completions raised from inside it are
        /// deferred.
        /// </summary>
        private bool _SelfSending = false;

        internal static string ResultPortName => StringTable.GetString132();

        protected override void OnActivated()
        {
            base.OnActivated();
            // Both flags are cleared before subscribing, so a completion from an earlier
            // activation is not resent.
            _Received = false;
            _SelfSending = false;
            if (GetComponent() is IActionNotifier actionNotifier)
            {
                actionNotifier.AddCompletedHandler(OnReceived);
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            if (GetComponent() is IActionNotifier actionNotifier)
            {
                actionNotifier.RemoveCompletedHandler(OnReceived);
            }
        }

        private void OnReceived()
        {
            _Received = true;
            if (!_SelfSending)
            {
                _Completed.Send(_Result.Value);
            }
        }

        void IUpdateReceiver.OnUpdate()
        {
            if (GetComponent() is IUpdateReceiver updateReceiver)
            {
                _SelfSending = true;
                try
                {
                    SafeInvokeExtensions.SafeInvoke(updateReceiver);
                }
                finally
                {
                    _SelfSending = false;
                }
            }

            if (_Received)
            {
                _Completed.Send(_Result.Value);
            }
        }
    }
}
