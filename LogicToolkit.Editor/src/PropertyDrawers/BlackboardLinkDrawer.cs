/*
 * Pooled editor over a serialized function definition. Initialize finds the name, id and
 * parameters children by the keys that Internal.FunctionDefinition returns, and the typed
 * accessors read and write through them.
 */
using LogicToolkit;
using Metadata;
using UnityEditor;

namespace PropertyDrawers
{
    internal class BlackboardLinkDrawer : PooledPropertyEditor<BlackboardLinkDrawer>
    {
        private SerializedUniqueId linkReference;

        public SerializedProperty NameProperty { get; private set; }
        public SerializedUniqueId LinkReference => linkReference;
        public string Name { get => NameProperty.stringValue; set => NameProperty.stringValue = value; }
        /// <summary>
        /// Name and LinkId work only after Initialize has set NameProperty and linkReference.
        /// </summary>
        public UniqueId LinkId { get => linkReference.GetValue(); set => linkReference.SetValue(value); }
        public SerializedProperty SourceProperty { get; private set; }

        protected override void Initialize()
        {
            NameProperty = Property.FindPropertyRelative(Internal.FunctionDefinition.GetNameKey());
            linkReference = new SerializedUniqueId(Property.FindPropertyRelative(Internal.FunctionDefinition.GetIdKey()));
            // SourceProperty points at the parameters child, not a separate source field.
            SourceProperty = Property.FindPropertyRelative(Internal.FunctionDefinition.GetParametersKey());
        }
    }
}
