/*
 * Draws numeric and vector constants with a lower bound from ConstantMinAttribute. CreateElement
 * picks a typed UI field from the property's type and registers the matching ClampMin overload as
 * its validator, so each entered value is raised to the minimum; unsupported types get an error
 * label.
 */
using System;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge.UIElements;
using Localization;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
    [ConstantDrawer(typeof(ConstantMinAttribute))]
    internal sealed class ConstantMinDrawer : ConstantPropertyDrawer
    {
        /// <summary>
        /// Localized once per domain load and shared by all instances.
        /// </summary>
        private static string s_InvalidTypeMessage = L10n.Tr(StringTable.GetString552());

        private ConstantMinAttribute MinAttribute
        {
            get => Attribute as ConstantMinAttribute;
        }

        /// <summary>
        /// Builds a labelled field and registers validate through the bridge so each entered value
        /// is filtered before it is kept.
        /// </summary>
        private static TField CreateField<TValue, TField>(string label, string tooltip, Func<TValue, TValue> validate) where TField : BaseField<TValue>, new()
        {
            TField field = new TField();
            field.label = label;
            field.labelElement.tooltip = tooltip;
            VisualElementBridge.RegisterValidateValue<TValue>(field, validate);
            return field;
        }

        public override VisualElement CreateElement(SerializedProperty property, string label, string tooltip)
        {
            BindableElement field = null;
            // Float and integer properties cover several widths, so the serialized type name
            // decides which field is built.
            if (property.propertyType == SerializedPropertyType.Float)
            {
                if (property.type == StringTable.GetString435())
                {
                    field = CreateField<float, FloatField>(label, tooltip, ClampMin);
                }
                else if (property.type == StringTable.GetString436())
                {
                    field = CreateField<double, DoubleField>(label, tooltip, ClampMin);
                }
            }
            else if (property.propertyType == SerializedPropertyType.Integer)
            {
                if (property.type == StringTable.GetString427())
                {
                    field = CreateField<int, IntegerField>(label, tooltip, ClampMin);
                }
                else if (property.type == StringTable.GetString432())
                {
                    field = CreateField<long, LongField>(label, tooltip, ClampMin);
                }
                else if (property.type == StringTable.GetString433())
                {
                    field = CreateField<uint, UnsignedIntegerField>(label, tooltip, ClampMin);
                }
                else if (property.type == StringTable.GetString434())
                {
                    field = CreateField<ulong, UnsignedLongField>(label, tooltip, ClampMin);
                }
            }
            else if (property.propertyType == SerializedPropertyType.Vector2)
            {
                field = CreateField<Vector2, Vector2Field>(label, tooltip, ClampMin);
            }
            else if (property.propertyType == SerializedPropertyType.Vector2Int)
            {
                field = CreateField<Vector2Int, Vector2IntField>(label, tooltip, ClampMin);
            }
            else if (property.propertyType == SerializedPropertyType.Vector3)
            {
                field = CreateField<Vector3, Vector3Field>(label, tooltip, ClampMin);
            }
            else if (property.propertyType == SerializedPropertyType.Vector3Int)
            {
                field = CreateField<Vector3Int, Vector3IntField>(label, tooltip, ClampMin);
            }
            else if (property.propertyType == SerializedPropertyType.Vector4)
            {
                field = CreateField<Vector4, Vector4Field>(label, tooltip, ClampMin);
            }

            // Only a bound field is returned; bindingPath links it to the property, and the
            // aligned class lines its label up with other inspector fields.
            if (field != null)
            {
                field.AddToClassList(BaseField<string>.alignedFieldUssClassName);
                field.bindingPath = property.propertyPath;
                return field;
            }
            return new Label(s_InvalidTypeMessage);
        }

        private float ClampMin(float value)
        {
            return Mathf.Max(MinAttribute.Min, value);
        }

        private double ClampMin(double value)
        {
            return Math.Max(MinAttribute.Min, value);
        }

        /// <summary>
        /// Integer overloads truncate Min toward zero first: Min 1.5 becomes 1, so an entered 0
        /// becomes 1 and 2 stays 2.
        /// </summary>
        private int ClampMin(int value)
        {
            return Mathf.Max((int)MinAttribute.Min, value);
        }

        private long ClampMin(long value)
        {
            return Math.Max((long)MinAttribute.Min, value);
        }

        private uint ClampMin(uint value)
        {
            return Math.Max((uint)MinAttribute.Min, value);
        }

        private ulong ClampMin(ulong value)
        {
            return Math.Max((ulong)MinAttribute.Min, value);
        }

        /// <summary>
        /// Vector overloads clamp each component separately: with Min 0, (-1, 2) becomes (0, 2).
        /// </summary>
        private Vector2 ClampMin(Vector2 value)
        {
            return new Vector2(Mathf.Max(MinAttribute.Min, value.x), Mathf.Max(MinAttribute.Min, value.y));
        }

        private Vector2Int ClampMin(Vector2Int value)
        {
            return new Vector2Int(Mathf.Max((int)MinAttribute.Min, value.x), Mathf.Max((int)MinAttribute.Min, value.y));
        }

        private Vector3 ClampMin(Vector3 value)
        {
            return new Vector3(Mathf.Max(MinAttribute.Min, value.x), Mathf.Max(MinAttribute.Min, value.y), Mathf.Max(MinAttribute.Min, value.z));
        }

        private Vector3Int ClampMin(Vector3Int value)
        {
            return new Vector3Int(Mathf.Max((int)MinAttribute.Min, value.x), Mathf.Max((int)MinAttribute.Min, value.y), Mathf.Max((int)MinAttribute.Min, value.z));
        }

        private Vector4 ClampMin(Vector4 value)
        {
            return new Vector4(Mathf.Max(MinAttribute.Min, value.x), Mathf.Max(MinAttribute.Min, value.y), Mathf.Max(MinAttribute.Min, value.z), Mathf.Max(MinAttribute.Min, value.w));
        }
    }
}
