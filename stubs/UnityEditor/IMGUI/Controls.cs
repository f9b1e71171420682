// Stand-in for Unity's UnityEditor.IMGUI.Controls namespace (the code only names it in a using).
using System;

namespace UnityEditor.IMGUI.Controls
{
    /// <summary>The state of an IMGUI tree view (expanded and selected ids).</summary>
    [Serializable]
    public class TreeViewState
    {
    }
}
