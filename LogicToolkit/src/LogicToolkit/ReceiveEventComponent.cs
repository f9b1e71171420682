/*
 * An event node that fires when another player dispatches a matching event to this player's
 * LogicController. It registers with the controller while active and unregisters on deactivation,
 * both through Player.LogicController, so Player must have a controller at those times. Receive
 * publishes the sender and the arguments to output ports before raising the event, so downstream
 * nodes read the new values.
 */
using System;
using System.ComponentModel;
using Core;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [DisplayName("Receive Event")]
    internal class ReceiveEventComponent : EventComponent
    {
        [SerializeField]
        private OutputDataPort<LogicPlayerBase> _Sender = new OutputDataPort<LogicPlayerBase>();
        internal static string GetSenderFieldName() => nameof(_Sender);
        [SerializeField]
        private OwnerIdKey _Reference;
        internal static string GetEventFieldName() => nameof(_Reference);
        [SerializeField, FieldPlacement(FieldPlacement.Right)]
        private OutputArgumentList _Arguments = new OutputArgumentList();
        internal static string GetArgumentsFieldName() => nameof(_Arguments);

        internal OwnerIdKey GetReference() => _Reference;

        protected override void OnActivated()
        {
            base.OnActivated();
            Player.LogicController.RegisterReceiver(this);
        }

        internal void Receive(LogicPlayerBase player, InputArgumentList container)
        {
            _Sender.SetValue(player);
            using var arguments = _Arguments.GetItemEnumerator();
            while(arguments.MoveNext())
            {
                OutputArgument argument = arguments.Current;
                // Arguments are matched by id. An output with no matching input is reset to its
                // default, and inputs with no matching output are ignored.
                if (container.TryGetById(argument.Id, out InputArgument data))
                {
                    argument.OutputValue.SetValue(data.InputValue);
                }
                else
                {
                    argument.OutputValue.SetDefault();
                }
            }
            OnEvent();
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            Player.LogicController.UnregisterReceiver(this);
        }
    }
}
