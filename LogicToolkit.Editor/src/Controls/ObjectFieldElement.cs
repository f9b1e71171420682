/*
 * Implements an editor object-reference field: a preview child shows the current object's icon and
 * name, and a picker button beside it opens the object selector. A value that arrives by
 * assignment, by the selector callback or by drag-and-drop is adjusted, so a GameObject given to a
 * component- or interface-typed field becomes its matching component. Value changes made through
 * SetValueWithoutNotify, changes of the accepted type, and project or hierarchy changes while the
 * field is on a panel all lead back to RefreshPreview. The accepted type and the scene-object
 * setting report their changes through binding ids.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using System.Linq;
using LogicToolkit.UnityEditorBridge.UIElements;
using LogicToolkit.UnityEditorBridge;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using LogicToolkit.Editors;
using Localization;
using App.Blackboard.Data;

namespace Controls
{
    internal class ObjectFieldElement : BaseFieldExt<UnityEngine.Object>
    {
        /// <summary>
        /// Binding ids passed to NotifyPropertyChanged when the accepted type or the scene-object
        /// setting changes, so data bindings on those settings can update.
        /// </summary>
        internal static readonly BindingId objectTypeBindingId = StringTable.GetString362();
        internal static readonly BindingId allowSceneObjectsBindingId = StringTable.GetString363();

        // USS styles
        public static readonly string BaseUssClass = UnityEditor.UIElements.ObjectField.ussClassName;
        /// <summary>
        /// These class names, together with BaseUssClass, reuse the built-in ObjectField's class
        /// names, so stylesheets written for that control also match this one.
        /// </summary>
        public static readonly string LabelUssClass = UnityEditor.UIElements.ObjectField.labelUssClassName;
        public static readonly string InputUssClass = UnityEditor.UIElements.ObjectField.inputUssClassName;
        public static readonly string ObjectUssClass = UnityEditor.UIElements.ObjectField.objectUssClassName;
        public static readonly string SelectorUssClass = UnityEditor.UIElements.ObjectField.selectorUssClassName;
        /// <summary>
        /// Accepted base type; the constructor sets it to UnityEngine.Object, and it is read by
        /// validation, the preview content and the selector.
        /// </summary>
        private Type m_ObjectType;
        private bool m_AllowSceneObjects;

        /// <summary>
        /// The preview child. UpdateMixedValueContent null-checks it, so a call made before the
        /// constructor body assigns it does nothing.
        /// </summary>
        private readonly ObjectFieldPreview m_DisplayContainer;
        /// <summary>
        /// Both delegates are created once in the constructor. m_DelayedUpdateVisuals is added to
        /// and removed from the editor's project and hierarchy events, and m_DragUpdatedCallback is
        /// the RefreshPreview action that it schedules.
        /// </summary>
        private readonly Action m_DelayedUpdateVisuals;
        private readonly Action m_DragUpdatedCallback;

        public override void SetValueWithoutNotify(UnityEngine.Object newValue)
        {
            // Validation runs first, so the change test and the stored value both see the
            // converted object. For example, a GameObject given to a Rigidbody-typed field is
            // compared and stored as its Rigidbody, and the preview refreshes only if that
            // reference differs from the current one.
            newValue = ValidateObjectForObjectField(newValue, GetObjectType());
            var hasChanged = !EqualityComparer<UnityEngine.Object>.Default.Equals(value, newValue);
            base.SetValueWithoutNotify(newValue);
            if (hasChanged)
                RefreshPreview();
        }

        /// <summary>
        /// The base class for the type of object that this field accepts.
        /// </summary>
        public Type GetObjectType()
        {
            return m_ObjectType;
        }

        /// <summary>
        /// Sets the base class for the type of object that this field accepts.
        /// </summary>
        public void SetObjectType(Type objectType)
        {
            // Setting the same type again does nothing. A new type refreshes the preview, because
            // its icon and text are computed with the accepted type, and then notifies bindings.
            if (m_ObjectType != objectType)
            {
                m_ObjectType = objectType;
                RefreshPreview();
                NotifyPropertyChanged(objectTypeBindingId);
            }
        }

        /// <summary>
        /// Indicates whether to accept objects that come from a scene or only from the Project.
        /// </summary>
        public bool GetAllowSceneObjects() => m_AllowSceneObjects;

        /// <summary>
        /// Sets whether to accept objects that come from a scene or only from the Project.
        /// </summary>
        public void SetAllowSceneObjects(bool allowSceneObjects)
        {
            // Repeated values are ignored, so bindings hear only of real changes. There is no
            // preview refresh here, because this setting is read only by drag validation and by
            // the selector.
            if (m_AllowSceneObjects == allowSceneObjects)
                return;

            m_AllowSceneObjects = allowSceneObjects;
            NotifyPropertyChanged(allowSceneObjectsBindingId);
        }

        /// <summary>
        /// With mixed values the preview shows the placeholder; otherwise it redraws the current
        /// object's icon and name.
        /// </summary>
        protected override void UpdateMixedValueContent()
        {
            m_DisplayContainer?.SetMixedState(showMixedValue);
        }
        /// <summary>
        /// Going through the mixed-value path means a refresh never replaces the mixed placeholder
        /// with a single object's name.
        /// </summary>
        internal void RefreshPreview()
        {
            UpdateMixedValueContent();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ObjectFieldElement"/>.
        /// </summary>
        public ObjectFieldElement() : this(null) { }

        /// <summary>
        /// Creates a new instance of the <see cref="ObjectFieldElement"/> with a label.
        /// </summary>
        public ObjectFieldElement(string label) : base(label)
        {
            // Focus is removed from the input and the label so that keyboard focus lands on the
            // focusable preview, which handles Space, Enter and Delete.
            VisualInput.focusable = false;
            labelElement.focusable = false;
            AddToClassList(BaseUssClass);
            labelElement.AddToClassList(LabelUssClass);
            // This runs while m_AllowSceneObjects still holds its default false, so it flips the
            // setting to true and raises a binding notification.
            SetAllowSceneObjects(true);

            // Assigned directly, before the preview exists, because the preview's constructor
            // calls UpdateContent, which reads the accepted type. Bypassing SetObjectType also
            // skips its refresh and notification.
            m_ObjectType = typeof(UnityEngine.Object);
            m_DisplayContainer = new ObjectFieldPreview(this) {focusable = true};
            m_DisplayContainer.AddToClassList(ObjectUssClass);

            var selector = new ObjectFieldPickerButton(this);
            selector.AddToClassList(SelectorUssClass);

            VisualInput.AddToClassList(InputUssClass);
            VisualInput.Add(m_DisplayContainer);
            VisualInput.Add(selector);

            m_DelayedUpdateVisuals = UpdateControlVisualsDeferred;
            m_DragUpdatedCallback = RefreshPreview;

            // Project and hierarchy events are subscribed only while the field is on a panel, so a
            // detached field stops receiving them.
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        /// <summary>
        /// Defers the refresh to the element's scheduler instead of redrawing inside the editor
        /// callback. Several events in a row each schedule their own refresh.
        /// </summary>
        void UpdateControlVisualsDeferred() => schedule.Execute(m_DragUpdatedCallback);

        private void OnAttachToPanel(AttachToPanelEvent evt)
        {
            EditorApplication.projectChanged += m_DelayedUpdateVisuals;
            EditorApplication.hierarchyChanged += m_DelayedUpdateVisuals;
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            EditorApplication.projectChanged -= m_DelayedUpdateVisuals;
            EditorApplication.hierarchyChanged -= m_DelayedUpdateVisuals;
        }

        /// <summary>
        /// Passed to the object selector as its callback. Validation repeats here so that a picked
        /// GameObject becomes its component, and the notifying value setter is used rather than
        /// SetValueWithoutNotify.
        /// </summary>
        internal void AssignValue(UnityEngine.Object objSelected)
        {
            value = ValidateObjectForObjectField(objSelected, GetObjectType());
        }

        /// <summary>
        /// Activates the selector's search engine, opens the selector with the current value, the
        /// accepted type, the scene-object setting and AssignValue, then restores the engine if it
        /// is idle.
        /// </summary>
        internal void OpenObjectSelector()
        {
            ObjectSelectorSearchEngine.ActivateEngine();
            ObjectSelectorBridge.Show(
                value,
                GetObjectType(), 
                null,
                GetAllowSceneObjects(),
                null, 
                null,
                AssignValue, 
                true);
            ObjectSelectorSearchEngine.RestoreEngineIfIdle();
        }

        /// <summary>
        /// Only a live GameObject is converted: Unity's overloaded != lets a destroyed one pass
        /// through unchanged. For a Collider-typed field, a GameObject with a BoxCollider yields
        /// the BoxCollider. With no matching component, or an accepted type that is neither a
        /// Component subclass nor an interface, the candidate is returned as given.
        /// </summary>
        private UnityEngine.Object ValidateObjectForObjectField(UnityEngine.Object candidateObject, Type objType)
        {
            if (candidateObject is GameObject gameObject && gameObject != null && objType != null && (objType.IsSubclassOf(typeof(Component)) || objType.IsInterface))
            {
                Component requestedComponent = gameObject.GetComponent(GetObjectType());
                if (requestedComponent != null)
                    return requestedComponent;
            }

            return candidateObject;
        }

        /// <summary>
        /// Key under which the bound SerializedProperty is kept with SetProperty and GetProperty.
        /// Readers cast it with as, so anything else stored there is treated as no property.
        /// Clearing the field sets it to null.
        /// </summary>
        internal static readonly PropertyName BindingPropertyName = new PropertyName(StringTable.GetString364());

        /// <summary>
        /// Shows the owner's object icon and name, and turns mouse, keyboard and drag events on
        /// itself into owner actions: ping, open, pick, clear or assign.
        /// </summary>
        class ObjectFieldPreview : VisualElement
        {
            private static readonly string s_UssClassName = StringTable.GetString248();
            private static readonly string s_IconUssClassName = s_UssClassName + StringTable.GetString55();
            private static readonly string s_TextUssClassName = s_UssClassName + StringTable.GetString56();
            /// <summary>
            /// This class is toggled on while an acceptable drag hovers over the preview and
            /// removed on leave or drop.
            /// </summary>
            private static readonly string s_DragHoverUssClassName = s_UssClassName + StringTable.GetString632();
            private readonly ObjectFieldElement m_Owner;
            private readonly Image m_ObjectIcon;
            private readonly Label m_ObjectLabel;

            /// <summary>
            /// The mixed state shows the shared mixed-value string with its class and no icon.
            /// Leaving that state removes the class and recomputes the icon and name from the
            /// owner.
            /// </summary>
            internal void SetMixedState(bool showMixedContent)
            {
                if (showMixedContent)
                {
                    m_ObjectLabel.text = BaseField<string>.mixedValueString;
                    m_ObjectLabel.AddToClassList(BaseField<string>.mixedValueLabelUssClassName);
                    m_ObjectIcon.image = null;
                }
                else
                {
                    m_ObjectLabel.RemoveFromClassList(BaseField<string>.mixedValueLabelUssClassName);
                    UpdateContent();
                }
            }

            public ObjectFieldPreview(ObjectFieldElement owner)
            {
                AddToClassList(s_UssClassName);

                m_ObjectIcon = new Image {scaleMode = ScaleMode.ScaleAndCrop, pickingMode = PickingMode.Ignore};
                m_ObjectIcon.AddToClassList(s_IconUssClassName);

                m_ObjectLabel = new Label { pickingMode = PickingMode.Ignore};
                m_ObjectLabel.AddToClassList(s_TextUssClassName);

                m_Owner = owner;
                UpdateContent();

                Add(m_ObjectIcon);
                Add(m_ObjectLabel);
            }

            /// <summary>
            /// Update the object icon and name.
            /// </summary>
            public void UpdateContent()
            {
                // The property may be null when nothing is bound. The icon and text both come from
                // a single ObjectContent call that uses the owner's value and accepted type.
                var property = m_Owner.GetProperty(ObjectFieldElement.BindingPropertyName) as SerializedProperty;
                var temp = EditorGUIUtilityBridge.ObjectContent(m_Owner.value, m_Owner.GetObjectType(), property, null);
                m_ObjectIcon.image = temp.image;
                m_ObjectLabel.text = temp.text;
            }

            /// <summary>
            /// EventInterest limits the event types this override receives to the five handled
            /// below.
            /// </summary>
            [EventInterest(typeof(MouseDownEvent), typeof(KeyDownEvent), typeof(DragUpdatedEvent), typeof(DragPerformEvent), typeof(DragLeaveEvent))]
            protected override void HandleEventBubbleUp(EventBase evt)
            {
                base.HandleEventBubbleUp(evt);

                // Only the left button acts; other buttons fall through to the drag checks.
                if ((evt as MouseDownEvent)?.button == (int)MouseButton.LeftMouse)
                {
                    OnMouseDown(evt as MouseDownEvent);
                }
                else if (evt.eventTypeId == KeyDownEvent.TypeId())
                {
                    var kde = evt as KeyDownEvent;
                    // Space, Return and keypad Enter open the object selector, Backspace and
                    // Delete clear the field, and other keys are ignored.
                    if (evt is KeyDownEvent { keyCode: KeyCode.Space } || evt is KeyDownEvent { keyCode: KeyCode.Return or KeyCode.KeypadEnter}) 
                    {
                        OnActivate();
                    } 
                    else if(kde.keyCode is KeyCode.Backspace or KeyCode.Delete) 
                    {
                        OnCleanup();
                    }                
                }

                // Drag events are handled only while the element is enabled in the hierarchy; the
                // mouse and key handling above runs before this check.
                if (!enabledInHierarchy)
                    return;

                if (evt.eventTypeId == DragUpdatedEvent.TypeId())
                    HandleDragUpdatedEvent(evt);
                else if (evt.eventTypeId == DragPerformEvent.TypeId())
                    HandleDragPerformEvent(evt);
                else if (evt.eventTypeId == DragLeaveEvent.TypeId())
                    HandleDragLeaveEvent();
            }

            void HandleDragLeaveEvent()
            {
                EnableInClassList(s_DragHoverUssClassName, false);
            }

            private void OnMouseDown(MouseDownEvent evt)
            {
                var targetObject = m_Owner.value;
                
                // Ping the game object if it is a component.
                if (targetObject is Component componentObj && componentObj)
                    targetObject = componentObj.gameObject;

                // Unity's overloaded equality treats destroyed objects as null, so an empty or
                // destroyed reference does nothing and the event keeps propagating.
                if (targetObject == null)
                    return;

                // A single click without Shift or Ctrl pings the object; with a modifier it only
                // stops propagation. A double click opens the asset, and then ExitGUI throws
                // ExitGUIException to abandon the current GUI pass.
                if (evt.clickCount == 1)
                {
                    // We use the clicks instead of mouseup/mousedown because apparently that is not how IMGUI fields work.
                    if (!evt.shiftKey && !evt.ctrlKey)
                    {
                        // The ping object is an internal class so we need to use the old IMGUI EditorGUIUtility instead of EditorGUIUtilityBridge
                        if (targetObject)
                            EditorGUIUtility.PingObject(targetObject);
                    }

                    evt.StopPropagation();
                }
                else if (evt.clickCount == 2)
                {
                    if (targetObject)
                    {
                        AssetDatabase.OpenAsset(targetObject);
                        GUIUtility.ExitGUI();
                    }

                    evt.StopPropagation();
                }
            }

            void OnActivate()
            {
                m_Owner.OpenObjectSelector();
            }

            void OnCleanup()
            {
                // The stored SerializedProperty entry is cleared before the value is nulled, so
                // later lookups through BindingPropertyName no longer find the old property.
                m_Owner.SetProperty(ObjectFieldElement.BindingPropertyName, null);
                m_Owner.value = null;
            }

            /// <summary>
            /// Returns null for a null or empty list. For example, if a GameObject holding a
            /// Transform and a behaviour that implements a required interface is dragged onto the
            /// field, the loop skips the Transform and returns the behaviour.
            /// </summary>
            static UnityEngine.Object GetFirstCompatibleObject(UnityEngine.Object[] references, Type targetType, SerializedProperty property, EditorGUIBridge.ObjectFieldValidatorOptions options)
            {
                if (references == null || references.Length == 0)
                    return null;

                // For interface types, the drop is rejected when all of these hold: a property is
                // bound, the first reference passes reference validation, cross-scene prevention
                // is on, and the reference would cross scenes.
                if (targetType != null && targetType.IsInterface)
                {
                    //the ValidateObjectReferenceValue function doesn't check if the object required by
                    //the object field is an interface.
                    //so we look directly in the object's components, and if we find a component that
                    //implements the required interface, then we store this component, now accessible
                    //through the property object, as reference target.
                    if (property != null && references[0] != null && EditorGUIBridge.ValidateObjectReferenceValue(property, references[0], options) && UnityEditor.SceneManagement.EditorSceneManager.preventCrossSceneReferences
                        && EditorGUIBridge.CheckForCrossSceneReferencing(references[0], property.serializedObject.targetObject))
                        return null;

                    // Only the first reference is examined here. If it is a GameObject, its
                    // components replace the whole list, so other dragged objects are not
                    // searched.
                    if (references[0] is GameObject gameObject)
                    {
                        references = gameObject.GetComponents(typeof(Component));
                    }

                    foreach (var obj in references)
                    {
                        if (obj != null && targetType.IsAssignableFrom(obj.GetType()))
                        {
                            return obj;
                        }
                    }
                }

                // Non-interface types, and interface searches with no match, fall back to the
                // bridge's regular assignment validation.
                return EditorGUIBridge.ValidateObjectFieldAssignment(references, targetType, property, options);
            }

            /// <summary>
            /// Used by both DragUpdated and DragPerform, so the hover feedback and the drop accept
            /// the same objects. When scene objects are disallowed, anything not persistent (a
            /// scene object rather than an asset) is rejected.
            /// </summary>
            UnityEngine.Object ValidateDrag()
            {
                var references = DragAndDrop.objectReferences;
                var property = m_Owner.GetProperty(ObjectFieldElement.BindingPropertyName) as SerializedProperty;
                var validatedObject = GetFirstCompatibleObject(references, m_Owner.GetObjectType(), property, EditorGUIBridge.ObjectFieldValidatorOptions.None);               
                if (validatedObject != null)
                {
                    if (!m_Owner.GetAllowSceneObjects() && !EditorUtility.IsPersistent(validatedObject))
                        validatedObject = null;
                }
                return validatedObject;
            }

            /// <summary>
            /// Only an acceptable drag sets the Generic cursor, adds the hover class and stops
            /// propagation. Otherwise the event keeps bubbling and the visual mode is left
            /// unchanged.
            /// </summary>
            void HandleDragUpdatedEvent(EventBase evt)
            {
                var validatedObject = ValidateDrag();
                if (validatedObject != null)
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                    this.EnableInClassList(s_DragHoverUssClassName, true);
                    evt.StopPropagation();
                }
            }

            /// <summary>
            /// Assigns through the notifying value setter, accepts the drag and removes the hover
            /// class here as well as on DragLeave.
            /// </summary>
            void HandleDragPerformEvent(EventBase evt)
            {
                var validatedObject = ValidateDrag();
                if (validatedObject != null)
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                    m_Owner.value = validatedObject;
                    DragAndDrop.AcceptDrag();
                    this.RemoveFromClassList(s_DragHoverUssClassName);
                    evt.StopPropagation();
                }
            }
        }

        // This is just an overlay to prevent the field's "selector" MouseDown events to propagate to other elements
        // We can't us picking mode Ignore for ObjectFieldPreview because pointer events needs to bubble up (mainly for drag-events)
        class ObjectFieldPickerButton : VisualElement
        {
            private readonly ObjectFieldElement m_ObjectField;

            public ObjectFieldPickerButton(ObjectFieldElement owner) : base()
            {
                m_ObjectField = owner;
            }

            [EventInterest(typeof(MouseDownEvent))]
            protected override void HandleEventBubbleUp(EventBase evt)
            {
                base.HandleEventBubbleUp(evt);

                // A left click opens the selector and stops propagation, so ancestors do not also
                // handle the click.
                if ((evt as MouseDownEvent)?.button == (int)MouseButton.LeftMouse)
                {
                    m_ObjectField.OpenObjectSelector();
                    evt.StopPropagation();
                }
            }
        }
    }
}
