/*
 * Draws an interpolation field in the inspector as a type picker bound to the field's serialized
 * interpolator-type property. Only Interpolator<T> types whose T matches the field's value type
 * are offered, and the none entry is hidden.
 */
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Controls
{
    sealed class InterpolatorTypeDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            var typeProp = property.FindPropertyRelative(Core.Interpolation<int>.NameofInterpolatorType);
            // fieldInfo is the field this drawer is attached to, so its declared type carries the
            // Interpolation<> argument.
            var typeType = fieldInfo.FieldType;
            // The value type is the generic argument of the field's Interpolation<> type, so the
            // choices always match it.
            var valueType = TypeUtility.FindFirstGenericTypeArgument(typeType, typeof(Core.Interpolation<>), true);
            var field = new SerializableTypeField(preferredLabel)
            {
                ShowNoneItem = false,
                BaseType = typeof(LogicToolkit.Interpolator<>).MakeGenericType(valueType)
            };
            field.BindProperty(typeProp);

            return field;
        }

    }
}
