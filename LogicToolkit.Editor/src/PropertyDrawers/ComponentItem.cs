/*
 * Wraps the serialized property of a managed-reference NodeComponent for editor code. It exposes
 * the component's active and linked flags as bool accessors that read and write the child
 * SerializedProperty objects directly. Those child properties are looked up in Initialize, so the
 * flag accessors work only after it has run.
 */
using LogicToolkit;
using Metadata;

using UnityEditor;

namespace PropertyDrawers
{
    internal sealed class ComponentItem : ManagedReferenceEditor<ComponentItem>
    {
        public SerializedProperty ActiveProperty { get; private set; }

        public SerializedProperty LinkedProperty { get; private set; }

        public bool IsActive
        {
            get => ActiveProperty.boolValue;
            set => ActiveProperty.boolValue = value;
        }

        public bool IsLinked
        {
            get => LinkedProperty.boolValue;
            set => LinkedProperty.boolValue = value;
        }

        public NodeComponent Component
        {
            get => Reference as NodeComponent;
            set => Reference = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Both child properties are found through binding paths supplied by NodeComponentData.
            ActiveProperty = Property.FindPropertyRelative(Internal.NodeComponentData.GetEnabledBindingPath());
            LinkedProperty = Property.FindPropertyRelative(Internal.NodeComponentData.GetDefaultBindingPath());
        }
    }
}
