/*
 * A creatable asset type that stores an EvaluateGraph through the generic function graph asset
 * base.
 */
using UnityEngine;

namespace LogicToolkit
{
    [CreateAssetMenu(menuName = "Logic Toolkit/Functions/Evaluate Graph Asset")][MenuName("Functions/Evaluate Graph Asset")][UnityEngine.HelpURLAttribute("https://logictoolkit-docs.example/manual/architecture/objects/evaluategraphasset.html")]
    internal class EvaluateGraphAsset : FunctionGraphAsset<EvaluateGraph>
    {
    }
}
