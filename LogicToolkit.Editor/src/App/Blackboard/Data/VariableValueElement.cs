/*
 * Shows the editable value of one blackboard variable and keeps that view in step with the live
 * Variable object. Rebuild chooses a field for the variable's value property, a whole-property
 * list when no such property exists, or a help box that explains why neither could be built. The
 * element subscribes to the Variable's ValueChanged event and updates that subscription on attach,
 * on play mode changes and on each rebuild; detaching unsubscribes it. Two one-shot flags stop
 * notifications from echoing. A UI edit raises ValueChanged and marks its own handler to ignore
 * the echo, while a ValueChanged from elsewhere makes the next matching serialized change be
 * swallowed.
 */
using System;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.UIElements;
using ComponentTypes;
using Controls;
using LogicToolkit;
using LogicToolkit.Editors;

namespace App.Blackboard.Data
{
    internal class VariableValueElement : VisualElement
    {
        /// <summary>
        /// Localized texts created once, the first time any of them is read.
        /// </summary>
        static class HelpMessages
        {
            public static readonly string UnknownTypeMessage;
            public static readonly string MissingTypeMessage;
            public static readonly string MovedFromNamespace;

            static HelpMessages()
            {
                UnknownTypeMessage = L10n.Tr("Serialized data stored for type {0}, but type does not exist in project; was it moved or deleted?");
                MissingTypeMessage = L10n.Tr("Type Removed From Project");
                
                // We need to find a name to refer to this class as.
                MovedFromNamespace = typeof(MovedFromAttribute).FullName;
                // Cuts the attribute's full name at the last dot, so
                // "UnityEngine.Scripting.APIUpdating.MovedFromAttribute" becomes
                // "UnityEngine.Scripting.APIUpdating". A name without a dot is kept whole.
                var index = MovedFromNamespace.LastIndexOf(".", StringComparison.Ordinal);
                if (index >= 0)
                {
                    MovedFromNamespace = MovedFromNamespace.Substring(0, index);
                }
            }
        }
        
        SerializedProperty _Property;
        SerializedProperty _VariableValueProperty;

        Variable _Variable;

        VisualElement _PropertyField;

        public VariableValueElement()
        {
            _VariableValueChanged_FromAlias_SkipFromGenericProperty = false;
            _VariableValueChanged_FromUi_SkipFromGenericPropertyAlias = false;
            AddToClassList("blackboard-property");
            AddToClassList("generic-property");
            
            RegisterCallback<AttachToPanelEvent>(_OnAttachedToPanel);
            RegisterCallback<DetachFromPanelEvent>(_OnDetachedFromPanel);
            
            // Calls back on each play mode state change so the subscription follows the Variable
            // instance the property holds at that point.
            this.AddManipulator(new PlayModeListener(_OnPlayModeStateChanged));
        }

        // This field is used to bypass the callback that avoids set variable refresh UI
        bool _VariableValueChanged_FromAlias_SkipFromGenericProperty;
        /// <summary>
        /// Set just before a UI edit raises ValueChanged, so that _SetValueAfterAliasValueRefresh
        /// ignores the notification caused by that edit.
        /// </summary>
        bool _VariableValueChanged_FromUi_SkipFromGenericPropertyAlias;

        public void Rebuild(VariableDrawer drawer)
        {
            // Removes the previous field so that Rebuild can run again on the same element without
            // stacking fields.
            if (_PropertyField != null)
            {
                _PropertyField.RemoveFromHierarchy();
                _PropertyField = null;
            }
            
            var serializedProperty = drawer.ReferenceProperty;
            
            _Property = serializedProperty;
            // Cleared so that _SerializedPropertyChanged never matches against the value property
            // of an earlier variable.
            _VariableValueProperty = null;
            
            var variable = serializedProperty.managedReferenceValue as Variable;
            var variableType = variable?.GetType();
            
            if (variableType != null)
            {
                var fieldNameAttribute = Core.AttributeCache.GetAttribute<TargetFieldNameAttribute>(variableType);
                // The property name comes from TargetFieldNameAttribute on the variable's type, or
                // is "_Value" when the attribute is absent.
                var fieldName = fieldNameAttribute?.FieldName ?? "_Value";

                _VariableValueProperty = serializedProperty.FindPropertyRelative(fieldName);
            }

            if (_VariableValueProperty != null)
            {
                var label = "Initial Value";
                // Integer and float values are labelled "Fallback Value"; every other property
                // type keeps "Initial Value".
                if (_VariableValueProperty.propertyType == SerializedPropertyType.Integer || _VariableValueProperty.propertyType == SerializedPropertyType.Float)
                {
                    label = "Fallback Value";
                }

                _PropertyField = PropertyFieldUtility.CreatePropertyField(_VariableValueProperty, true, label);
                // Only the single-value field reports changes; the list path at the else branch
                // below raises no ValueChanged.
                _PropertyField.RegisterCallback<SerializedPropertyChangeEvent>(_SerializedPropertyChanged);
            }
            else
            {
                _PropertyField = PropertyFieldUtility.CreatePropertyFieldList(serializedProperty, true);
            }

            // Both field creators returned null, so one of the three cases below explains why.
            if (_PropertyField == null)
            {
                var nativeId = drawer.Id;
                // A known variable type whose value type cannot be resolved counts as an unknown
                // type.
                var type = variableType != null ? TypeDisplayUtility.GetValueType(variableType) : null;
                
                // There was no proper inline editor available.
                // Let's figure out why
                if ((type == null) && (variableType != null))
                {
                    // This type is missing. We don't know what it is.
                    // Show a message.
                    var warningMessage = new HelpBoxElement();
                    warningMessage.SetText(HelpMessages.UnknownTypeMessage);
                    warningMessage.SetMessageType(HelpBoxMessageType.Warning);
                    _PropertyField = warningMessage;
                }
                else if (variable == null && Core.SerializableTypes.IsValidReferenceId(nativeId))
                {
                    // It's not null, it's missing.
                    // Let's show that its type is missing
                    var missingFieldMessage = new HelpBoxElement();
                    missingFieldMessage.SetText(HelpMessages.MissingTypeMessage);
                    missingFieldMessage.SetMessageType(HelpBoxMessageType.Error);
                    
                    var missingType = ManagedReferenceEditorUtility.FindMissingReference(serializedProperty.serializedObject.targetObject, nativeId);
                    missingFieldMessage.BuildMissingTypeField(missingType);
                    
                    _PropertyField = missingFieldMessage;
                }
                else
                {
                    // No idea what happened. Display a generic message
                    var warningLabel = new HelpBoxTextField
                    {
                        value = L10n.Tr("<No valid inline editor found> "),
                        style =
                        {
                            flexGrow = 1f,
                            flexShrink = 1f,
                            marginTop = 0f,
                            marginBottom = 0f,
                        }
                    };
                    warningLabel.ApplyFieldStyles();
                    _PropertyField = warningLabel;
                }
            }
            
            Add(_PropertyField);
            // Brings the ValueChanged subscription up to date with the rebuilt property; this does
            // nothing when the Variable instance is unchanged.
            _UpdateVariableAfterAliasValueChange();
        }

        void _SerializedPropertyChanged(SerializedPropertyChangeEvent evt)
        {
            // Ignores change events for any property other than the value property this element
            // shows.
            if (!SerializedProperty.EqualContents(evt.changedProperty, _VariableValueProperty))
                return;

            // The change follows an outside ValueChanged, so the flag is consumed and the event is
            // not raised again.
            if (_VariableValueChanged_FromAlias_SkipFromGenericProperty)
            {
                _VariableValueChanged_FromAlias_SkipFromGenericProperty = false;
                return;
            }
            
            if (_Variable != null)
            {
                _VariableValueChanged_FromUi_SkipFromGenericPropertyAlias = true;
                _Variable.RaiseValueChanged();
            }
        }

        void _OnAttachedToPanel(AttachToPanelEvent evt)
        {
            _UpdateVariableAfterAliasValueChange();
        }
        
        void _OnDetachedFromPanel(DetachFromPanelEvent evt)
        {
            _UnregisterValueChangedCallback();
        }

        void _OnPlayModeStateChanged(PlayModeStateChange obj)
        {
            _UpdateVariableAfterAliasValueChange();
        }

        void _UpdateVariableAfterAliasValueChange()
        {
            // A null property yields a null variable, which only removes the old subscription.
            var variable = _Property?.managedReferenceValue as Variable;
            
            // Returning when the instance is unchanged keeps repeated calls from attaching the
            // handler twice.
            if(_Variable == variable)
                return;
            
            _UnregisterValueChangedCallback();
            
            _Variable = variable;

            if (_Variable != null)
            {
                _Variable.ValueChanged += _SetValueAfterAliasValueRefresh;
            }
        }
        
        void _UnregisterValueChangedCallback()
        {
            if (_Variable != null)
            {
                _Variable.ValueChanged -= _SetValueAfterAliasValueRefresh;
                _Variable = null;
            }
        }

        void _SetValueAfterAliasValueRefresh()
        {
            // The notification came from this element's own UI edit, so the flag is consumed and
            // nothing else happens.
            if (_VariableValueChanged_FromUi_SkipFromGenericPropertyAlias)
            {
                _VariableValueChanged_FromUi_SkipFromGenericPropertyAlias = false;
                return;
            }

            // Any other ValueChanged marks the next matching serialized property change as already
            // known.
            _VariableValueChanged_FromAlias_SkipFromGenericProperty = true;
        }
    }
}
