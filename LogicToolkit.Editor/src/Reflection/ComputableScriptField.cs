/*
 * Builds the editor controls for a computable script: an optional toggle that turns compute off, a
 * recompute-settings enum field and a recompute-mode enum field. Script is fetched through
 * GetScript on every access. Each change handler writes to the script and then calls
 * RefreshVisibility, which shows or hides the two enum fields and keeps the stored RecomputeMode
 * string in step with what is visible.
 */
using System;
using Connectors;
using Controls;
using Localization;
using LogicToolkit.ScriptGenerator.Core;
using UnityEditor;
using UnityEngine.UIElements;

namespace Reflection
{
    class ComputableScriptField<T> : ScriptEditorPlaceholder where T : ComputableScript
    {
        EnumField recomputeSettingsField;
        EnumField recomputeModeField;

        public T Script => GetScript() as T;

        public ComputableScriptField(ScriptItem item) : base(item)
        {
            if (ShouldShowComputeToggle())
            {
                var toggle = new Toggle(L10n.Tr(StringTable.GetString539()));
                toggle.RegisterValueChangedCallback(OnDontUseComputeChanged);
                // SetValueWithoutNotify fills the toggle from the script without firing
                // OnDontUseComputeChanged during construction.
                toggle.SetValueWithoutNotify(Script.DontUseCompute);
                toggle.AddToClassList(BaseField<bool>.alignedFieldUssClassName);
                Add(toggle);
            }

            recomputeSettingsField = new EnumField(L10n.Tr(StringTable.GetString540()), Script.RecomputeModeSettings);
            recomputeSettingsField.AddToClassList(BaseField<Enum>.alignedFieldUssClassName);
            recomputeSettingsField.RegisterCallback<ChangeEvent<string>>(OnRecomputeSettingsChanged);
            Add(recomputeSettingsField);

            // A missing or unknown stored name makes Enum.Parse throw, and the field then starts
            // at Always.
            LogicToolkit.RecomputeMode mode;
            try
            {
                mode = Enum.Parse<LogicToolkit.RecomputeMode>(Script.RecomputeMode);
            }
            catch
            {
                mode = LogicToolkit.RecomputeMode.Always;
            }

            recomputeModeField = new EnumField(L10n.Tr(StringTable.GetString541()), mode);
            recomputeModeField.RegisterCallback<ChangeEvent<string>>(OnRecomputeModeChanged);
            recomputeModeField.AddToClassList(BaseField<Enum>.alignedFieldUssClassName);
            Add(recomputeModeField);

            // Runs after both enum fields exist, since it reads and styles them; it can already
            // clear Script.RecomputeMode here.
            RefreshVisibility();
        }

        void OnRecomputeSettingsChanged(ChangeEvent<string> evt)
        {
            Script.RecomputeModeSettings = (RecomputeModeSettings)recomputeSettingsField.value;
            RefreshVisibility();
        }

        protected virtual bool ShouldShowComputeToggle()
        {
            return !HasBlockingIssue();
        }

        /// <summary>
        /// True when the member cannot be computed, so the compute options stay hidden.
        /// </summary>
        protected virtual bool HasBlockingIssue()
        {
            return false;
        }

        protected virtual bool Refresh()
        {
            // Compute options show only when the toggle would be shown and compute is not turned
            // off; subclasses override HasBlockingIssue to hide everything.
            return ShouldShowComputeToggle() && !Script.DontUseCompute;
        }

        protected void RefreshVisibility()
        {
            if (Refresh())
            {
                recomputeSettingsField.style.display = DisplayStyle.Flex;
                var settings = (RecomputeModeSettings)recomputeSettingsField.value;
                // The settings value equal to the enum's default hides the mode field and clears
                // the stored mode to null.
                if (settings != default(RecomputeModeSettings))
                {
                    recomputeModeField.style.display = DisplayStyle.Flex;
                    // An existing stored mode is kept; only an empty one is filled from the mode
                    // field's current value, such as Always after a failed parse.
                    if (string.IsNullOrEmpty(Script.RecomputeMode))
                    {
                        Script.RecomputeMode = recomputeModeField.value.ToString();
                    }
                }
                else
                {
                    recomputeModeField.style.display = DisplayStyle.None;
                    Script.RecomputeMode = null;
                }
            }
            else
            {
                recomputeSettingsField.style.display = DisplayStyle.None;
                recomputeModeField.style.display = DisplayStyle.None;
                Script.RecomputeMode = null;
            }
        }

        void OnDontUseComputeChanged(ChangeEvent<bool> evt)
        {
            Script.DontUseCompute = evt.newValue;
            RefreshVisibility();
        }

        void OnRecomputeModeChanged(ChangeEvent<string> evt)
        {
            // Stores the enum member name, the form Enum.Parse reads back in the constructor.
            Script.RecomputeMode = recomputeModeField.value.ToString();
        }
    }
}
