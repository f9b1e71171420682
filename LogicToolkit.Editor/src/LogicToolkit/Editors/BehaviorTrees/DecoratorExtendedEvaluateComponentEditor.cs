/*
 * Builds the editor fields for a DecoratorExtendedEvaluateComponent: a mode selector, an abort
 * flags field and a toggle for the logical condition. The mode decides how the other two fields
 * look. Evaluate shows the flags field and the toggle's label and gives the toggle a button style;
 * LoopCheck hides both and removes that style. The layout is applied once from the serialized mode
 * while the fields are built, and again on every mode change.
 */
using System;
using LogicToolkit;
using LogicToolkit.BehaviorTrees;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.Extensions;
using Controls;
using PropertyDrawers;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors.BehaviorTrees
{
    [CustomNodeComponentEditor(typeof(DecoratorExtendedEvaluateComponent))]
    internal partial class DecoratorExtendedEvaluateComponentEditor : ExtendedComponentEditor
    {
        /// <summary>
        /// Kept as fields so that ConfigureElementAccordingToModel can restyle them after creation.
        /// </summary>
        private EnumField modeField;
        private EnumFlagsField evaluateStateField;
        private ToggleEnumField valueField;

        protected override void AddComponentFields(SerializedProperty property, NodeContentContainer nodeContentContainer)
        {
            // Add Mode
            var modeProperty = property.FindPropertyRelative(DecoratorExtendedEvaluateComponent.GetModeFieldName());
            modeField = new EnumField(modeProperty.GetLocalizedDisplayName());
            // Each mode change reaches ConfigureElementAccordingToModel through OnModeChanged.
            modeField.RegisterValueChangedCallback(OnModeChanged);
            modeField.BindProperty(modeProperty);
            nodeContentContainer.AddField(modeProperty, modeField);

            // Add EvaluateState
            var trueEvaluateStateProperty = property.FindPropertyRelative(DecoratorExtendedEvaluateComponent.GetAbortFlagsFieldName());
            // Bound to the abort flags property named by the component.
            evaluateStateField = new EnumFlagsField(trueEvaluateStateProperty.GetLocalizedDisplayName());
            evaluateStateField.BindProperty(trueEvaluateStateProperty);
            nodeContentContainer.AddField(trueEvaluateStateProperty, evaluateStateField);

            // Add NotEvaluatedState
            var notEvaluatedStateProperty = property.FindPropertyRelative(DecoratorExtendedEvaluateComponent.GetLogicalConditionFieldName());
            // valueField is assigned here and read by
            // ConfigureElementAccordingToModel, so this must run before that call.
            valueField = new ToggleEnumField();
            valueField.ConfigureField(notEvaluatedStateProperty.GetLocalizedDisplayName(), notEvaluatedStateProperty);
            nodeContentContainer.AddField(notEvaluatedStateProperty, valueField);

            // The serialized enum index is cast to DecoratorMode to set the initial layout before
            // any change event fires.
            ConfigureElementAccordingToModel((DecoratorMode)modeProperty.enumValueIndex);
        }

        private void ConfigureElementAccordingToModel(DecoratorMode mode)
        {
            // Modes other than Evaluate and LoopCheck leave the fields unchanged.
            switch (mode)
            {
                case DecoratorMode.Evaluate:
                    evaluateStateField.style.display = DisplayStyle.Flex;
                    // Evaluate turns the button variant class on and LoopCheck turns it off, so
                    // switching modes back and forth leaves no stale class.
                    valueField.wrapper.EnableInClassList(StyleSheetLoader.ButtonVariantOneUssClass, true);
                    valueField.labelElement.style.display = DisplayStyle.Flex;
                    break;
                case DecoratorMode.LoopCheck:
                    evaluateStateField.style.display = DisplayStyle.None;
                    valueField.wrapper.EnableInClassList(StyleSheetLoader.ButtonVariantOneUssClass, false);
                    valueField.labelElement.style.display = DisplayStyle.None;
                    break;
            }
        }

        private void OnModeChanged(ChangeEvent<Enum> evt)
        {
            // Unboxing a null value to DecoratorMode would throw, so a null new value is ignored.
            if (evt.newValue == null)
            {
                return;
            }

            ConfigureElementAccordingToModel((DecoratorMode)evt.newValue);
        }
    }
}
