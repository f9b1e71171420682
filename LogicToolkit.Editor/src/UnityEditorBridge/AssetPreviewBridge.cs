using UnityEditor;
using UnityEngine;

namespace LogicToolkit.UnityEditorBridge
{
    public static class AssetPreviewBridge
    {
        /// <summary>
        /// The preview of the object with this instance id.
        /// </summary>
        public static Texture2D GetAssetPreview(int instanceID)
        {
            return AssetPreview.GetAssetPreview(EditorUtility.InstanceIDToObject(instanceID));
        }
    }
}
