/*
 * Declares a function graph asset type over TaskGraph that can be created from the Logic Toolkit
 * asset menu.
 */
using UnityEngine;

namespace LogicToolkit
{
    [CreateAssetMenu(menuName = "Logic Toolkit/Functions/Task Graph Asset")]
    [MenuName("Functions/Task Graph Asset")]
    [HelpURL("https://logictoolkit-docs.example/manual/architecture/objects/taskgraphasset.html")]
    internal class TaskGraphAsset : FunctionGraphAsset<TaskGraph>
    {
    }
}
