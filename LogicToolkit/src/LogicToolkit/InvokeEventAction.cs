/*
 * Sends an event to another logic player when the action runs, passing this component's own Player
 * as sender together with the configured arguments.
 */
using System;
using System.ComponentModel;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [Serializable]
    [DisplayName("Invoke Event")]
    internal class InvokeEventAction : ActionComponent
    {
        [SerializeField]
        private InputComponent<LogicPlayerBase> _Target = new InputComponent<LogicPlayerBase>();
        internal static string GetTargetFieldName() => nameof(_Target);
        [SerializeField]
        private OwnerIdKey _Reference;
        internal static string GetEventFieldName() => nameof(_Reference);
        [SerializeField]
        private InputArgumentList _Arguments = new InputArgumentList();
        internal static string GetArgumentsFieldName() => nameof(_Arguments);

        protected override void OnAction()
        {
            LogicPlayerBase logicPlayer = _Target.Value;
            // Nothing is sent when no target is set or the target has no LogicController. The key
            // is passed to DispatchEvent unchanged.
            if (logicPlayer == null)
            {
                return;
            }

            logicPlayer.LogicController?.DispatchEvent(_Reference, Player, _Arguments);
        }
    }
}
