using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LogicToolkit.UnityEditorBridge
{
    public static class EditorGUIUtilityBridge
    {
        /// <summary>
        /// Asset paths under which the editor keeps its built-in resources.
        /// </summary>
        static readonly string[] s_BuiltinResourcePaths = { "Library/unity default resources", "Resources/unity_builtin_extra" };

        const string TypeIconSuffix = " Icon";

        /// <summary>
        /// Icon and name an object field shows for obj, or for an empty field of the given type.
        /// The property and validator do not change the content.
        /// </summary>
        public static GUIContent ObjectContent(Object obj, Type type, SerializedProperty property, Func<Object[], Type, SerializedProperty, EditorGUIBridge.ObjectFieldValidatorOptions, Object> validator)
        {
            return EditorGUIUtility.ObjectContent(obj, type);
        }

        public static GUIContent TempContent(string t)
        {
            return new GUIContent(t);
        }

        /// <summary>
        /// The built-in resources whose native class is classID.
        /// </summary>
        public static BuiltinResource[] GetBuiltinResourceList(int classID)
        {
            var typeName = RuntimeClassMetadataUtilsBridge.ScriptingWrapperTypeNameForNativeID(classID);
            var resources = new List<BuiltinResource>();
            foreach (var path in s_BuiltinResourcePaths)
            {
                foreach (var obj in AssetDatabase.LoadAllAssetsAtPath(path))
                {
                    if (obj != null && obj.GetType().FullName == typeName)
                        resources.Add(new BuiltinResource { m_InstanceID = obj.GetInstanceID(), m_Name = obj.name });
                }
            }
            return resources.ToArray();
        }

        /// <summary>
        /// The editor icon of a type, named after the type with the " Icon" suffix.
        /// </summary>
        public static Texture2D FindTexture(Type type)
        {
            if (type == null)
                return null;
            return EditorGUIUtility.FindTexture(type.Name + TypeIconSuffix);
        }

        /// <summary>
        /// Expanded states are kept per property path, so after MoveArrayElement(srcIndex,
        /// dstIndex) the states of the elements from srcIndex to dstIndex are moved along with
        /// them: the moved element takes its old state to dstIndex and the ones in between shift
        /// by one.
        /// </summary>
        public static void MoveArrayExpandedState(SerializedProperty property, int srcIndex, int dstIndex)
        {
            if (srcIndex == dstIndex)
                return;

            var low = Math.Min(srcIndex, dstIndex);
            var high = Math.Max(srcIndex, dstIndex);
            var states = new bool[high - low + 1];
            for (var i = low; i <= high; i++)
                states[i - low] = property.GetArrayElementAtIndex(i).isExpanded;

            for (var i = low; i <= high; i++)
            {
                int oldIndex;
                if (i == dstIndex)
                    oldIndex = srcIndex;
                else if (srcIndex < dstIndex)
                    oldIndex = i + 1;
                else
                    oldIndex = i - 1;
                property.GetArrayElementAtIndex(i).isExpanded = states[oldIndex - low];
            }
        }
    }
}
