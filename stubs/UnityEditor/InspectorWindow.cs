// Stand-in for Unity's Inspector window ("Window/General/Inspector"): a scroll view that shows the
// active selection through its Editor (the [CustomEditor] class's CreateInspectorGUI, else the default
// inspector), and for a GameObject one such inspector per component. Each inspector is framed by a
// header holding the inspector title and an (empty) IMGUI footer named "<title>--footer". The content
// is built again when the selection changes; the editors are destroyed with it.
using System;
using System.Collections.Generic;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    internal sealed class InspectorWindow : EditorWindow
    {
        public const string MenuPath = "Window/General/Inspector";

        readonly List<Editor> m_Editors = new List<Editor>();
        ScrollView m_ScrollView;
        Object m_Inspected;

        void OnEnable()
        {
            titleContent = new GUIContent("Inspector");
        }

        void CreateGUI()
        {
            m_ScrollView = new ScrollView { name = "inspector-scroll-view" };
            m_ScrollView.style.flexGrow = 1f;
            rootVisualElement.Add(m_ScrollView);
            Rebuild();
        }

        void OnSelectionChange()
        {
            if (Selection.activeObject != m_Inspected) Rebuild();
        }

        void OnDestroy() => Clear();

        void Clear()
        {
            m_ScrollView?.Clear();
            foreach (var editor in m_Editors)
                if (editor != null) DestroyImmediate(editor);
            m_Editors.Clear();
        }

        void Rebuild()
        {
            if (m_ScrollView == null) return;
            Clear();
            m_Inspected = Selection.activeObject;
            if (m_Inspected == null)
            {
                m_ScrollView.Add(new Label(ObjectNames.GetInspectorTitle(null)));
                return;
            }
            if (m_Inspected is GameObject gameObject)
            {
                var header = new Label(gameObject.name) { name = "gameobject-header" };
                m_ScrollView.Add(header);
                foreach (var component in gameObject.GetComponents<Component>())
                    if (component != null) AddEditor(component);
                return;
            }
            AddEditor(m_Inspected);
        }

        /// <summary>Header, the object's inspector and footer; the frame joins the scroll view whole so the inspector finds them on attach.</summary>
        void AddEditor(Object target)
        {
            var editor = Editor.CreateEditor(target);
            if (editor == null) return;
            m_Editors.Add(editor);
            var title = ObjectNames.GetInspectorTitle(target);
            var frame = new VisualElement { name = title };
            frame.Add(new Label(title) { name = title + "Header" });
            // An inspector that fails to build is logged and left empty; the other inspectors still show.
            try
            {
                frame.Add(new InspectorElement(editor));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            frame.Add(new IMGUIContainer { name = title + "--footer" });
            m_ScrollView.Add(frame);
        }
    }
}
