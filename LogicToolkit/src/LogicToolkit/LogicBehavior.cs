/*
 * A component, limited to one per GameObject, that owns a LogicController and returns that same
 * instance from CreateController. After deserialization it links the controller back to itself as
 * both player and owner.
 */
using UnityEngine;

namespace LogicToolkit
{
    [AddComponentMenu("Logic Toolkit/Logic Behavior")][DisallowMultipleComponent][TargetFieldName("_LogicController")][IgnoreGenerator][UnityEngine.HelpURLAttribute("https://logictoolkit-docs.example/manual/architecture/objects/logicbehavior.html")]
    public class LogicBehavior : LogicPlayerBase, ISerializationCallbackReceiver
    {
        [SerializeField]
        private LogicController _LogicController = new();

        public override LogicController LogicController => _LogicController;

        private protected override LogicController CreateController()
        {
            return _LogicController;
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            try
            {
                // Unity's overloaded null comparison is true for a destroyed object, and an
                // exception from the check also ends the callback, so the links are only set on a
                // live component.
                if (this == null) return;
            }
            catch
            {
                return;
            }
            _LogicController._Player = this;
            _LogicController.SetOwner(this);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }
    }
}
