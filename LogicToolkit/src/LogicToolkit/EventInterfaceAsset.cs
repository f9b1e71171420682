/*
 * A Unity asset that stores a map of event function definitions. It hands out that same map both
 * through EventDefinitions and through the explicit INodeFactory.CreateNode.
 */
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [CreateAssetMenu(menuName = "Logic Toolkit/Event Interface Asset")][UnityEngine.HelpURLAttribute("https://logictoolkit-docs.example/manual/architecture/objects/eventinterfaceasset.html")]
    public class EventInterfaceAsset : ScriptableObject, INodeFactory
    {
        [SerializeField]
        private FunctionDefinitionMap _EventDefinitions = new();

        /// <summary>
        /// Returns the serialized field name of the definitions map.
        /// </summary>
        internal static string GetBlackboardPropertyName() => nameof(_EventDefinitions);

        internal static string InterfaceTitleKey()
        {
            return StringTable.GetString84();
        }

        internal FunctionDefinitionMap EventDefinitions()
        {
            return _EventDefinitions;
        }
        FunctionDefinitionMap INodeFactory.CreateNode()
        {
            return _EventDefinitions;
        }
    }
}
