/*
 * Editor wrapper for an output-value argument whose field holds an input-field reference.
 */
using System;

using Localization;
using LogicToolkit;

using UnityEditor;

namespace PropertyDrawers
{
    internal class OutputValueItem : ArgumentBase<OutputValueItem>
    {
        public SerializedProperty OutputProperty { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            OutputProperty = Property.FindPropertyRelative(StringTable.GetString128());
        }

        /// <summary>
        /// Replaces the stored reference with a new instance of the field type that
        /// InputFieldUtility maps the chosen type to.
        /// </summary>
        public override void SetTargetType(Type type)
        {
            var fieldType = InputFieldUtility.GetInputFieldType(type);
            OutputProperty.managedReferenceValue = Activator.CreateInstance(fieldType);
        }
    }
}
