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
        [SerializeField]
        private OwnerIdKey _Reference;
        [SerializeField]
        private InputArgumentList _Arguments = new InputArgumentList();

        protected override void OnAction()
        {
            LogicPlayerBase logicPlayer = _Target.Value;
            if (logicPlayer == null)
            {
                return;
            }

            logicPlayer.LogicController.DispatchEvent(_Reference, Player, _Arguments);
        }
    }
}
