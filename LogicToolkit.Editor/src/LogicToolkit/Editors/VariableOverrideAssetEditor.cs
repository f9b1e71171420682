/*
 * Inspector for a variable override asset. An object field chooses the source logic asset, and a
 * list below it edits overrides against that asset's variables. _ObserveLogicAsset is the one
 * place that switches the list's target: it acquires a SerializedObjectScope from
 * SerializedObjectCache for the chosen asset and disposes the previous scope. It runs when the
 * inspector is created, on attach, on user edits of the field and when the serialized property
 * changes from elsewhere. Detaching disposes the scope.
 */
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;
using Metadata;
using LogicToolkit.UnityEditorBridge.Extensions;
using LogicToolkit.UnityEditorBridge.UIElements;
using Object = UnityEngine.Object;

namespace LogicToolkit.Editors
{
    [CustomEditor(typeof(VariableOverrideAsset))]
    internal class VariableOverrideAssetEditor : Editor
    {
        /// <summary>
        /// Scope for the observed logic asset; null when no asset is chosen or after a detach.
        /// </summary>
        SerializedObjectScope _ClonedAsset;
        VariableOverrideList _VariablesWrapper;

        public override VisualElement CreateInspectorGUI()
        {
            var container = new VisualElement();
            
            var initialValuesEntriesProperty = serializedObject.FindProperty(VariableOverrideAsset.VariableOverridesFieldName);
            var variablesProperty = initialValuesEntriesProperty.FindPropertyRelative(Internal.VariableOverrideStore.ListFieldName);
            var sourceAssetProperty = serializedObject.FindProperty(VariableOverrideAsset.TargetFieldName);

            var field = new ObjectField(sourceAssetProperty.GetLocalizedDisplayName())
            {
                objectType = typeof(LogicAsset),
            };
            field.AddToClassList(BaseField<Object>.alignedFieldUssClassName);

            field.RegisterValueChangedCallback(evt =>
            {
                // A user edit observes the new asset with the callback flag set, which clears the
                // list items, and then writes and applies the property.
                var newLogic = evt.newValue as LogicAsset;
                _ObserveLogicAsset(newLogic, true);
                
                sourceAssetProperty.objectReferenceValue = newLogic;
                sourceAssetProperty.serializedObject.ApplyModifiedProperties();
            });
            
            BindingsStyleHelpersBridge.RegisterRightClickMenu(field, sourceAssetProperty);
            
            // Update data when source-logic is set from other sources
            field.TrackPropertyValue(sourceAssetProperty, property =>
            {
                var newValue = property.objectReferenceValue as LogicAsset;
                // SetValueWithoutNotify updates the field without re-entering the value-changed
                // callback, and the list is refreshed rather than cleared.
                field.SetValueWithoutNotify(newValue);
                _ObserveLogicAsset(newValue, false);
            });

            field.SetValueWithoutNotify(sourceAssetProperty.objectReferenceValue as LogicAsset);
            
            field.RegisterCallback<AttachToPanelEvent>(_OnAttachedToPanel);
            field.RegisterCallback<DetachFromPanelEvent>(_OnDetachedFromPanel);
            
            container.Add(field);
            
            // Starts hidden; _ObserveLogicAsset shows it once an asset is observed.
            _VariablesWrapper = new VariableOverrideList(variablesProperty)
            {
                style = { display = DisplayStyle.None }
            };
            container.Add(_VariablesWrapper);
            
            // Initialize the variable overrides
            _ObserveLogicAsset(sourceAssetProperty.objectReferenceValue as LogicAsset, false);
            return container;
        }

        void _OnAttachedToPanel(AttachToPanelEvent evt)
        {
            // Looks the property up again and re-acquires a scope, because detaching disposed the
            // previous one.
            var sourceAssetProperty = serializedObject.FindProperty(VariableOverrideAsset.TargetFieldName);
            _ObserveLogicAsset(sourceAssetProperty.objectReferenceValue as LogicAsset, false);
        }

        void _OnDetachedFromPanel(DetachFromPanelEvent evt)
        {
            if (_ClonedAsset != null)
            {
                _ClonedAsset.Dispose();
                _ClonedAsset = null;
            }
        }

        void _ObserveLogicAsset(LogicAsset logicAsset, bool bInvokeCallback)
        {
            // Returns when the scope already targets this asset. With no asset and no scope, both
            // sides are null, so it also returns and the list stays as it is.
            if (_ClonedAsset?.SerializedObject.targetObject == logicAsset)
                return;

            // Detaches the list from the old target before that target's scope is disposed.
            _VariablesWrapper.SerializedTarget = null;
            
            if (_ClonedAsset != null)
            {
                _ClonedAsset.Dispose();
                _ClonedAsset = null;
            }

            if (logicAsset != null)
            {
                _ClonedAsset = SerializedObjectCache.Acquire(logicAsset);
                _VariablesWrapper.SerializedTarget = _ClonedAsset.SerializedObject;
                _VariablesWrapper.style.display = DisplayStyle.Flex;
            }
            else
            {
                _VariablesWrapper.style.display = DisplayStyle.None;
            }

            // A change made in this field clears the list items, while every other path only
            // refreshes them.
            if (bInvokeCallback)
            {
                _VariablesWrapper.ClearListItems();
            }
            else
            {
                _VariablesWrapper.RefreshList();
            }
        }
    }
}
