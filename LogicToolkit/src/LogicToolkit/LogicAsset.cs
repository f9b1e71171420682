/*
 * A Unity asset holding a LogicController. After each deserialization it sets itself as the
 * controller's owner, and as a node factory it returns the controller's event definitions.
 */
using Core;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
    [CreateAssetMenu(menuName = "Logic Toolkit/Logic Asset")][TargetFieldName("_LogicController")][IgnoreGenerator][UnityEngine.HelpURLAttribute("https://logictoolkit-docs.example/manual/architecture/objects/logicasset.html")]
    public class LogicAsset : ScriptableObject, IControllerHost, IGraphObject, IBlackboardHost, INodeFactory, ISerializationCallbackReceiver
    {
        [SerializeField]
        private LogicController _LogicController = new();

        public LogicController LogicController => _LogicController;

        FunctionDefinitionMap INodeFactory.CreateNode()
        {
            return _LogicController.GetEventDefinitions();
        }

        /// <summary>
        /// The owner link is set on every load so controller code can reach this asset.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            _LogicController.SetOwner(this);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }
    }
}
