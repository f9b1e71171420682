using UnityEditor;
using UnityEngine;

namespace LogicToolkit.UnityEditorBridge
{
    public static class EditorUtilityBridge
    {
        const string ActiveStateSuffix = " On";

        /// <summary>
        /// The variant of an editor icon drawn on a selected (active) background: the icon of the
        /// same name with the " On" suffix, or null when there is none.
        /// </summary>
        public static Texture GetIconInActiveState(Texture icon)
        {
            if (icon == null)
                return null;
            return EditorGUIUtility.FindTexture(icon.name + ActiveStateSuffix);
        }
    }
}
