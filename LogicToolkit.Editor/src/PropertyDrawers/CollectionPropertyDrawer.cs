/*
 * Builds the inspector UI for a field. When the field's declared type is a supported collection,
 * it returns a reorderable PortListView with animated reordering that is bound to the property and
 * named by a key built from it. Any other field falls back to an ordinary property field.
 */
using LogicToolkit.Editors;
using Metadata;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    internal class CollectionPropertyDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            if (Core.SerializableTypes.IsSupportedCollection(fieldInfo.FieldType) == false)
            {
                return PropertyFieldUtility.CreatePropertyField(property, true, null);
            }

            var list = new Metadata.PortListView();
            list.PickerText = preferredLabel;
            list.reorderable = true;
            list.reorderMode = ListViewReorderMode.Animated;

            list.Bind(property);
            list.name = PropertyFieldUtility.BuildPropertyKey(property);
            list.AddToClassList(Metadata.PortListView.ElementLabel);

            return list;
        }
    }
}
