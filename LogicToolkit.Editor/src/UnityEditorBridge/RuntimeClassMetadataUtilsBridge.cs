using System.Collections.Generic;

namespace LogicToolkit.UnityEditorBridge
{
    /// <summary>
    /// Maps the editor's native class ids (the ids Unity's YAML class id reference lists) to the
    /// full name of the managed type that wraps them.
    /// </summary>
    public static class RuntimeClassMetadataUtilsBridge
    {
        static readonly Dictionary<int, string> s_WrapperTypeNames = new Dictionary<int, string>
        {
            { 1, "UnityEngine.GameObject" },
            { 2, "UnityEngine.Component" },
            { 4, "UnityEngine.Transform" },
            { 8, "UnityEngine.Behaviour" },
            { 20, "UnityEngine.Camera" },
            { 21, "UnityEngine.Material" },
            { 23, "UnityEngine.MeshRenderer" },
            { 25, "UnityEngine.Renderer" },
            { 27, "UnityEngine.Texture" },
            { 28, "UnityEngine.Texture2D" },
            { 33, "UnityEngine.MeshFilter" },
            { 43, "UnityEngine.Mesh" },
            { 48, "UnityEngine.Shader" },
            { 49, "UnityEngine.TextAsset" },
            { 50, "UnityEngine.Rigidbody2D" },
            { 54, "UnityEngine.Rigidbody" },
            { 56, "UnityEngine.Collider" },
            { 65, "UnityEngine.BoxCollider" },
            { 74, "UnityEngine.AnimationClip" },
            { 82, "UnityEngine.AudioSource" },
            { 83, "UnityEngine.AudioClip" },
            { 84, "UnityEngine.RenderTexture" },
            { 95, "UnityEngine.Animator" },
            { 108, "UnityEngine.Light" },
            { 114, "UnityEngine.MonoBehaviour" },
            { 115, "UnityEditor.MonoScript" },
            { 128, "UnityEngine.Font" },
            { 212, "UnityEngine.SpriteRenderer" },
            { 213, "UnityEngine.Sprite" },
            { 224, "UnityEngine.RectTransform" },
            { 1113, "UnityEditor.LightmapParameters" },
        };

        /// <summary>
        /// Returns null for an id that names no known class.
        /// </summary>
        public static string ScriptingWrapperTypeNameForNativeID(int id)
        {
            return s_WrapperTypeNames.TryGetValue(id, out var name) ? name : null;
        }
    }
}
