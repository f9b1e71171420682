/*
 * Shows an evaluator as one row: a header from the caller's callback, a ToggleEnumField for the
 * condition sub-property, and a status box. The box's colour and visibility follow live objects
 * read from the property. On attach and on each play mode change, Refresh reads the current
 * evaluator and its activatable arguments and subscribes to their registries. On detach, CleanUp
 * removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Blackboard.Data;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors.Extensions;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal partial class EvaluatorElement : VisualElement
    {
        private readonly SerializedProperty serializedProperty;
        private readonly FieldInfo fieldInfo;
        /// <summary>
        /// The box's background shows whether the evaluator is satisfied, and its display follows
        /// the arguments' active state.
        /// </summary>
        private UnityEngine.UIElements.VisualElement messageContainer;
        /// <summary>
        /// Evaluator currently subscribed in AssignorEventRegistry. CleanUp uses null to mean
        /// nothing needs unsubscribing.
        /// </summary>
        private Core.IOperationEvaluator item;
        private Internal.IActivatable argumentsAttribute;
        /// <summary>
        /// func gets the whole property plus its header sub-property, and the element it returns is
        /// placed first in the row.
        /// </summary>
        public EvaluatorElement(SerializedProperty serializedProperty, Func<SerializedProperty, SerializedProperty, VisualElement> func, FieldInfo fieldInfo)
        {
            this.serializedProperty = serializedProperty;
            this.fieldInfo = fieldInfo;
            style.flexDirection = FlexDirection.Row;

            SerializedProperty headerProperty = serializedProperty.FindPropertyRelative(Core.ConditionalEvaluator<IEvaluator>.EvaluatorNameLabel);
            UnityEngine.UIElements.VisualElement header = func(serializedProperty, headerProperty);
            hierarchy.Add(header);

            SerializedProperty conditionalProperty = serializedProperty.FindPropertyRelative(Core.ConditionalEvaluator<IEvaluator>.ConditionNameLabel);

            var conditionalField = new ToggleEnumField
                                   {
                                       style =
                                       {
                                           marginLeft = 0,
                                           flexGrow = 1,
                                           flexShrink = 1
                                       }
                                   };
            conditionalField.ConfigureField(StringTable.GetString0(), conditionalProperty);
            hierarchy.Add(conditionalField);

            messageContainer = new VisualElement();
            messageContainer.AddToClassList(StatusClassName);
            hierarchy.Add(messageContainer);

            // Subscriptions exist only while the element is attached to a panel, so a detached
            // element leaves no registry callbacks behind.
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            this.AddManipulator(new PlayModeListener(OnPlayModeStateChanged));
        }

        public static readonly string StatusClassName = StringTable.GetString167();

        private void OnAttachToPanel(AttachToPanelEvent _) => Refresh();
        private void OnDetachFromPanel(DetachFromPanelEvent _) => CleanUp();
        private void OnPlayModeStateChanged(PlayModeStateChange _) => Refresh();

        private void Refresh()
        {
            // Drops the previous subscriptions first, because the property may now yield a
            // different evaluator or arguments object.
            CleanUp();

            item = serializedProperty.GetFieldValue<Core.IOperationEvaluator>(fieldInfo);
            if (item != null)
            {
                AssignorEventRegistry.Subscribe(item, OnItemUpdateState);
                // Runs once at once so the colour is right before any update event arrives.
                OnItemUpdateState();
            }

            SerializedProperty argumentsSerializedProperty = serializedProperty.FindAssignableProperty(typeof(Internal.IActivatable));
            // The result is null when no matching property exists or its managed reference is not
            // IActivatable. The box's display is then left as it was.
            argumentsAttribute = argumentsSerializedProperty?.managedReferenceValue as Internal.IActivatable;

            if (argumentsAttribute != null)
            {
                BoolListenerRegistry.SubscribeToBools(argumentsAttribute, OnArgumentsStateUpdated);
                // The initial call sets visibility at once instead of waiting for the first bool
                // update.
                OnArgumentsStateUpdated(argumentsAttribute.IsActive);
            }
        }

        private void CleanUp()
        {
            if (argumentsAttribute != null)
            {
                BoolListenerRegistry.UnsubscribeFromBools(argumentsAttribute, OnArgumentsStateUpdated);
                argumentsAttribute = null;
            }

            if (item != null)
            {
                AssignorEventRegistry.Unsubscribe(item, OnItemUpdateState);
                item = null;
            }
        }

        private void OnArgumentsStateUpdated(List<bool> arguments)
        {
            // Only the final entry decides visibility: for [true, false] the box is hidden. Last()
            // throws on an empty list, so each update must carry at least one value.
            var lastState = arguments.Last();
            OnArgumentsStateUpdated(lastState);
        }

        private void OnArgumentsStateUpdated(bool condition)
        {
            messageContainer.style.display = condition ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private void OnItemUpdateState()
        {
            // Green when the evaluator reports satisfied, red otherwise. Refresh calls this only
            // after checking item for null.
            messageContainer.style.backgroundColor = item.IsSatisfied() ? Color.green : Color.red;
        }
    }
}
