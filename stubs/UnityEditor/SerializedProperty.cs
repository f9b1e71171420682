// Stand-in for Unity's UnityEditor.SerializedProperty: a cursor on one property of a
// SerializedObject, named by its path ("a.b.Array.data[2]"). Values are read from and written to the
// live target object; iteration walks the serialized fields depth-first as Unity does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class SerializedProperty : IDisposable
    {
        readonly SerializedObject m_SerializedObject;
        PropertyNode m_Node;
        bool m_AtEnd;

        internal SerializedProperty(SerializedObject serializedObject, PropertyNode node)
        {
            m_SerializedObject = serializedObject;
            m_Node = node;
        }

        internal PropertyNode Node => m_Node;

        /// <summary>The field this property stands for (null for array elements, sizes and the root).</summary>
        internal FieldInfo FieldInfo => m_Node?.Field;

        /// <summary>The declared type of the value this property holds.</summary>
        internal Type DeclaredType => m_Node?.DeclaredType;

        public SerializedObject serializedObject => m_SerializedObject;

        public string propertyPath => m_AtEnd || m_Node == null ? string.Empty : m_Node.Path;

        public string name => m_Node == null ? string.Empty : m_Node.Kind == NodeKind.Root ? "Base" : m_Node.Name;

        public string displayName
        {
            get
            {
                if (m_Node == null) return string.Empty;
                if (m_Node.Kind == NodeKind.Element) return "Element " + m_Node.Index.ToString(CultureInfo.InvariantCulture);
                if (m_Node.Kind == NodeKind.Script) return "Script";
                if (m_Node.Field != null)
                {
                    var inspectorName = m_Node.Field.GetCustomAttribute<InspectorNameAttribute>();
                    if (inspectorName != null) return inspectorName.displayName;
                }
                return ObjectNames.NicifyVariableName(name);
            }
        }

        public string tooltip
        {
            get
            {
                var fieldInfo = m_Node?.Field;
                if (fieldInfo == null) return string.Empty;
                foreach (var attribute in fieldInfo.GetCustomAttributes(true))
                {
                    var attributeType = attribute.GetType();
                    if (attributeType.Name != "TooltipAttribute") continue;
                    var member = attributeType.GetField("tooltip");
                    if (member != null) return member.GetValue(attribute) as string ?? string.Empty;
                    var prop = attributeType.GetProperty("tooltip");
                    if (prop != null) return prop.GetValue(attribute) as string ?? string.Empty;
                }
                return string.Empty;
            }
        }

        public int depth => m_Node?.Depth ?? -1;

        /// <summary>
        /// Always true in this stub; Unity returns false when the target object cannot be edited.
        /// </summary>
        public bool editable => true;

        /// <summary>
        /// Always false here, even when several targets are edited, because values are read from
        /// the first target only; Unity returns true when the targets' values differ.
        /// </summary>
        public bool hasMultipleDifferentValues => false;

        /// <summary>Only prefab instances override values; there are none here.</summary>
        public bool prefabOverride
        {
            get => false;
            set { }
        }

        /// <summary>
        /// Always false in this stub; Unity returns true for a property of a prefab instance.
        /// </summary>
        public bool isInstantiatedPrefab => false;

        public bool isValid => m_Node != null && !m_AtEnd && (m_Node.Kind == NodeKind.Root || PropertyNode.Resolve(m_SerializedObject.Root, m_Node.Path) != null);

        public SerializedPropertyType propertyType
        {
            get
            {
                if (m_Node == null) return SerializedPropertyType.Generic;
                switch (m_Node.Kind)
                {
                    case NodeKind.Root:
                    case NodeKind.ArrayPseudo: return SerializedPropertyType.Generic;
                    case NodeKind.Script: return SerializedPropertyType.ObjectReference;
                    case NodeKind.ArraySize: return SerializedPropertyType.ArraySize;
                }
                if (m_Node.IsArray) return SerializedPropertyType.Generic;
                return SerializedPropertyTypes.Of(m_Node.DeclaredType, m_Node.IsReference);
            }
        }

        public SerializedPropertyNumericType numericType
        {
            get
            {
                var type = m_Node?.Kind == NodeKind.ArraySize ? typeof(int) : m_Node?.DeclaredType;
                if (type != null && type.IsEnum) type = Enum.GetUnderlyingType(type);
                if (type == typeof(byte)) return SerializedPropertyNumericType.UInt8;
                if (type == typeof(sbyte)) return SerializedPropertyNumericType.Int8;
                if (type == typeof(ushort)) return SerializedPropertyNumericType.UInt16;
                if (type == typeof(short)) return SerializedPropertyNumericType.Int16;
                if (type == typeof(uint)) return SerializedPropertyNumericType.UInt32;
                if (type == typeof(int)) return SerializedPropertyNumericType.Int32;
                if (type == typeof(ulong)) return SerializedPropertyNumericType.UInt64;
                if (type == typeof(long)) return SerializedPropertyNumericType.Int64;
                if (type == typeof(float)) return SerializedPropertyNumericType.Float;
                if (type == typeof(double)) return SerializedPropertyNumericType.Double;
                return SerializedPropertyNumericType.Unknown;
            }
        }

        public string type
        {
            get
            {
                if (m_Node == null) return string.Empty;
                switch (m_Node.Kind)
                {
                    case NodeKind.Root: return m_Node.DeclaredType.Name;
                    case NodeKind.Script: return "PPtr<MonoScript>";
                    case NodeKind.ArraySize: return "int";
                    case NodeKind.ArrayPseudo: return "Array";
                }
                if (m_Node.IsArray) return "vector";
                if (m_Node.IsReference)
                {
                    var value = m_Node.GetValue();
                    return "managedReference<" + (value != null ? value.GetType().Name : string.Empty) + ">";
                }
                return SerializedPropertyTypes.TypeName(m_Node.DeclaredType);
            }
        }

        public string arrayElementType => m_Node != null && m_Node.IsArray ? SerializedPropertyTypes.TypeName(m_Node.ElementType) : string.Empty;

        public bool isArray => m_Node != null && m_Node.IsArray;

        public bool hasChildren
        {
            get
            {
                if (m_Node == null) return false;
                if (m_Node.Kind == NodeKind.Root) return true;
                if (m_Node.IsArray) return true;
                var kind = propertyType;
                if (kind != SerializedPropertyType.Generic && kind != SerializedPropertyType.ManagedReference) return false;
                return m_Node.Children().Count > 0;
            }
        }

        public bool hasVisibleChildren
        {
            get
            {
                if (!hasChildren) return false;
                if (m_Node.IsArray) return true;
                foreach (var child in m_Node.Children())
                    if (child.Visible) return true;
                return false;
            }
        }

        static readonly Dictionary<(int, string), bool> s_Expanded = new Dictionary<(int, string), bool>();

        public bool isExpanded
        {
            get
            {
                var target = m_SerializedObject.targetObject;
                return target != null && s_Expanded.TryGetValue((target.GetInstanceID(), propertyPath), out var value) && value;
            }
            set
            {
                var target = m_SerializedObject.targetObject;
                if (target != null) s_Expanded[(target.GetInstanceID(), propertyPath)] = value;
            }
        }

        internal static void MoveExpandedState(SerializedProperty arrayProperty, int from, int to)
        {
            var target = arrayProperty.m_SerializedObject.targetObject;
            if (target == null) return;
            string Path(int i) => arrayProperty.propertyPath + ".Array.data[" + i.ToString(CultureInfo.InvariantCulture) + "]";
            s_Expanded.TryGetValue((target.GetInstanceID(), Path(from)), out var moved);
            if (from < to) for (int i = from; i < to; i++) { s_Expanded.TryGetValue((target.GetInstanceID(), Path(i + 1)), out var v); s_Expanded[(target.GetInstanceID(), Path(i))] = v; }
            else for (int i = from; i > to; i--) { s_Expanded.TryGetValue((target.GetInstanceID(), Path(i - 1)), out var v); s_Expanded[(target.GetInstanceID(), Path(i))] = v; }
            s_Expanded[(target.GetInstanceID(), Path(to))] = moved;
        }

        // ---- values -------------------------------------------------------------------------

        object RawValue => m_Node?.GetValue();

        void Write(object value)
        {
            if (m_Node == null) return;
            m_SerializedObject.BeforeChange();
            m_Node.SetValue(value);
        }

        long GetLong()
        {
            var value = RawValue;
            if (value == null) return 0;
            if (value is Enum) return Convert.ToInt64(Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (value is ulong u) return unchecked((long)u);
            if (value is IConvertible) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return 0;
        }

        void SetNumber(object number)
        {
            var target = m_Node?.Kind == NodeKind.ArraySize ? typeof(int) : m_Node?.DeclaredType;
            if (target == null) return;
            if (target.IsEnum)
            {
                Write(Enum.ToObject(target, number));
                return;
            }
            if (target.IsPrimitive)
            {
                object converted;
                try { converted = Convert.ChangeType(number, target, CultureInfo.InvariantCulture); }
                catch (OverflowException) { converted = unchecked(Convert.ChangeType(Convert.ToDecimal(number, CultureInfo.InvariantCulture), target, CultureInfo.InvariantCulture)); }
                Write(converted);
            }
        }

        public int intValue { get => unchecked((int)GetLong()); set => SetNumber(value); }
        public long longValue { get => GetLong(); set => SetNumber(value); }
        public uint uintValue { get => unchecked((uint)GetLong()); set => SetNumber(value); }
        public ulong ulongValue
        {
            get => RawValue is ulong u ? u : unchecked((ulong)GetLong());
            set => SetNumber(value);
        }

        public float floatValue
        {
            get => RawValue is IConvertible c && !(RawValue is string) ? Convert.ToSingle(c, CultureInfo.InvariantCulture) : 0f;
            set => SetNumber(value);
        }

        public double doubleValue
        {
            get => RawValue is IConvertible c && !(RawValue is string) ? Convert.ToDouble(c, CultureInfo.InvariantCulture) : 0d;
            set => SetNumber(value);
        }

        public bool boolValue { get => RawValue is bool b && b; set => Write(value); }

        public string stringValue
        {
            get
            {
                var value = RawValue;
                if (value is string s) return s;
                if (value is char c) return c.ToString();
                return string.Empty;
            }
            set
            {
                if (m_Node?.DeclaredType == typeof(char)) Write(string.IsNullOrEmpty(value) ? '\0' : value[0]);
                else Write(value ?? string.Empty);
            }
        }

        public Color colorValue { get => RawValue is Color c ? c : default; set => Write(value); }
        public Vector2 vector2Value { get => RawValue is Vector2 v ? v : default; set => Write(value); }
        public Vector3 vector3Value { get => RawValue is Vector3 v ? v : default; set => Write(value); }
        public Vector4 vector4Value { get => RawValue is Vector4 v ? v : default; set => Write(value); }
        public Vector2Int vector2IntValue { get => RawValue is Vector2Int v ? v : default; set => Write(value); }
        public Vector3Int vector3IntValue { get => RawValue is Vector3Int v ? v : default; set => Write(value); }
        public Quaternion quaternionValue { get => RawValue is Quaternion v ? v : default; set => Write(value); }
        public Rect rectValue { get => RawValue is Rect v ? v : default; set => Write(value); }
        public RectInt rectIntValue { get => RawValue is RectInt v ? v : default; set => Write(value); }
        public Bounds boundsValue { get => RawValue is Bounds v ? v : default; set => Write(value); }
        public BoundsInt boundsIntValue { get => RawValue is BoundsInt v ? v : default; set => Write(value); }
        public Hash128 hash128Value { get => RawValue is Hash128 v ? v : default; set => Write(value); }
        public AnimationCurve animationCurveValue { get => RawValue as AnimationCurve; set => Write(value); }
        public Gradient gradientValue { get => RawValue as Gradient; set => Write(value); }

        public int enumValueIndex
        {
            get
            {
                var type = m_Node?.DeclaredType;
                if (type == null || !type.IsEnum) return -1;
                var values = Enum.GetValues(type);
                var current = RawValue;
                for (int i = 0; i < values.Length; i++)
                    if (Equals(values.GetValue(i), current)) return i;
                return -1;
            }
            set
            {
                var type = m_Node?.DeclaredType;
                if (type == null || !type.IsEnum) return;
                var values = Enum.GetValues(type);
                if (value < 0 || value >= values.Length) return;
                Write(values.GetValue(value));
            }
        }

        public int enumValueFlag { get => intValue; set => intValue = value; }

        public string[] enumNames => m_Node?.DeclaredType != null && m_Node.DeclaredType.IsEnum ? Enum.GetNames(m_Node.DeclaredType) : Array.Empty<string>();

        public string[] enumDisplayNames
        {
            get
            {
                var names = enumNames;
                var result = new string[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    var enumField = m_Node.DeclaredType.GetField(names[i]);
                    var inspectorName = enumField?.GetCustomAttribute<InspectorNameAttribute>();
                    result[i] = inspectorName != null ? inspectorName.displayName : ObjectNames.NicifyVariableName(names[i]);
                }
                return result;
            }
        }

        public Object objectReferenceValue
        {
            get => RawValue as Object;
            set
            {
                if (m_Node == null || m_Node.Kind == NodeKind.Script) return;
                if (value != null && !m_Node.DeclaredType.IsInstanceOfType(value)) return;
                Write(value);
            }
        }

        public int objectReferenceInstanceIDValue
        {
            get { var obj = objectReferenceValue; return obj != null ? obj.GetInstanceID() : 0; }
            set => objectReferenceValue = value == 0 ? null : EditorUtility.InstanceIDToObject(value);
        }

        public object managedReferenceValue
        {
            get => m_Node != null && m_Node.IsReference ? RawValue : null;
            set
            {
                if (m_Node == null || !m_Node.IsReference) return;
                if (value != null && (value is Object || !m_Node.DeclaredType.IsInstanceOfType(value)))
                    throw new InvalidOperationException("Cannot assign a value of type " + value.GetType() + " to a managed reference of type " + m_Node.DeclaredType);
                Write(value);
            }
        }

        public long managedReferenceId
        {
            get => m_Node != null && m_Node.IsReference ? EngineBridge.GetManagedReferenceId(m_SerializedObject.targetObject, RawValue) : EngineBridge.RefIdNull;
            set
            {
                if (m_Node == null || !m_Node.IsReference) return;
                if (value == EngineBridge.RefIdNull) { Write(null); return; }
                // Setting an id makes the property refer to the host's managed reference with that id.
                var existing = EngineBridge.GetManagedReference(m_SerializedObject.targetObject, value);
                if (existing != null) Write(existing);
            }
        }

        public string managedReferenceFullTypename
        {
            get
            {
                var value = managedReferenceValue;
                return value == null ? string.Empty : SerializedPropertyTypes.FullTypename(value.GetType());
            }
        }

        public string managedReferenceFieldTypename =>
            m_Node != null && m_Node.IsReference ? SerializedPropertyTypes.FullTypename(m_Node.DeclaredType) : string.Empty;

        public object boxedValue
        {
            get
            {
                if (m_Node == null) return null;
                if (m_Node.IsReference) return RawValue;
                var value = RawValue;
                return value is Object || value is string || value == null || value.GetType().IsPrimitive || value.GetType().IsEnum ? value : EngineBridge.CloneValue(value);
            }
            set
            {
                if (m_Node == null) return;
                Write(value is Object || value is string || value == null || m_Node.IsReference ? value : EngineBridge.CloneValue(value));
            }
        }

        // ---- arrays -------------------------------------------------------------------------

        public int arraySize
        {
            get => m_Node != null && (m_Node.IsArray || m_Node.Kind == NodeKind.ArrayPseudo) ? m_Node.ArraySize : 0;
            set
            {
                if (m_Node == null || !(m_Node.IsArray || m_Node.Kind == NodeKind.ArrayPseudo)) return;
                m_SerializedObject.BeforeChange();
                m_Node.Resize(value);
            }
        }

        /// <summary>
        /// Unity gives the smallest size among all targets when several objects are edited; here it
        /// is always the first target's size.
        /// </summary>
        public int minArraySize => arraySize;

        public SerializedProperty GetArrayElementAtIndex(int index)
        {
            if (m_Node == null || !m_Node.IsArray) return null;
            var element = m_Node.ElementAt(index);
            if (element == null) throw new IndexOutOfRangeException("Index " + index + " is out of range of the array " + propertyPath);
            return new SerializedProperty(m_SerializedObject, element);
        }

        public void InsertArrayElementAtIndex(int index)
        {
            if (m_Node == null || !m_Node.IsArray) return;
            m_SerializedObject.BeforeChange();
            m_Node.InsertAt(index);
        }

        public void DeleteArrayElementAtIndex(int index)
        {
            if (m_Node == null || !m_Node.IsArray) return;
            m_SerializedObject.BeforeChange();
            m_Node.DeleteAt(index);
        }

        public bool MoveArrayElement(int srcIndex, int dstIndex)
        {
            if (m_Node == null || !m_Node.IsArray) return false;
            m_SerializedObject.BeforeChange();
            return m_Node.Move(srcIndex, dstIndex);
        }

        public void ClearArray() => arraySize = 0;

        // ---- navigation ---------------------------------------------------------------------

        public SerializedProperty FindPropertyRelative(string relativePropertyPath)
        {
            if (m_Node == null || string.IsNullOrEmpty(relativePropertyPath)) return null;
            var node = m_Node.Relative(relativePropertyPath);
            return node == null ? null : new SerializedProperty(m_SerializedObject, node);
        }

        public SerializedProperty Copy() => new SerializedProperty(m_SerializedObject, m_Node) { m_AtEnd = m_AtEnd };

        public bool Next(bool enterChildren)
        {
            if (m_Node == null || m_AtEnd) return false;
            var next = m_Node.Next(enterChildren);
            if (next == null) { m_AtEnd = true; return false; }
            m_Node = next;
            return true;
        }

        public bool NextVisible(bool enterChildren)
        {
            if (m_Node == null || m_AtEnd) return false;
            var next = m_Node.NextVisible(enterChildren);
            if (next == null) { m_AtEnd = true; return false; }
            m_Node = next;
            return true;
        }

        public void Reset()
        {
            m_Node = m_SerializedObject.Root;
            m_AtEnd = false;
        }

        public SerializedProperty GetEndProperty() => GetEndProperty(false);

        /// <param name="enterChildren">true: count hidden properties too when looking for the end.</param>
        public SerializedProperty GetEndProperty(bool enterChildren)
        {
            var includeInvisible = enterChildren;
            if (m_Node == null) return new SerializedProperty(m_SerializedObject, null);
            var next = includeInvisible ? m_Node.NextSkippingChildren() : NextVisibleSkippingChildren(m_Node);
            return new SerializedProperty(m_SerializedObject, next);
        }

        static PropertyNode NextVisibleSkippingChildren(PropertyNode node)
        {
            var next = node.NextSkippingChildren();
            while (next != null && !next.Visible)
                next = next.Next(next.Kind == NodeKind.ArrayPseudo);
            return next;
        }

        public int CountInProperty()
        {
            var count = 0;
            var end = GetEndProperty(true);
            var it = Copy();
            do
            {
                if (EqualContents(it, end)) break;
                count++;
            } while (it.Next(true));
            return count;
        }

        public static bool EqualContents(SerializedProperty x, SerializedProperty y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            var xEnd = x.m_Node == null || x.m_AtEnd;
            var yEnd = y.m_Node == null || y.m_AtEnd;
            if (xEnd || yEnd) return xEnd && yEnd;
            return x.m_SerializedObject.targetObject == y.m_SerializedObject.targetObject && x.m_Node.Path == y.m_Node.Path;
        }

        /// <summary>
        /// Values are compared with object.Equals, so two separate class or array instances with
        /// equal fields count as different unless their type overrides Equals; Unity compares the
        /// serialized data instead.
        /// </summary>
        public static bool DataEquals(SerializedProperty x, SerializedProperty y) =>
            x != null && y != null && Equals(x.RawValue, y.RawValue);

        public void Dispose() { }

        public override string ToString() => propertyPath;
    }

    internal static class SerializedPropertyTypes
    {
        public static SerializedPropertyType Of(Type type, bool isReference)
        {
            if (isReference) return SerializedPropertyType.ManagedReference;
            if (type == null) return SerializedPropertyType.Generic;
            if (type == typeof(bool)) return SerializedPropertyType.Boolean;
            if (type == typeof(char)) return SerializedPropertyType.Character;
            if (type == typeof(float) || type == typeof(double)) return SerializedPropertyType.Float;
            if (type.IsEnum) return SerializedPropertyType.Enum;
            if (type.IsPrimitive) return SerializedPropertyType.Integer;
            if (type == typeof(string)) return SerializedPropertyType.String;
            if (typeof(Object).IsAssignableFrom(type)) return SerializedPropertyType.ObjectReference;
            if (type == typeof(Color)) return SerializedPropertyType.Color;
            if (type == typeof(LayerMask)) return SerializedPropertyType.LayerMask;
            if (type == typeof(RenderingLayerMask)) return SerializedPropertyType.RenderingLayerMask;
            if (type == typeof(Vector2)) return SerializedPropertyType.Vector2;
            if (type == typeof(Vector3)) return SerializedPropertyType.Vector3;
            if (type == typeof(Vector4)) return SerializedPropertyType.Vector4;
            if (type == typeof(Vector2Int)) return SerializedPropertyType.Vector2Int;
            if (type == typeof(Vector3Int)) return SerializedPropertyType.Vector3Int;
            if (type == typeof(Rect)) return SerializedPropertyType.Rect;
            if (type == typeof(RectInt)) return SerializedPropertyType.RectInt;
            if (type == typeof(Bounds)) return SerializedPropertyType.Bounds;
            if (type == typeof(BoundsInt)) return SerializedPropertyType.BoundsInt;
            if (type == typeof(Quaternion)) return SerializedPropertyType.Quaternion;
            if (type == typeof(AnimationCurve)) return SerializedPropertyType.AnimationCurve;
            if (type == typeof(Gradient)) return SerializedPropertyType.Gradient;
            if (type == typeof(Hash128)) return SerializedPropertyType.Hash128;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ExposedReference<>)) return SerializedPropertyType.ExposedReference;
            return SerializedPropertyType.Generic;
        }

        public static string TypeName(Type type)
        {
            if (type == null) return string.Empty;
            if (type == typeof(int)) return "int";
            if (type == typeof(uint)) return "uint";
            if (type == typeof(long)) return "long";
            if (type == typeof(ulong)) return "ulong";
            if (type == typeof(short)) return "short";
            if (type == typeof(ushort)) return "ushort";
            if (type == typeof(sbyte)) return "SInt8";
            if (type == typeof(byte)) return "UInt8";
            if (type == typeof(float)) return "float";
            if (type == typeof(double)) return "double";
            if (type == typeof(bool)) return "bool";
            if (type == typeof(char)) return "char";
            if (type == typeof(string)) return "string";
            if (type.IsEnum) return "Enum";
            if (typeof(Object).IsAssignableFrom(type)) return "PPtr<$" + type.Name + ">";
            if (EngineBridge.IsArrayType(type)) return "vector";
            var name = type.Name;
            var tick = name.IndexOf('`');
            return tick >= 0 ? name.Substring(0, tick) : name;
        }

        /// <summary>Unity's managed-reference type name: "Assembly Namespace.Outer/Inner".</summary>
        public static string FullTypename(Type type)
        {
            if (type == null) return string.Empty;
            return type.Assembly.GetName().Name + " " + (type.FullName ?? type.Name).Replace('+', '/');
        }
    }
}
