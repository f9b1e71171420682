/*
 * Defines the base type for drawers that build the editor element for a constant field marked with
 * a ConstantPropertyAttribute. DrawerList creates each subclass through its parameterless
 * constructor, then fills the three internal fields, so their values are not yet set inside a
 * subclass constructor.
 */
using System.Reflection;
using UnityEditor;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    public abstract class ConstantPropertyDrawer
    {
        /// <summary>
        /// Field of the enclosing property whose attributes chose this drawer; exposed to
        /// subclasses read-only through ParentFieldInfo.
        /// </summary>
        internal FieldInfo ParentFieldData;
        internal FieldInfo FieldData;
        internal ConstantPropertyAttribute AttributeData;

        /// <summary>
        /// Returns the element that edits the value property; implementations in this document
        /// return a Label with an error message when the property type is unsupported.
        /// </summary>
        public abstract VisualElement CreateElement(SerializedProperty property, string label, string tooltip);

        protected FieldInfo ParentFieldInfo
        {
            get => ParentFieldData;
        }

        protected FieldInfo FieldInfo
        {
            get => FieldData;
        }

        protected ConstantPropertyAttribute Attribute
        {
            get => AttributeData;
        }

        /// <summary>
        /// A parameterless constructor is required because DrawerList instantiates drawers with
        /// Activator.CreateInstance.
        /// </summary>
        protected ConstantPropertyDrawer()
        {
        }
    }
}
