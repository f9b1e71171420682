/*
 * Defines serializable data that round-trips through Unity's JsonUtility; its fields map
 * one-to-one to JSON keys of an assembly definition file, including nested version-define entries.
 */
using System;
using UnityEngine;

namespace LogicToolkit.Editors.Generator
{
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class CustomScriptAssemblyData
    {
        public string name = null!;
        public string? rootNamespace;
        public string[] references = null!;
        public string[] includePlatforms = null!;
        public string[] excludePlatforms = null!;
        public bool allowUnsafeCode;
        public bool overrideReferences;
        public string[] precompiledReferences = null!;
        public bool autoReferenced;
        public string[] defineConstraints = null!;
        public VersionDefine[] versionDefines = null!;
        public bool noEngineReferences;

        /// <summary>
        /// JsonUtility fills only public fields of serializable types, so missing keys leave their
        /// fields at default values.
        /// </summary>
        public static CustomScriptAssemblyData FromJson(string json)
        {
            return JsonUtility.FromJson<CustomScriptAssemblyData>(json);
        }

        public static string ToJson(CustomScriptAssemblyData data)
        {
            // The true argument pretty-prints the output.
            return JsonUtility.ToJson(data, true);
        }
    }

    /// <summary>
    /// Needs [Serializable] itself so JsonUtility writes the versionDefines array elements.
    /// </summary>
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class VersionDefine
    {
        public string name = null!;
        public string expression = null!;
        public string define = null!;
    }
}
