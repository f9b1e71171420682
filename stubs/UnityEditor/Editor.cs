// Stand-in for Unity's UnityEditor.Editor: the inspector of one or more objects. Editor classes are
// found by their [CustomEditor] attribute (editorForChildClasses follows base classes); without one,
// the default inspector is an InspectorElement listing a PropertyField per visible property.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Editor : ScriptableObject
    {
        Object[] m_Targets = Array.Empty<Object>();
        SerializedObject m_SerializedObject;

        [ThreadStatic] static Object[] s_PendingTargets;

        public Editor()
        {
            // CreateEditor hands the targets over before Awake/OnEnable run, as Unity does.
            if (s_PendingTargets != null)
            {
                m_Targets = s_PendingTargets;
                s_PendingTargets = null;
            }
        }

        public Object target
        {
            get => m_Targets.Length > 0 ? m_Targets[0] : null;
            set
            {
                m_Targets = new[] { value };
                m_SerializedObject = null;
            }
        }

        public Object[] targets => m_Targets;

        public SerializedObject serializedObject => m_SerializedObject ?? (m_SerializedObject = target != null ? new SerializedObject(m_Targets) : null);

        public virtual VisualElement CreateInspectorGUI() => null;

        public virtual void OnInspectorGUI() { }

        public virtual bool UseDefaultMargins() => true;

        public virtual bool RequiresConstantRepaint() => false;

        public virtual bool HasPreviewGUI() => false;

        public virtual void OnPreviewGUI(Rect r, GUIStyle background) { }

        public virtual GUIContent GetPreviewTitle() => new GUIContent(target != null ? target.name : string.Empty);

        public virtual string GetInfoString() => string.Empty;

        /// <summary>
        /// Does nothing in this stub, whereas Unity redraws the inspector that shows this editor.
        /// </summary>
        public void Repaint() { }

        public static Editor CreateEditor(Object targetObject) => CreateEditor(targetObject, null);

        public static Editor CreateEditor(Object targetObject, Type editorType) =>
            targetObject == null ? null : CreateEditor(new[] { targetObject }, editorType);

        public static Editor CreateEditor(Object[] targetObjects) => CreateEditor(targetObjects, null);

        public static Editor CreateEditor(Object[] targetObjects, Type editorType)
        {
            if (targetObjects == null || targetObjects.Length == 0 || targetObjects[0] == null) return null;
            editorType = editorType ?? CustomEditors.Find(targetObjects[0].GetType()) ?? typeof(GenericInspector);
            // The targets are set before OnEnable runs, as Unity does.
            s_PendingTargets = (Object[])targetObjects.Clone();
            try
            {
                return (Editor)CreateInstance(editorType);
            }
            finally
            {
                s_PendingTargets = null;
            }
        }

        public static void CreateCachedEditor(Object targetObject, Type editorType, ref Editor previousEditor)
        {
            if (previousEditor != null && previousEditor.target == targetObject && (editorType == null || previousEditor.GetType() == editorType)) return;
            if (previousEditor != null) DestroyImmediate(previousEditor);
            previousEditor = CreateEditor(targetObject, editorType);
        }
    }

    /// <summary>The inspector used for objects that have no [CustomEditor].</summary>
    internal sealed class GenericInspector : Editor
    {
    }

    /// <summary>Finds the Editor class for an inspected type.</summary>
    internal static class CustomEditors
    {
        static List<(Type inspected, Type editor, bool children, bool fallback)> s_Editors;

        public static void Reset() => s_Editors = null;

        public static Type Find(Type inspectedType)
        {
            if (s_Editors == null)
            {
                s_Editors = new List<(Type, Type, bool, bool)>();
                foreach (var type in EditorAssemblies.Types.Where(t => typeof(Editor).IsAssignableFrom(t) && !t.IsAbstract))
                    foreach (var attribute in type.GetCustomAttributes(typeof(CustomEditor), false).Cast<CustomEditor>())
                        if (attribute.m_InspectedType != null)
                            s_Editors.Add((attribute.m_InspectedType, type, attribute.m_EditorForChildClasses, attribute.isFallback));
            }
            // The closest class wins: the type itself, then its bases for editors made for child classes.
            for (var t = inspectedType; t != null; t = t.BaseType)
            {
                foreach (var fallback in new[] { false, true })
                    foreach (var entry in s_Editors)
                        if (entry.fallback == fallback && Matches(entry.inspected, t) && (t == inspectedType || entry.children))
                            return entry.editor;
            }
            foreach (var entry in s_Editors)
                if (entry.inspected.IsInterface && entry.children && entry.inspected.IsAssignableFrom(inspectedType))
                    return entry.editor;
            return null;
        }

        static bool Matches(Type declared, Type t) =>
            declared == t || (declared.IsGenericTypeDefinition && t.IsGenericType && t.GetGenericTypeDefinition() == declared);
    }
}
