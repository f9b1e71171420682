/*
 * Base field that exposes its input element and can take on the label, input and aligned classes
 * of an editor PropertyField. ConfigureField fills name, label, tooltip and binding path from a
 * SerializedProperty and then applies those styles. Before styles are applied, SetAligned only
 * records the flag for ApplyFieldStyles to use. After that, it toggles the aligned class at once.
 */
using LogicToolkit.UnityEditorBridge.Extensions;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public abstract class BaseFieldExt<TValueType> : BaseField<TValueType>
    {
        VisualElement m_VisualInput;
        public VisualElement VisualInput => m_VisualInput;
        
        public virtual string Label
        {
            get => label;
            set => label = value;
        }
        
        public BaseFieldExt() : this(null) { }
        
        bool m_Aligned        = true;
        bool m_StylesApplied  = false;
        
        public BaseFieldExt(string label) : base(label, null)
        {
            // Finds the input by the input class BaseField adds; the result is null if no such
            // child exists.
            m_VisualInput = this.Q(null, inputUssClassName);
        }
        
        internal bool GetAligned() => m_Aligned;
        internal void SetAligned(bool value)
        {
            if (m_Aligned == value)
                return;

            m_Aligned = value;
            if (m_StylesApplied)
            {
                EnableInClassList(alignedFieldUssClassName, m_Aligned);
            }
        }

        internal void ApplyFieldStyles()
        {
            m_StylesApplied = true;
            labelElement.AddToClassList(UnityEditor.UIElements.PropertyField.labelUssClassName);
            VisualInput.AddToClassList(UnityEditor.UIElements.PropertyField.inputUssClassName);
            EnableInClassList(alignedFieldUssClassName, m_Aligned);
            
            // Nested composite fields inside the input also get the aligned class, so their
            // sub-labels line up the same way.
            var mixedContents = VisualInput.Query<VisualElement>(null, ussClassName, BaseCompositeField<int, IntegerField, int>.ussClassName);

            mixedContents.ForEach(c => c.AddToClassList(alignedFieldUssClassName));
        }

        public void ConfigureField(string label, UnityEditor.SerializedProperty property)
        {
            // Falls back to the property's localized display name only when label is null; an
            // empty string is kept.
            label ??= property.GetLocalizedDisplayName();
            
            // Managed-reference properties are not bound by path; they still get name, label and
            // tooltip.
            if (property.propertyType != UnityEditor.SerializedPropertyType.ManagedReference)
            {
                bindingPath = property.propertyPath;
            }
                    
            name         = PropertyFieldUtility.BuildPropertyKey(property);
            Label        = label;
            labelElement.tooltip = property.tooltip;
            
            ApplyFieldStyles();
        }
    }



}
