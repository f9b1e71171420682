/*
 * Managed-reference editor for a blackboard variable that exposes the referenced object as a
 * Variable, along with its serialized name field. The static helpers read the name from any
 * property holding such an entry without needing an editor instance.
 */
using LogicToolkit;
using Metadata;
using UnityEditor;

namespace App.Blackboard.Data
{
    internal sealed class VariableDrawer : ManagedReferenceEditor<VariableDrawer>
    {
        public SerializedProperty NameProperty { get; private set; }

        /// <summary>
        /// The as cast yields null when the reference holds an object that is not a Variable.
        /// </summary>
        public Variable Variable { get => Reference as Variable; set => Reference = value; }

        public string Name { get => NameProperty.stringValue; set => NameProperty.stringValue = value; }

        protected override void Initialize()
        {
            // Base setup runs first, then the name child is looked up on Property.
            base.Initialize();
            NameProperty = FindNameProperty(Property);
        }

        public static SerializedProperty FindNameProperty(SerializedProperty property)
        {
            return property.FindPropertyRelative(Internal.BlackboardEntry.GetNameFieldName());
        }

        public static string GetName(SerializedProperty property)
        {
            return FindNameProperty(property).stringValue;
        }
    }
}
