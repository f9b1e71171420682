/*
 * Wraps the serialized property of a managed-reference graph object, exposing its name as a
 * string. It keeps an InstanceReference that pairs the owning Unity object's instance id with this
 * reference's Id. The target is rebuilt in Initialize and whenever OnReferenceChanged runs.
 */
using Metadata;

using UnityEditor;

namespace Reflection
{
    internal class NameEditor : ManagedReferenceEditor<NameEditor>, IComponentSource
    {
        InstanceReference m_Target;

        public SerializedProperty NameProperty { get; private set; }

        public string Name
        {
            get => NameProperty.stringValue;
            set
            {
                NameProperty.stringValue = value;
            }
        }

        /// <summary>
        /// AsSelf, AsEditable and the IComponentSource accessor all return this same instance.
        /// </summary>
        public NameEditor AsSelf => this;

        NameEditor IComponentSource.GetGraphObject() => AsSelf;

        public NameEditor AsEditable => this;

        public InstanceReference Target => m_Target;

        protected override void Initialize()
        {
            base.Initialize();
            NameProperty = Property.FindPropertyRelative(Internal.NodeGraphData.DefaultGraphName);
            UpdateTarget();
        }

        protected override void OnReferenceChanged()
        {
            UpdateTarget();
        }

        void UpdateTarget()
        {
            // Reading targetObject requires the property to belong to a serialized object with a
            // target.
            m_Target = new InstanceReference(Property.serializedObject.targetObject.GetInstanceID(), Id);
        }
    }
}
