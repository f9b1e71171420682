/*
 * Replaces the default inspector of a BlackboardAsset with a variable list view that stretches to
 * fill the inspector. While the view is attached, its ancestors are made to grow and the inspector
 * footer is kept from shrinking. Every element changed this way is recorded so the detach handler
 * can undo the change.
 */
using System.Collections.Generic;
using App.Blackboard.Data;
using LogicToolkit.Editors.ElementsBridge;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomEditor(typeof(BlackboardAsset))]
    internal class BlackboardAssetEditor : Editor
    {
        private List<VisualElement> m_ModifiedElements = new();
        private List<VisualElement> m_ModifiedElementsFooters = new();

        public override bool UseDefaultMargins()
        {
            return false;
        }

        public override VisualElement CreateInspectorGUI()
        {
            var blackboardProp = serializedObject.FindProperty(BlackboardAsset.BlackboardPropertyName());
            var foldout = new BlackboardVariableListView
            (
                blackboardProp,
                true,
                L10n.Tr("Blackboard"),
                false
            );

            foldout.style.flexGrow = 1f;
            foldout.RegisterCallback<AttachToPanelEvent>(ElasticScrollView);
            foldout.RegisterCallback<DetachFromPanelEvent>(ElasticScrollView);

            return foldout;
        }

        private void ElasticScrollView(AttachToPanelEvent evt)
        {
            var target = evt.target as VisualElement;

            var scrollView = target!.GetFirstOfType<ScrollView>();
            
            var current = target.hierarchy.parent;
            
            // Walks up from the view's parent and sets flexGrow on each ancestor, stopping at the
            // scroll view's content viewport, which is left unchanged. If the viewport is never
            // reached, the walk ends at the root.
            while (current != null && current != scrollView.contentViewport)
            {
                current.style.flexGrow = 1f;
                m_ModifiedElements.Add(current);
                
                current = current.hierarchy.parent;
            }
            
            var asset = targets[0];
            var title = ObjectNames.GetInspectorTitle(asset);
            var footerName = title + "--footer";
            // The footer is looked up by name: the first target's inspector title followed by
            // "--footer".
            var footer = scrollView.Q<IMGUIContainer>(footerName);
            footer.style.flexShrink = 0f;
            m_ModifiedElementsFooters.Add(footer);
        }

        private void ElasticScrollView(DetachFromPanelEvent evt)
        {
            foreach (var element in m_ModifiedElements)
            {
                // StyleKeyword.Null removes the inline value, so the style sheet's value applies
                // again.
                element.style.flexGrow = StyleKeyword.Null;
            }
            
            m_ModifiedElements.Clear();
            
            foreach (var element in m_ModifiedElementsFooters)
            {
                element.style.flexShrink = StyleKeyword.Null;
            }

            m_ModifiedElementsFooters.Clear();
        }
    }
}
