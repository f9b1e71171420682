/*
 * Wraps the serialized property of a managed-reference Node and exposes five child properties: a
 * string, an integer rect, two bools and a second string. Initialize looks them up. LoadFrom then
 * copies a NodeRecord into them, replacing the Node reference first and then writing each stored
 * value.
 */
using LogicToolkit;
using Metadata;

using UnityEditor;

namespace PropertyDrawers
{
    internal sealed class NodeItem : ManagedReferenceEditor<NodeItem>
    {
        public SerializedProperty NameProperty { get; private set; }

        public SerializedProperty BoundsProperty { get; private set; }

        public SerializedProperty PinnedProperty { get; private set; }

        public SerializedProperty HiddenProperty { get; private set; }

        public SerializedProperty NoteProperty { get; private set; }

        public Node Node
        {
            get => Reference as Node;
            set => Reference = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Each child property is found by a key from NodeRecord; the property names here do
            // not follow the key names.
            NameProperty = Property.FindPropertyRelative(Internal.NodeRecord.TitleKey());
            BoundsProperty = Property.FindPropertyRelative(Internal.NodeRecord.DescriptionKey());
            PinnedProperty = Property.FindPropertyRelative(Internal.NodeRecord.CommentKey());
            HiddenProperty = Property.FindPropertyRelative(Internal.NodeRecord.CategoryKey());
            NoteProperty = Property.FindPropertyRelative(Internal.NodeRecord.ColorKey());
        }

        /// <summary>
        /// Requires Initialize to have run, because every write after the Node reference goes
        /// through the child properties it looked up.
        /// </summary>
        public void LoadFrom(Internal.NodeRecord data)
        {
            Node = data.GetManagedReference();
            NameProperty.stringValue = data.Name();
            // The position is stored as an integer rect, so it goes through rectIntValue.
            BoundsProperty.rectIntValue = data.Position();
            PinnedProperty.boolValue = data.CommentPin();
            HiddenProperty.boolValue = data.ShowComment();
            NoteProperty.stringValue = data.Comment();
        }
    }
}
