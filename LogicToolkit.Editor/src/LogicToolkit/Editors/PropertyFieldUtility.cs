/*
 * Builds UI Toolkit property fields for serialized properties: a single field, one field per
 * visible child of a property, or one per visible top-level property of a serialized object. Each
 * field is a BoundPropertyField named from a prefix plus the property path, and it can be bound at
 * creation. When such a field falls back to an IMGUI child, it replaces that child's GUI handler
 * with its own. That handler sizes the label to its text, applies the UserSettings field width
 * when the field sits under a NodeElement, and consumes drag events that IMGUI changed.
 */
using System;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit.UnityEditorBridge.UIElements;
using LogicToolkit.UnityEditorBridge.Extensions;
using Localization;
using Metadata;

namespace LogicToolkit.Editors
{
    public static class PropertyFieldUtility
    {
        private static readonly string k_PropertyFieldPathPrefixPath = StringTable.GetString366();
        private static readonly string k_PropertyKeyPrefix = StringTable.GetString367();
        /// <summary>
        /// Element names and property keys share the propertyPath suffix but use different
        /// prefixes.
        /// </summary>
        private static string GetPropertyFieldPath(SerializedProperty prop)
        {
            return k_PropertyFieldPathPrefixPath + prop.propertyPath;
        }
        internal static string BuildPropertyKey(SerializedProperty prop)
        {
            return k_PropertyKeyPrefix + prop.propertyPath;
        }

        /// <summary>
        /// When bindProperty is false, the field is only constructed with the property, and binding
        /// is left to the caller.
        /// </summary>
        public static PropertyField CreatePropertyField(SerializedProperty property, bool bindProperty, string label = null)
        {
            var propertyField = new BoundPropertyField(property, label)
            {
                name = GetPropertyFieldPath(property)
            };
            
            if (bindProperty)
            {
                propertyField.BindProperty(property);
            }

            return propertyField;
        }

        /// <summary>
        /// Returns null when the property has no visible children; otherwise it returns a container
        /// with one field per visible direct child, skipping ignored paths.
        /// </summary>
        internal static VisualElement CreatePropertyFieldList(SerializedProperty prop, bool bindProperty, params string[] ignorePaths)
        {
            if (!prop.hasVisibleChildren)
            {
                return null;
            }

            var propertyFieldList = new VisualElement();
            
            // Copying means stepping through children does not move the caller's property.
            var iterator = prop.Copy();
            // The end marker is what follows prop without entering its children, so the loop stops
            // after prop's last child.
            var endProperty = prop.GetEndProperty(enterChildren: false);
            iterator.NextVisible(true);
            while (!SerializedProperty.EqualContents( iterator, endProperty)) 
            {
                // Ignore entries are matched against full property paths, such as "parent.child",
                // not against bare field names.
                if (ignorePaths == null || !Array.Exists(ignorePaths, p => p == iterator.propertyPath)) 
                {
                    var field = CreatePropertyField(iterator, bindProperty);
                    propertyFieldList.Add(field); 
                }
                // Go to the next property.
                if (!iterator.NextVisible(enterChildren: false))
                {
                    // Running out of visible properties before the end marker is reached also ends
                    // the loop.
                    break;
                }   
            }     

            return propertyFieldList;
        }

        /// <summary>
        /// Draws default inspector to specified visualElement.
        /// </summary>
        /// <param name="visualElement">The visual element that the property fields wrapping all the serialized properties should be added to.</param>
        /// <param name="serializedObject"></param>
        /// <param name="bindProperty">Should bind or not to serializedObject?</param>
        /// <param name="ignorePaths">property paths to ignore. All will be drawn if this parameter is not set.</param>
        internal static void AddPropertyFields(VisualElement visualElement, SerializedObject serializedObject, bool bindProperty, params string[] ignorePaths)
        {
            // A null object adds nothing.
            if (serializedObject == null) {
                return;
            }

            var iterator = serializedObject.GetIterator();
            // The first NextVisible(true) enters the object's first visible property. After that,
            // enterChildren false walks top-level siblings only, so nested properties are drawn by
            // their own fields.
            if (iterator.NextVisible(enterChildren: true)) 
            {
                do 
                {
                    if (ignorePaths == null || !Array.Exists(ignorePaths, p => p == iterator.propertyPath)) 
                    {
                        var field = CreatePropertyField(iterator, bindProperty);
                        // The property at this one path is added but shown disabled.
                        if (iterator.propertyPath == StringTable.GetString118()) 
                        {
                            field.SetEnabled(false);
                        }
                        visualElement.Add(field);
                    }
                } while (iterator.NextVisible(enterChildren: false));
            }
        }

        private class BoundPropertyField : PropertyField
        {
            /// <summary>
            /// The IMGUI child's original handler, which OnGui invokes inside its change check.
            /// </summary>
            private System.Action m_ActionBeforeUpdatingField;
            private bool m_HaveGraphView = false;
            
            public BoundPropertyField(SerializedProperty property, string label):base(property, label){
                RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            }

            void OnAttachToPanel(AttachToPanelEvent evt)
            {
                // GetFirstOfType searches this element and its ancestors, so the field-width
                // override applies only when a NodeElement encloses the field at attach time.
                m_HaveGraphView = GetFirstOfType<NodeElement>() != null;
            }

            protected override void HandleEventBubbleUp(EventBase evt)
            {
                base.HandleEventBubbleUp(evt);
                
                // Should be registered before subelement registers their callback.
                if(UIElementsUtilityBridge.IsSerializedPropertyBindEvent(evt))
                {
                    var imgCont = PropertyFieldBridge.GetIMGUIChildField(this);
                    if (imgCont != null)
                    {
                        var oldAction = imgCont.onGUIHandler;
                        // The comparison with OnGui keeps a repeated bind event from storing OnGui
                        // as its own inner handler, which would make it call itself without end.
                        if (oldAction != OnGui)
                        {
                            m_ActionBeforeUpdatingField = oldAction;
                            imgCont.onGUIHandler = OnGui;
                        }
                    }
                }
            }

            void OnGui()
            {
                // Both global IMGUI widths are saved here and restored in finally, so the changes
                // do not leak into other IMGUI drawing, even if the inner handler throws.
                float oldLabelWidth = EditorGUIUtility.labelWidth;
                float oldFieldWidth = EditorGUIUtility.fieldWidth;
                
                try
                {
                    // The label width is the measured width of the explicit label, or of the
                    // property's localized display name. With no text, the current width is kept.
                    string tryLabel = label ?? SerializedPropertyExtensions.GetLocalizedDisplayName(PropertyFieldBridge.GetSerializedProperty(this));
                    if(!string.IsNullOrEmpty(tryLabel)) {
                        EditorGUIUtility.labelWidth = GUI.skin.label.CalcSize(new GUIContent(tryLabel)).x;
                    }
                    
                    if (m_HaveGraphView)
                    {
                        EditorGUIUtility.fieldWidth = UserSettings.instance.GetIMGUIFieldWidth();
                    }

                    // The event type and drag mode are captured before the inner handler runs, so
                    // the checks below can tell whether it changed the drag state.
                    var cachedEvent = Event.current.type;
                    var cachedDragMode = DragAndDrop.visualMode;
                    
                    EditorGUI.BeginChangeCheck();
                    m_ActionBeforeUpdatingField?.Invoke();
                    var wasUpdated = EditorGUI.EndChangeCheck();

                    // We need to "eat" the events otherwise the editorwindow stops repaint, even with dirty flags set.
                    if(cachedEvent == EventType.DragUpdated && Event.current.type == EventType.DragUpdated && DragAndDrop.visualMode != cachedDragMode)
                    {
                        Event.current.Use();
                    }
                    else
                    {
                        if (cachedEvent == EventType.DragPerform && Event.current.type == EventType.DragPerform && wasUpdated)
                        {
                            Event.current.Use();
                        }
                    }
                }
                finally
                {
                    EditorGUIUtility.labelWidth = oldLabelWidth;
                    EditorGUIUtility.fieldWidth = oldFieldWidth;
                }
            }
        }
    }
}
