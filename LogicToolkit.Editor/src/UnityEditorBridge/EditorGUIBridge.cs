using System;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LogicToolkit.UnityEditorBridge
{
    public static class EditorGUIBridge
    {
        [Flags]
        public enum ObjectFieldValidatorOptions
        {
            None = 0,
        }

        /// <summary>
        /// True when obj can be stored in the property: its field (or element) type accepts the
        /// object's type.
        /// </summary>
        public static bool ValidateObjectReferenceValue(SerializedProperty property, Object obj, ObjectFieldValidatorOptions options)
        {
            ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(property, out var fieldType);
            return fieldType != null && obj != null && fieldType.IsInstanceOfType(obj);
        }

        /// <summary>
        /// True when both objects live in scenes and the scenes differ.
        /// </summary>
        public static bool CheckForCrossSceneReferencing(Object obj, Object target)
        {
            var objGameObject = GetGameObject(obj);
            var targetGameObject = GetGameObject(target);
            if (objGameObject == null || targetGameObject == null)
                return false;

            var objScene = objGameObject.scene;
            var targetScene = targetGameObject.scene;
            return objScene.IsValid() && targetScene.IsValid() && !objScene.Equals(targetScene);
        }

        /// <summary>
        /// The first of the references that fits objType (and the property, when given); a
        /// GameObject stands for its component of objType.
        /// </summary>
        public static Object ValidateObjectFieldAssignment(Object[] references, Type objType, SerializedProperty property, ObjectFieldValidatorOptions options)
        {
            if (references == null || objType == null)
                return null;

            foreach (var reference in references)
            {
                var candidate = reference;
                if (candidate is GameObject gameObject && (typeof(Component).IsAssignableFrom(objType) || objType.IsInterface))
                    candidate = gameObject.GetComponent(objType);
                if (candidate == null || !objType.IsInstanceOfType(candidate))
                    continue;
                if (property != null && !ValidateObjectReferenceValue(property, candidate, options))
                    continue;
                return candidate;
            }
            return null;
        }

        /// <summary>
        /// Draws the label over a shadow copy of itself, offset by one pixel and faded to
        /// shadowOpacity.
        /// </summary>
        public static void DoDropShadowLabel(Rect position, GUIContent content, GUIStyle style, float shadowOpacity)
        {
            var color = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, color.a * shadowOpacity);
            GUI.Label(new Rect(position.x + 1f, position.y + 1f, position.width, position.height), content, style);
            GUI.color = color;
            GUI.Label(position, content, style);
        }

        static GameObject GetGameObject(Object obj)
        {
            if (obj is GameObject gameObject)
                return gameObject;
            if (obj is Component component)
                return component.gameObject;
            return null;
        }
    }
}
