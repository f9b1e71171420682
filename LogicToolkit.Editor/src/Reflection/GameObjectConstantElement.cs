/*
 * Builds the inspector control for a GameObjectConstantContainer. An EnumField bound to the
 * container's type property chooses between Self and Value, and in Value mode a GameObject picker
 * bound to the container's Value appears beside it. Its lifecycle matches
 * ComponentConstantElement: the row is rebuilt on attach, on a type change and after a drop. While
 * attached, an InputFieldContainerElement found at attach time takes over the label, the margins
 * and drag handling until detach.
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
    internal partial class GameObjectConstantElement : LabeledField
    {
        private readonly SerializedProperty property;
        private readonly EnumField typeElement;
        private readonly SerializedProperty typeSP;
        /// <summary>
        /// Row that holds the picker in Value mode. It is empty in Self mode.
        /// </summary>
        private readonly VisualElement valueContainer;
        /// <summary>
        /// GameObject picker bound to the container's Value. Its binding is also used directly by
        /// the drop handler.
        /// </summary>
        private readonly ObjectField valueElement;
        private readonly SerializedProperty valueSP;
        private readonly SerializedPropertyBinding<Object> valueCallback;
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
        /// Builds the picker and the dropdown once. The picker only enters the row through
        /// RefreshValueElement, first on attach. Throws ArgumentNullException for a null property,
        /// and a null label falls back to the property's localized display name.
        /// </summary>
        public GameObjectConstantElement([NotNull] SerializedProperty property, [CanBeNull] String label) : base(null, null)
        {
			#region Preconditions

            if (property == null) { throw new ArgumentNullException(nameof(property)); }

            #endregion

            this.property = property;
            if (label == null) { label = property.GetLocalizedDisplayName(); }
            this.GetInputElement().style.flexDirection = FlexDirection.Row;

            this.valueContainer = new VisualElement();
            // Added before the dropdown, so in the row layout the picker sits to its left.
            this.GetInputElement().Add(this.valueContainer);

            this.valueSP = ConstantContainerProperty.GetValueProperty(property);
            this.valueElement = new ObjectField(StringTable.GetString0())
            {
                objectType = typeof(GameObject),
                style =
                {
                    marginLeft = 0,
                    flexShrink = 1
                },
            };
            this.valueCallback = new SerializedPropertyBinding<Object>(this.valueSP);
            this.valueElement.AddManipulator(this.valueCallback);
            
            this.typeSP = property.FindPropertyRelative(GameObjectConstantContainer.GetTypePropertyName());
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

            this.BindProperty(label, property);

            // Drag handlers start on this element. AttachedToPanel may move them to the input
            // field container, and RestoreInputFieldContainer moves them back.
            this.RegisterCallback<AttachToPanelEvent>(this.AttachedToPanel);
            this.RegisterCallback<DetachFromPanelEvent>(this.DetachFromPanel);
            this.RegisterCallback<DragUpdatedEvent>(this.DragUpdatedOrPerformed);
            this.RegisterCallback<DragPerformEvent>(this.DragUpdatedOrPerformed);
        }

        /// <summary>
        /// Refreshes the row while inputFieldContainer is still null, so the container's flex
        /// direction is set here instead: Self leaves it unset and Value stacks it as a column. The
        /// label is then saved and replaced, and the margins are zeroed. Drag handlers move onto
        /// the container so drops anywhere on it reach this control.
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
                    case GameObjectConstantType.Self:
                        this.inputFieldContainer.style.flexDirection = StyleKeyword.Null;
                        break;
                    case GameObjectConstantType.Value:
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
        /// is dragged. A hover only sets the Generic cursor. A drop disconnects the container,
        /// stores the object, switches to Value, refreshes the row and accepts the drag.
        /// </summary>
        private void DragUpdatedOrPerformed([NotNull] IDragAndDropEvent evt)
        {
            var reference = DragAndDrop.objectReferences.Length > 0 ? DragAndDrop.objectReferences[0] : null;
            if (reference == null) { return; }

            // A dragged Component is replaced by its GameObject, so dropping a Transform stores
            // the GameObject that owns it.
            if ((reference is Component referencedComponent))
            {
                reference = referencedComponent.gameObject;
            }

            // Anything still not a GameObject, such as a Material, leaves the data unchanged but
            // still stops the event below.
            if ((reference is GameObject))
            {
                if (evt is DragPerformEvent)
                {
	                if (this.inputFieldContainer != null)
	                {
                        this.inputFieldContainer.Disconnect();
                    }
                    this.valueCallback.SetValue(reference);
                    this.typeElement.value = GameObjectConstantType.Value;
                    this.RefreshValueElement();

                    DragAndDrop.AcceptDrag();
                }
                else
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Generic;
                }
            }

            // Stopped in every case past the null check, so ancestor drag handlers do not also see
            // the event.
            var dragEvent = evt as EventBase;
            // ReSharper disable once PossibleNullReferenceException
            dragEvent.StopPropagation();
        }

        /// <summary>
        /// Undoes AttachedToPanel: the container's direction and this element's margins go back to
        /// unset, the saved label returns, and the drag handlers move back onto this element.
        /// Clearing inputFieldContainer makes a second call do nothing.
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
        private GameObjectConstantType GetCurrentTypeEnum()
        {
            var constantType = default(GameObjectConstantType);
            var type = this.typeElement.value;
            if (type != null)
            {
                constantType = (GameObjectConstantType)type;
            }
            return constantType;
        }

        /// <summary>
        /// Self shows the dropdown text, removes the picker and lets the dropdown grow to fill the
        /// row. Value hides the dropdown text and adds the picker to the row.
        /// </summary>
        private void RefreshValueElement()
        {
            var constantType = this.GetCurrentTypeEnum();

            // The dropdown's text element, found by its USS class, is hidden while the picker
            // takes the space.
            var enumTextElement = this.typeElement.Q<TextElement>(null, EnumField.textUssClassName);
            switch (constantType)
            {
                case GameObjectConstantType.Self:
                {
                    if (this.inputFieldContainer != null)
                    {
                        this.inputFieldContainer.style.flexDirection = StyleKeyword.Null;
                    }
                    enumTextElement.style.display = DisplayStyle.Flex;
                    this.valueElement.RemoveFromHierarchy();
                    this.typeElement.style.flexGrow = 1;
                    break;
                }
                case GameObjectConstantType.Value:
                {
                    if (this.inputFieldContainer != null)
                    {
                        this.inputFieldContainer.style.flexDirection = FlexDirection.Column;
                    }
                    enumTextElement.style.display = DisplayStyle.None;
                    this.valueContainer.Add(this.valueElement);
                    this.typeElement.style.flexGrow = StyleKeyword.Null;
                    break;
                }
            }
        }

        /// <summary>
        /// Supplies the selected enum name as the tooltip, anchored on the dropdown, because its
        /// text is hidden in Value mode.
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
