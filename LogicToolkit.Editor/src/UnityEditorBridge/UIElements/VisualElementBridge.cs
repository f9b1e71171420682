using System;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.UnityEditorBridge.UIElements
{
    public static class VisualElementBridge
    {
        /// <summary>
        /// Sets or clears the element's :checked pseudo-state.
        /// </summary>
        public static void SetChecked(VisualElement element, bool isChecked)
        {
            if (isChecked)
                element.pseudoStates |= PseudoStates.Checked;
            else
                element.pseudoStates &= ~PseudoStates.Checked;
        }

        /// <summary>
        /// The serialized property the element is bound to: binding keeps a copy of it on the
        /// element under BaseField's serializedPropertyCopyName.
        /// </summary>
        public static bool TryGetBoundProperty(VisualElement element, out SerializedProperty property)
        {
            property = element.GetProperty(BaseField<object>.serializedPropertyCopyName) as SerializedProperty;
            return property != null;
        }

        /// <summary>
        /// Each new value of the field is passed through validateValue before it is set.
        /// </summary>
        public static void RegisterValidateValue<T>(BaseField<T> field, Func<T, T> validateValue)
        {
            field.onValidateValue += validateValue;
        }
    }
}
