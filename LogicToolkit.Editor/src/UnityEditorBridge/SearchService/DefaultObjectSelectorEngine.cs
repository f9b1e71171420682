using System;
using UnityEditor;
using UnityEditor.SearchService;
using UnityEditor.UIElements;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace LogicToolkit.UnityEditorBridge.SearchService
{
    /// <summary>
    /// The engine the object selector uses when no other is active: a window with one object
    /// field of the required type.
    /// </summary>
    internal class DefaultObjectSelectorEngine : IObjectSelectorEngine
    {
        public string name => "Default";

        public void BeginSession(ISearchContext context) { }

        public void EndSession(ISearchContext context) { }

        public void BeginSearch(ISearchContext context, string query) { }

        public void EndSearch(ISearchContext context) { }

        public bool SelectObject(ISearchContext context, Action<Object, bool> onObjectSelectorClosed, Action<Object> onObjectSelectedUpdated)
        {
            ObjectSelectorWindow.Open((ObjectSelectorSearchContext)context, onObjectSelectorClosed, onObjectSelectedUpdated);
            return true;
        }

        public void SetSearchFilter(ISearchContext context, string searchFilter) { }

        internal class ObjectSelectorWindow : EditorWindow
        {
            static ObjectSelectorWindow s_Instance;

            Action<Object, bool> m_OnClosed;
            ObjectField m_Field;
            /// <summary>
            /// This stays true until the field value changes, so closing the window without picking
            /// an object reports a cancel.
            /// </summary>
            bool m_Canceled = true;

            internal static void Open(ObjectSelectorSearchContext context, Action<Object, bool> onClosed, Action<Object> onUpdated)
            {
                // Only one window exists at a time. Closing the old one runs its OnDisable, which
                // fires its close callback before the new window is stored.
                if (s_Instance != null)
                    s_Instance.Close();
                s_Instance = CreateInstance<ObjectSelectorWindow>();
                s_Instance.m_OnClosed = onClosed;

                // Only the first required type is used. With none, the field accepts any Object.
                Type requiredType = null;
                foreach (var type in context.requiredTypes)
                {
                    requiredType = type;
                    break;
                }

                var window = s_Instance;
                window.m_Field = new ObjectField
                {
                    objectType = requiredType ?? typeof(Object),
                    allowSceneObjects = context.visibleObjects.HasFlag(VisibleObjects.Scene),
                };
                // The value is set without notify, so the initial value neither clears m_Canceled
                // nor calls onUpdated.
                window.m_Field.SetValueWithoutNotify(context.currentObject);
                window.m_Field.RegisterValueChangedCallback(evt =>
                {
                    window.m_Canceled = false;
                    onUpdated?.Invoke(evt.newValue);
                });
                window.rootVisualElement.Add(window.m_Field);
                window.ShowAuxWindow();
            }

            void OnDisable()
            {
                if (s_Instance == this)
                    s_Instance = null;
                // The callback is cleared before it is invoked, so it runs at most once even if
                // OnDisable runs again.
                var onClosed = m_OnClosed;
                m_OnClosed = null;
                onClosed?.Invoke(m_Field?.value, m_Canceled);
            }
        }
    }
}
