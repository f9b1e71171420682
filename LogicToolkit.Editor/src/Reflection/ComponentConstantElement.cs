/*
 * Builds the inspector control for a ComponentConstantContainer. An EnumField bound to the
 * container's type property chooses how the component is supplied, and a row of widgets beside it
 * shows only the inputs for that choice. Each widget writes to its own serialized sub-property
 * through a SerializedPropertyBinding manipulator. RefreshValueElement rebuilds the row on attach,
 * on a type change and after a drop. When an InputFieldContainerElement is found on attach, the
 * control clears its own label, drops its margins and moves its drag handlers onto that container,
 * and detaching undoes all of this.
 */
using System;
using Connectors;
using Controls;
using JetBrains.Annotations;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.Extensions;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Reflection
{
    internal partial class ComponentConstantElement : LabeledField
    {
        private readonly SerializedProperty property;
        private readonly EnumField typeElement;
        private readonly SerializedProperty typeSP;
        /// <summary>
        /// Row that holds the widgets for the current mode. It is filled only by
        /// RefreshValueElement.
        /// </summary>
        private readonly VisualElement valueContainer;
        /// <summary>
        /// Component picker bound to the container's Value. It is shown only in Value mode.
        /// </summary>
        private readonly ObjectField staticValueElement;
        /// <summary>
        /// GameObject picker bound to the sub-property named by GetGameObjectKey. It is shown only
        /// in GameObject mode.
        /// </summary>
        private readonly ObjectField prefabValueElement;
        /// <summary>
        /// Toggle bound to the sub-property named by GetRequireKey. It is shown in Self and
        /// GameObject modes.
        /// </summary>
        private readonly Toggle runtimeValueElement;

        private readonly SerializedProperty valueSP;
        private readonly SerializedProperty prefabSP;
        private readonly SerializedProperty runtimeSP;
        private readonly SerializedPropertyBinding<Object> staticValueCallback;
        private readonly SerializedPropertyBinding<Object> prefabValueCallback;
        private readonly SerializedPropertyBinding<bool> runtimeValueCallback;

        /// <summary>
        /// Component type taken from the field's generic argument. It limits staticValueElement and
        /// decides whether a dragged object counts as a direct value.
        /// </summary>
        private readonly Type componentType;
        /// <summary>
        /// Label text saved while the label is replaced inside an input field container, and put
        /// back on detach.
        /// </summary>
        private String labelText;
        /// <summary>
        /// Non-null only between attach and detach, and only when GetFirstOfType found a container.
        /// </summary>
        private InputFieldContainerElement inputFieldContainer;

        /// <summary>
        /// Builds all widgets once but places only the value row and the type dropdown. The value
        /// widgets go into the row later, first on attach. Throws ArgumentNullException for a null
        /// property or componentType, and a null label falls back to the property's localized
        /// display name.
        /// </summary>
        public ComponentConstantElement([NotNull] SerializedProperty property, [NotNull] Type componentType, [CanBeNull] String label) : base(null, null)
        {
			#region Preconditions

            if (property == null) { throw new ArgumentNullException(nameof(property)); }
            if (componentType == null) { throw new ArgumentNullException(nameof(componentType)); }

            #endregion

            this.property = property;
            if (label == null) { label = property.GetLocalizedDisplayName(); }
            this.GetInputElement().style.flexDirection = FlexDirection.Row;
            this.componentType = componentType;

            // Added before the dropdown, so in the row layout the value widgets sit to its left.
            this.valueContainer = new VisualElement()
            {
                style =
                {
                    flexDirection = FlexDirection.Row
                }
            };
            this.GetInputElement().Add(this.valueContainer);

            // Constant
            this.valueSP = ConstantContainerProperty.GetValueProperty(property);
            this.staticValueElement = new ObjectField(StringTable.GetString0())
            {
                objectType = this.componentType,
                style =
                {
                    marginLeft = 0,
                    flexShrink = 1
                }
            };
            // The same binding also lets the drop handler write the value directly through
            // SetValue.
            this.staticValueCallback = new SerializedPropertyBinding<Object>(this.valueSP);
            this.staticValueElement.AddManipulator(this.staticValueCallback);

            this.prefabSP = property.FindPropertyRelative(ComponentConstantContainer<Component>.GetGameObjectKey());
            this.prefabValueElement = new ObjectField(StringTable.GetString0())
            {
                objectType = typeof(GameObject),
                style =
                {
                    marginLeft = 0,
                    flexShrink = 1
                }
            };
            this.prefabValueCallback = new SerializedPropertyBinding<Object>(this.prefabSP);
            this.prefabValueElement.AddManipulator(this.prefabValueCallback);

            this.runtimeSP = property.FindPropertyRelative(ComponentConstantContainer<Component>.GetRequireKey());
            this.runtimeValueElement = new Toggle()
            {
                text = L10n.Tr(StringTable.GetString556())
            };
            // Reuses the Button USS class so the toggle is drawn like a button.
            this.runtimeValueElement.AddToClassList(Button.ussClassName);
            this.runtimeValueCallback = new SerializedPropertyBinding<bool>(this.runtimeSP);
            this.runtimeValueElement.AddManipulator(this.runtimeValueCallback);

            this.typeSP = ComponentConstantContainerProperty.GetConstantTypeProperty(property);
            this.typeElement = new EnumField(StringTable.GetString0(), null)
            {
                style =
                {
                    marginLeft = 0,
                    flexShrink = 0
                }
            };
            this.typeElement.RegisterCallback<TooltipEvent>(this.OnOverrideTooltip);
            this.typeElement.BindProperty(this.typeSP);
            // Any change on the dropdown rebuilds the value row.
            this.typeElement.RegisterCallback<ChangeEvent<String>>(this.TypeElement_Changed);

            this.GetInputElement().Add(this.typeElement);

            // Binds the LabeledField itself with the resolved label once all sub-widgets exist.
            this.BindProperty(label, property);

            // Drag handlers start on this element. AttachedToPanel may move them to the input
            // field container, and RestoreInputFieldContainer moves them back.
            this.RegisterCallback<AttachToPanelEvent>(this.AttachedToPanel);
            this.RegisterCallback<DetachFromPanelEvent>(this.DetachFromPanel);
            this.RegisterCallback<DragUpdatedEvent>(this.DragUpdatedOrPerformed);
            this.RegisterCallback<DragPerformEvent>(this.DragUpdatedOrPerformed);
        }

        /// <summary>
        /// Refreshes the row first, while inputFieldContainer is still null, because
        /// RestoreInputFieldContainer clears it on every detach. The container's flex direction is
        /// therefore set again below once the container is known: Self leaves it unset, while Value
        /// and GameObject stack it as a column. The label is then saved and replaced, and the
        /// margins are zeroed. Drag handling then moves onto the container, so drops anywhere on it
        /// reach this control.
        /// </summary>
        private void AttachedToPanel(AttachToPanelEvent evt)
        {
            this.RefreshValueElement();

            this.inputFieldContainer = this.GetFirstOfType<InputFieldContainerElement>();
            if (this.inputFieldContainer != null)
            {
                var type = this.GetCurrentTypeEnum();
                switch (type)
                {
                    case ComponentConstantType.Self:
                        this.inputFieldContainer.style.flexDirection = StyleKeyword.Null;
                        break;
                    case ComponentConstantType.Value:
                    case ComponentConstantType.GameObject:
                        this.inputFieldContainer.style.flexDirection = FlexDirection.Column;
                        break;
                }

                this.labelText = this.GetText();
                this.SetText(StringTable.GetString0());

                this.style.marginLeft = 0;
                this.style.marginRight = 0;
                this.style.marginTop = 0;
                this.style.marginBottom = 0;

                this.inputFieldContainer.RegisterCallback<DragUpdatedEvent>(this.DragUpdatedOrPerformed);
                this.inputFieldContainer.RegisterCallback<DragPerformEvent>(this.DragUpdatedOrPerformed);

                // Removed from this element so that only the container's registration handles
                // drags while the container is in use.
                this.UnregisterCallback<DragUpdatedEvent>(this.DragUpdatedOrPerformed);
                this.UnregisterCallback<DragPerformEvent>(this.DragUpdatedOrPerformed);
            }
        }

        /// <summary>
        /// Uses only the first dragged object, and returns without stopping the event when nothing
        /// is dragged. A dragged GameObject is swapped for its componentType component when it has
        /// one. During a hover this only sets the Generic cursor. On a drop it disconnects the
        /// container, writes the binding, switches the dropdown, refreshes the row and accepts the
        /// drag.
        /// </summary>
        private void DragUpdatedOrPerformed([NotNull] IDragAndDropEvent evt)
        {
            var reference = DragAndDrop.objectReferences.Length > 0 ? DragAndDrop.objectReferences[0] : null;
            if (reference == null) { return; }

            var referenceGameObject = reference as GameObject;
            if (referenceGameObject != null)
            {
                var referencedComponent = referenceGameObject.GetComponent(this.componentType);
                if (referencedComponent != null)
                {
                    reference = referencedComponent;
                }
            }

            // For example, with componentType Rigidbody, a GameObject that has a Rigidbody arrives
            // here as that Rigidbody. One without a Rigidbody falls to the GameObject branch, and
            // a Material matches neither and changes nothing.
            if (this.componentType.IsAssignableFrom(reference.GetType()))
            {
                if (evt is DragPerformEvent)
                {
                    if (this.inputFieldContainer != null)
                    {
                        this.inputFieldContainer.Disconnect();
                    }
                    this.staticValueCallback.SetValue(reference);
                    this.typeElement.value = ComponentConstantType.Value;
                    this.RefreshValueElement();

                    DragAndDrop.AcceptDrag();
                }
                else
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                }
            }
            else if (referenceGameObject != null)
            {
                if (evt is DragPerformEvent)
                {
                    if (this.inputFieldContainer != null)
                    {
                        this.inputFieldContainer.Disconnect();
                    }
                    this.prefabValueCallback.SetValue(referenceGameObject);
                    this.typeElement.value = ComponentConstantType.GameObject;
                    // A GameObject drop also turns on the toggle bound to runtimeSP.
                    this.runtimeValueCallback.SetValue(true);
                    this.RefreshValueElement();

                    DragAndDrop.AcceptDrag();
                }
                else
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                }
            }

            // Stops the event whether or not the object was accepted, so ancestor drag handlers do
            // not also see it.
            var dragEvent = evt as EventBase;
            // ReSharper disable once PossibleNullReferenceException
            dragEvent.StopPropagation();
        }

        /// <summary>
        /// Undoes AttachedToPanel: the container's direction and this element's margins go back to
        /// unset, the saved label returns, and the drag handlers move back onto this element.
        /// Clearing inputFieldContainer makes a second call do nothing and stops
        /// RefreshValueElement from styling a container this control has left.
        /// </summary>
        private void RestoreInputFieldContainer()
        {
            if (this.inputFieldContainer == null) { return; }
            this.inputFieldContainer.style.flexDirection = StyleKeyword.Null;

            this.SetText(this.labelText);
            this.style.marginLeft = StyleKeyword.Null;
            this.style.marginRight = StyleKeyword.Null;
            this.style.marginTop = StyleKeyword.Null;
            this.style.marginBottom = StyleKeyword.Null;

            this.inputFieldContainer.UnregisterCallback<DragUpdatedEvent>(this.DragUpdatedOrPerformed);
            this.inputFieldContainer.UnregisterCallback<DragPerformEvent>(this.DragUpdatedOrPerformed);

            this.RegisterCallback<DragUpdatedEvent>(this.DragUpdatedOrPerformed);
            this.RegisterCallback<DragPerformEvent>(this.DragUpdatedOrPerformed);

            this.inputFieldContainer = null;
        }

        private void DetachFromPanel([NotNull] DetachFromPanelEvent evt)
        {
            this.RestoreInputFieldContainer();
        }

        /// <summary>
        /// Reads the dropdown's current value. When that value is null, the enum's default value is
        /// returned.
        /// </summary>
        [Pure]
        [NotNull]
        private ComponentConstantType GetCurrentTypeEnum()
        {
            var constantType = default(ComponentConstantType);
            var type = this.typeElement.value;
            if (type != null)
            {
                constantType = (ComponentConstantType)type;
            }
            return constantType;
        }

        /// <summary>
        /// Shows only the widgets for the current mode and takes the others out of the row.
        /// RemoveFromHierarchy on a widget with no parent does nothing, so each case can remove
        /// without checking. In Self mode the dropdown shows its text, grows to fill the row and is
        /// followed by the toggle. In Value mode the dropdown text is hidden and the component
        /// picker appears. In GameObject mode the text is hidden and the GameObject picker appears,
        /// followed by the toggle.
        /// </summary>
        private void RefreshValueElement()
        {
            var constantType = this.GetCurrentTypeEnum();

            // The dropdown's text element, found by its USS class, is hidden whenever a picker
            // takes the space.
            var enumTextElement = this.typeElement.Q<TextElement>(null, EnumField.textUssClassName);
            switch (constantType)
            {
                case ComponentConstantType.Self:
                {
                    if (this.inputFieldContainer != null)
                    {
                        this.inputFieldContainer.style.flexDirection = StyleKeyword.Null;
                    }
                    enumTextElement.style.display = DisplayStyle.Flex;
                    this.staticValueElement.RemoveFromHierarchy();
                    this.prefabValueElement.RemoveFromHierarchy();
                    this.valueContainer.Add(this.runtimeValueElement);
                    this.typeElement.style.flexGrow = 1;
                    break;
                }
                case ComponentConstantType.Value:
                {
                    if (this.inputFieldContainer != null)
                    {
                        this.inputFieldContainer.style.flexDirection = FlexDirection.Column;
                    }
                    enumTextElement.style.display = DisplayStyle.None;
                    this.prefabValueElement.RemoveFromHierarchy();
                    this.runtimeValueElement.RemoveFromHierarchy();
                    this.valueContainer.Add(this.staticValueElement);
                    this.typeElement.style.flexGrow = StyleKeyword.Null;
                    break;
                }
                case ComponentConstantType.GameObject:
                {
                    if (this.inputFieldContainer != null)
                    {
                        this.inputFieldContainer.style.flexDirection = FlexDirection.Column;
                    }
                    enumTextElement.style.display = DisplayStyle.None;
                    this.staticValueElement.RemoveFromHierarchy();
                    this.valueContainer.Add(this.prefabValueElement);
                    this.valueContainer.Add(this.runtimeValueElement);
                    this.typeElement.style.flexGrow = StyleKeyword.Null;
                    break;
                }
            }
        }

        /// <summary>
        /// Supplies the selected enum name as the tooltip, anchored on the dropdown, because its
        /// text is hidden in the Value and GameObject modes.
        /// </summary>
        private void OnOverrideTooltip([NotNull] TooltipEvent evt)
        {
            evt.tooltip = this.typeElement.value.ToString();
            evt.rect = this.typeElement.worldBound;
            evt.StopPropagation();
        }

        private void TypeElement_Changed([NotNull] ChangeEvent<String> evt)
        {
            this.RefreshValueElement();
        }
    }
}
