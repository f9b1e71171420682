/*
 * Names the Scripts and Members tabs; Scripts is the default because it equals zero.
 */
using UnityEditor;
using UnityEditor.Compilation;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors.Generator
{
    internal enum SelectScriptTabType
    {
        Scripts,
        Members,
    }
}
