/*
 * Editor wrapper for an input-port argument whose port member holds an OutputDataPort<T>
 * reference.
 */
using System;

using Localization;
using LogicToolkit;

using UnityEditor;

namespace PropertyDrawers
{
    internal class InputPortItem : ArgumentBase<InputPortItem>
    {
        public SerializedProperty InputProperty { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            InputProperty = Property.FindPropertyRelative(StringTable.GetString130());
        }

        /// <summary>
        /// Replaces the stored reference with a fresh port of the chosen type; for int it stores a
        /// new OutputDataPort&lt;int&gt;.
        /// </summary>
        public override void SetTargetType(Type type)
        {
            var portType = typeof(OutputDataPort<>).MakeGenericType(type);
            InputProperty.managedReferenceValue = Activator.CreateInstance(portType);
        }
    }
}
