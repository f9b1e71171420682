/*
 * Draws every ComponentConstantContainer<> field, including derived types, with a
 * ComponentConstantElement. It takes the component type from the field's generic argument.
 */
using ComponentTypes;
using LogicToolkit;
using Reflection;
using UnityEditor;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    [CustomPropertyDrawer(typeof(ComponentConstantContainer<>), true)]
    internal class ComponentConstantContainerDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            var type = fieldInfo.FieldType;
            // For an array or list field, fieldInfo describes the collection, so the element type
            // is read first and then searched for the generic argument.
            if (Core.SerializableTypes.IsSupportedCollection(type))
            {
                type = TypeUtility.GetArrayOrListElementType(type);
            }

            // For example, a List<ComponentConstantContainer<Rigidbody>> field gives Rigidbody,
            // which then limits the picker and the drag checks.
            var componentType = TypeUtility.FindFirstGenericTypeArgument(type, typeof(ComponentConstantContainer<>), true);
            return new ComponentConstantElement(property, componentType, preferredLabel);
        }
    }
}
