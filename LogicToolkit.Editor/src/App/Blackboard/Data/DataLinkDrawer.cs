/*
 * Pooled editor over one serialized data-link entry. Initialize looks up five child properties by
 * the relative paths that BlackboardDataLinkReference supplies, and the typed accessors read and
 * write through them. The link id goes through a SerializedUniqueId wrapper rather than a raw
 * property.
 */
using LogicToolkit;
using Metadata;
using UnityEditor;

namespace App.Blackboard.Data
{
    internal class DataLinkDrawer : PooledPropertyEditor<DataLinkDrawer>
    {
        private SerializedUniqueId linkReference;

        public SerializedUniqueId LinkReference => linkReference;
        public SerializedProperty NameProperty { get; private set; }
        public SerializedProperty IdProperty { get; private set; }
        public SerializedProperty ValueProperty { get; private set; }
        public SerializedProperty SourceProperty { get; private set; }

        /// <summary>
        /// LinkId and Name act directly on serialized data and depend on Initialize having filled
        /// the fields; before that they are null and access throws.
        /// </summary>
        public UniqueId LinkId { get => linkReference.GetValue(); set => linkReference.SetValue(value); }
        public string Name { get => NameProperty.stringValue; set => NameProperty.stringValue = value; }

        protected override void Initialize()
        {
            linkReference = new SerializedUniqueId(Property.FindPropertyRelative(BlackboardDataLinkReference.LinkPath()));
            NameProperty = Property.FindPropertyRelative(BlackboardDataLinkReference.NamePath());
            IdProperty = Property.FindPropertyRelative(BlackboardDataLinkReference.IdPath());
            ValueProperty = Property.FindPropertyRelative(BlackboardDataLinkReference.ValuePath());
            SourceProperty = Property.FindPropertyRelative(BlackboardDataLinkReference.SourcePath());
        }
    }
}
