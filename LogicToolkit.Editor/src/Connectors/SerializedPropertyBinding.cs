/*
 * Binds a Unity SerializedProperty to a value of type T in both directions. ReadValue switches on
 * the property's serialized kind and, only when T is exactly the matching CLR type, reads the
 * typed accessor and reinterprets it as T with UnsafeUtility.As; in every other case it keeps the
 * current Value(). WriteToProperty does the reverse and then applies the modifications on the
 * owning serialized object. Integer properties and properties bound to a concrete enum type go
 * through readUnderlyingValue/writeUnderlyingValue, keyed on the property's numericType.
 * Properties bound as System.Enum itself go through getEnumValue/writeEnumValue, using the field
 * type captured in the constructor.
 */
using System;
using Controls;
using Unity.Collections.LowLevel.Unsafe;
using UnityEditor;
using UnityEngine;

namespace Connectors
{
	/// <summary>
	/// Built-in binding class for serialized properties. (Read/write)
	/// </summary>
	/// <typeparam name="T">System type (can be <see cref="Enum"/> or existing numeric specific enum type).</typeparam>
	internal class SerializedPropertyBinding<T> : SerializedPropertyBinder<T>, ISerializedObjectHost
	{
		/// <summary>
		/// Cached so the read, write and constructor paths can test whether T is the abstract
		/// System.Enum. That case means the concrete enum type is not known from T and must come
		/// from the field.
		/// </summary>
		private static readonly Type systemEnumType = typeof(Enum);

		/// <summary>
		/// Type of the field behind an enum property, resolved only when <typeparamref name="T"/> is <see cref="Enum"/>.
		/// </summary>
		private Type fieldType;

		/// <summary>
		/// Convenience overload that binds without a change callback.
		/// </summary>
		public SerializedPropertyBinding(SerializedProperty property) : this(property, null)
		{
		}
		/// <summary>
		/// The base constructor receives the property and the optional callback. Value() and the
		/// property field used below come from the base class.
		/// </summary>
		public SerializedPropertyBinding(SerializedProperty property, Action<T> onValueChanged) : base(property, onValueChanged)
		{
			// Only an enum property bound as System.Enum needs the field type. A concrete enum T
			// already carries its underlying type, so fieldType stays null in every other case.
			if (property.propertyType == SerializedPropertyType.Enum && typeof(T) == systemEnumType)
			{
				// The field type is later passed to getEnumValue and writeEnumValue to build and
				// unpack boxed values of the real enum type.
				LogicToolkit.UnityEditorBridge.ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(property, out fieldType);
			}
		}
		/// <summary>
		/// Reads the value from the serialized property.
		/// </summary>
		protected override T ReadValue()
		{
			// Starts from the current value, so a kind/type mismatch leaves the binding's value
			// unchanged instead of producing a default.
			var currentValue = Value();
			switch (property.propertyType)
			{
				// Each case checks T against one exact type before reinterpreting.
				// UnsafeUtility.As only relabels the reference, so the check is what makes it an
				// identity cast; for example, T = Vector3 on an AnimationCurve property falls
				// through.
				case SerializedPropertyType.AnimationCurve: if (typeof(T) == typeof(AnimationCurve)) { var value = property.animationCurveValue; currentValue = UnsafeUtility.As<AnimationCurve, T>(ref value); } break;
				case SerializedPropertyType.ArraySize: if (typeof(T) == typeof(int)) { var value = property.intValue; currentValue = UnsafeUtility.As<int, T>(ref value); } break;
				case SerializedPropertyType.Boolean: if (typeof(T) == typeof(bool)) { var value = property.boolValue; currentValue = UnsafeUtility.As<bool, T>(ref value); } break;
				case SerializedPropertyType.Bounds: if (typeof(T) == typeof(Bounds)) { var value = property.boundsValue; currentValue = UnsafeUtility.As<Bounds, T>(ref value); } break;
				case SerializedPropertyType.BoundsInt: if (typeof(T) == typeof(BoundsInt)) { var value = property.boundsIntValue; currentValue = UnsafeUtility.As<BoundsInt, T>(ref value); } break;
				// Character properties are stored as integers, so the int is narrowed to char
				// before reinterpreting.
				case SerializedPropertyType.Character: if (typeof(T) == typeof(char)) { var value = (char)property.intValue; currentValue = UnsafeUtility.As<char, T>(ref value); } break;
				case SerializedPropertyType.Color: if (typeof(T) == typeof(Color)) { var value = property.colorValue; currentValue = UnsafeUtility.As<Color, T>(ref value); } break;
				// Two enum paths exist. System.Enum yields a boxed value of the field's enum type.
				// A concrete enum T is read as its underlying integer and reinterpreted in place.
				case SerializedPropertyType.Enum:
					if (typeof(T) == systemEnumType)
					{
						currentValue = getEnumValue(fieldType);
					}
					else if (typeof(T).IsEnum)
					{
						// Example: enum Mode : byte with numericType UInt8 reads (byte)uintValue,
						// say 2. That is reinterpreted as Mode with value 2, which works because
						// both types have the same size.
						currentValue = readUnderlyingValue(typeof(T).GetEnumUnderlyingType());
					}
					break;
				// A Float property can be single or double precision, and T must match the stored
				// precision exactly. A double property bound as float keeps the current value.
				case SerializedPropertyType.Float: switch (property.numericType)
					{
						case SerializedPropertyNumericType.Float: if (typeof(T) == typeof(float)) { var value = property.floatValue; currentValue = UnsafeUtility.As<float, T>(ref value); } break;
						case SerializedPropertyNumericType.Double: if (typeof(T) == typeof(double)) { var value = property.doubleValue; currentValue = UnsafeUtility.As<double, T>(ref value); } break;
					}
					break;
				case SerializedPropertyType.Gradient: if (typeof(T) == typeof(Gradient)) { var value = property.gradientValue; currentValue = UnsafeUtility.As<Gradient, T>(ref value); } break;
				case SerializedPropertyType.Hash128: if (typeof(T) == typeof(Hash128)) { var value = property.hash128Value; currentValue = UnsafeUtility.As<Hash128, T>(ref value); } break;
				// Integers are handled by numericType rather than one accessor. For example, T =
				// short with numericType Int16 reads (short)intValue. T = int on an Int16 property
				// matches no case, so the current value is returned.
				case SerializedPropertyType.Integer: currentValue = readUnderlyingValue(typeof(T)); break;
				// LayerMask and RenderingLayerMask are built from the raw int/uint using their
				// conversion operators.
				case SerializedPropertyType.LayerMask: if (typeof(T) == typeof(LayerMask)) { var value = (LayerMask)property.intValue; currentValue = UnsafeUtility.As<LayerMask, T>(ref value); } break;
				// Accepts any T that is UnityEngine.Object or derives from it. The stored
				// reference is relabelled as T.
				case SerializedPropertyType.ObjectReference: if (typeof(UnityEngine.Object).IsAssignableFrom(typeof(T))) { var value = property.objectReferenceValue; currentValue = UnsafeUtility.As<UnityEngine.Object, T>(ref value); } break;
				case SerializedPropertyType.Quaternion: if (typeof(T) == typeof(Quaternion)) { var value = property.quaternionValue; currentValue = UnsafeUtility.As<Quaternion, T>(ref value); } break;
				case SerializedPropertyType.Rect: if (typeof(T) == typeof(Rect)) { var value = property.rectValue; currentValue = UnsafeUtility.As<Rect, T>(ref value); } break;
				case SerializedPropertyType.RectInt: if (typeof(T) == typeof(RectInt)) { var value = property.rectIntValue; currentValue = UnsafeUtility.As<RectInt, T>(ref value); } break;
				case SerializedPropertyType.RenderingLayerMask: if (typeof(T) == typeof(RenderingLayerMask)) { var value = (RenderingLayerMask)property.uintValue; currentValue = UnsafeUtility.As<RenderingLayerMask, T>(ref value); } break;
				case SerializedPropertyType.String: if (typeof(T) == typeof(string)) { var value = property.stringValue; currentValue = UnsafeUtility.As<string, T>(ref value); } break;
				case SerializedPropertyType.Vector2: if (typeof(T) == typeof(Vector2)) { var value = property.vector2Value; currentValue = UnsafeUtility.As<Vector2, T>(ref value); } break;
				case SerializedPropertyType.Vector2Int: if (typeof(T) == typeof(Vector2Int)) { var value = property.vector2IntValue; currentValue = UnsafeUtility.As<Vector2Int, T>(ref value); } break;
				case SerializedPropertyType.Vector3: if (typeof(T) == typeof(Vector3)) { var value = property.vector3Value; currentValue = UnsafeUtility.As<Vector3, T>(ref value); } break;
				case SerializedPropertyType.Vector3Int: if (typeof(T) == typeof(Vector3Int)) { var value = property.vector3IntValue; currentValue = UnsafeUtility.As<Vector3Int, T>(ref value); } break;
				case SerializedPropertyType.Vector4: if (typeof(T) == typeof(Vector4)) { var value = property.vector4Value; currentValue = UnsafeUtility.As<Vector4, T>(ref value); } break;
			}
			return currentValue;
		}
		/// <summary>
		/// Reads the enum property as a boxed value of the given enum type.
		/// </summary>
		/// <param name="enumType">Enum type of the underlying field.</param>
		private T getEnumValue(Type enumType)
		{
			// The field's underlying integer type must agree with the property's numericType for a
			// case to build a value.
			var underlyingType = enumType.GetEnumUnderlyingType();
			Enum value = null;
			switch (property.numericType)
			{
				// Enum.ToObject boxes the number as the concrete field enum type. For example,
				// field type Mode : int with intValue 1 gives a boxed Mode 1, not a plain int.
				case SerializedPropertyNumericType.UInt64: if (underlyingType == typeof(ulong)) { var intValue = property.ulongValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				case SerializedPropertyNumericType.Int64: if (underlyingType == typeof(long)) { var intValue = property.longValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				case SerializedPropertyNumericType.UInt32: if (underlyingType == typeof(uint)) { var intValue = property.uintValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				case SerializedPropertyNumericType.Int32: if (underlyingType == typeof(int)) { var intValue = property.intValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				// 16-bit and 8-bit values are read through the 32-bit accessors and narrowed with
				// casts.
				case SerializedPropertyNumericType.UInt16: if (underlyingType == typeof(ushort)) { var intValue = (ushort)property.uintValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				case SerializedPropertyNumericType.Int16: if (underlyingType == typeof(short)) { var intValue = (short)property.intValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				case SerializedPropertyNumericType.UInt8: if (underlyingType == typeof(byte)) { var intValue = (byte)property.uintValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				case SerializedPropertyNumericType.Int8: if (underlyingType == typeof(sbyte)) { var intValue = (sbyte)property.intValue; value = (Enum)Enum.ToObject(enumType, intValue); } break;
				// A numericType that is not one of the integer kinds keeps the binding's current
				// value.
				default: return Value();
			}
			// T is System.Enum on this path, so relabelling the boxed Enum reference as T is an
			// identity cast.
			return UnsafeUtility.As<Enum, T>(ref value);
		}
		/// <summary>
		/// Reads the numeric property reinterpreted as <typeparamref name="T"/> when it matches the given numeric type.
		/// </summary>
		/// <param name="underlyingType">Numeric type expected in the property.</param>
		private T readUnderlyingValue(Type underlyingType)
		{
			// Each case returns as soon as numericType and the expected underlying type agree. The
			// value is reinterpreted, so for a concrete enum T the bits become the enum value
			// directly.
			switch (property.numericType)
			{
				case SerializedPropertyNumericType.UInt64: if (underlyingType == typeof(ulong)) { var value = property.ulongValue; return UnsafeUtility.As<ulong, T>(ref value); } break;
				case SerializedPropertyNumericType.Int64: if (underlyingType == typeof(long)) { var value = property.longValue; return UnsafeUtility.As<long, T>(ref value); } break;
				case SerializedPropertyNumericType.UInt32: if (underlyingType == typeof(uint)) { var value = property.uintValue; return UnsafeUtility.As<uint, T>(ref value); } break;
				case SerializedPropertyNumericType.Int32: if (underlyingType == typeof(int)) { var value = property.intValue; return UnsafeUtility.As<int, T>(ref value); } break;
				// No 16-bit or 8-bit accessor is used; the 32-bit uint/int accessors are narrowed
				// to the exact width before reinterpreting.
				case SerializedPropertyNumericType.UInt16: if (underlyingType == typeof(ushort)) { var value = (ushort)property.uintValue; return UnsafeUtility.As<ushort, T>(ref value); } break;
				case SerializedPropertyNumericType.Int16: if (underlyingType == typeof(short)) { var value = (short)property.intValue; return UnsafeUtility.As<short, T>(ref value); } break;
				case SerializedPropertyNumericType.UInt8: if (underlyingType == typeof(byte)) { var value = (byte)property.uintValue; return UnsafeUtility.As<byte, T>(ref value); } break;
				case SerializedPropertyNumericType.Int8: if (underlyingType == typeof(sbyte)) { var value = (sbyte)property.intValue; return UnsafeUtility.As<sbyte, T>(ref value); } break;
			}
			// Reached when numericType and the expected type disagree, or numericType is not an
			// integer kind; the current value is kept.
			return Value();
		}
		/// <summary>
		/// Writes the value back to the serialized property and applies the modification.
		/// </summary>
		protected override void WriteToProperty()
		{
			// Mirrors ReadValue. Each case writes only when T matches the property's kind;
			// otherwise the property is left as it is.
			var value = Value();
			switch (property.propertyType)
			{
				case SerializedPropertyType.AnimationCurve: if (typeof(T) == typeof(AnimationCurve)) property.animationCurveValue = UnsafeUtility.As<T, AnimationCurve>(ref value); break;
				case SerializedPropertyType.ArraySize: if (typeof(T) == typeof(int)) property.intValue = UnsafeUtility.As<T, int>(ref value); break;
				case SerializedPropertyType.Boolean: if (typeof(T) == typeof(bool)) property.boolValue = UnsafeUtility.As<T, bool>(ref value); break;
				case SerializedPropertyType.Bounds: if (typeof(T) == typeof(Bounds)) property.boundsValue = UnsafeUtility.As<T, Bounds>(ref value); break;
				case SerializedPropertyType.BoundsInt: if (typeof(T) == typeof(BoundsInt)) property.boundsIntValue = UnsafeUtility.As<T, BoundsInt>(ref value); break;
				// A char widens implicitly to int, which is how Character properties are stored.
				case SerializedPropertyType.Character: if (typeof(T) == typeof(char)) property.intValue = UnsafeUtility.As<T, char>(ref value); break;
				case SerializedPropertyType.Color: if (typeof(T) == typeof(Color)) property.colorValue = UnsafeUtility.As<T, Color>(ref value); break;
				case SerializedPropertyType.Enum:
					// A System.Enum value is unpacked through the field's enum type. A concrete
					// enum T is written as its underlying integer bits.
					if (typeof(T) == systemEnumType) writeEnumValue(fieldType);
					else
					if (typeof(T).IsEnum) writeUnderlyingValue(typeof(T).GetEnumUnderlyingType());
					break;
				// As on the read side, T must match the property's stored precision or nothing is
				// written.
				case SerializedPropertyType.Float: switch (property.numericType)
					{
						case SerializedPropertyNumericType.Float: if (typeof(T) == typeof(float)) property.floatValue = UnsafeUtility.As<T, float>(ref value); break;
						case SerializedPropertyNumericType.Double: if (typeof(T) == typeof(double)) property.doubleValue = UnsafeUtility.As<T, double>(ref value); break;
					}
					break;
				case SerializedPropertyType.Gradient: if (typeof(T) == typeof(Gradient)) property.gradientValue = UnsafeUtility.As<T, Gradient>(ref value); break;
				case SerializedPropertyType.Hash128: if (typeof(T) == typeof(Hash128)) property.hash128Value = UnsafeUtility.As<T, Hash128>(ref value); break;
				// Integer writes go through writeUnderlyingValue, keyed on numericType with T
				// itself as the expected type.
				case SerializedPropertyType.Integer: writeUnderlyingValue(typeof(T)); break;
				// The masks are converted back to their raw int/uint storage with explicit casts.
				case SerializedPropertyType.LayerMask: if (typeof(T) == typeof(LayerMask)) property.intValue = (int)UnsafeUtility.As<T, LayerMask>(ref value); break;
				case SerializedPropertyType.ObjectReference: if (typeof(UnityEngine.Object).IsAssignableFrom(typeof(T))) property.objectReferenceValue = UnsafeUtility.As<T, UnityEngine.Object>(ref value); break;
				case SerializedPropertyType.Quaternion: if (typeof(T) == typeof(Quaternion)) property.quaternionValue = UnsafeUtility.As<T, Quaternion>(ref value); break;
				case SerializedPropertyType.Rect: if (typeof(T) == typeof(Rect)) property.rectValue = UnsafeUtility.As<T, Rect>(ref value); break;
				case SerializedPropertyType.RectInt: if (typeof(T) == typeof(RectInt)) property.rectIntValue = UnsafeUtility.As<T, RectInt>(ref value); break;
				case SerializedPropertyType.RenderingLayerMask: if (typeof(T) == typeof(RenderingLayerMask)) property.uintValue = (uint)UnsafeUtility.As<T, RenderingLayerMask>(ref value); break;
				case SerializedPropertyType.String: if (typeof(T) == typeof(string)) property.stringValue = UnsafeUtility.As<T, string>(ref value); break;
				case SerializedPropertyType.Vector2: if (typeof(T) == typeof(Vector2)) property.vector2Value = UnsafeUtility.As<T, Vector2>(ref value); break;
				case SerializedPropertyType.Vector2Int: if (typeof(T) == typeof(Vector2Int)) property.vector2IntValue = UnsafeUtility.As<T, Vector2Int>(ref value); break;
				case SerializedPropertyType.Vector3: if (typeof(T) == typeof(Vector3)) property.vector3Value = UnsafeUtility.As<T, Vector3>(ref value); break;
				case SerializedPropertyType.Vector3Int: if (typeof(T) == typeof(Vector3Int)) property.vector3IntValue = UnsafeUtility.As<T, Vector3Int>(ref value); break;
				case SerializedPropertyType.Vector4: if (typeof(T) == typeof(Vector4)) property.vector4Value = UnsafeUtility.As<T, Vector4>(ref value); break;
			}
			// Runs after every write, even when no case matched. It commits pending changes on the
			// property's serialized object back to its target objects.
			property.serializedObject.ApplyModifiedProperties();
		}
		/// <summary>
		/// Writes back an enum using the field's enum type to enforce the write to the proper numeric type.
		/// </summary>
		/// <param name="enumType">Enum type of the underlying field.</param>
		private void writeEnumValue(Type enumType)
		{
			// Uses the field's underlying type, since T is System.Enum here and says nothing about
			// width.
			var underlyingType = enumType.GetEnumUnderlyingType();
			// The value is a boxed enum. Convert reads it through its IConvertible implementation,
			// so the numeric value is extracted without knowing the enum type at compile time.
			var value = Value();
			switch (property.numericType)
			{
				// Example: a ulong-backed enum with value 5 and numericType UInt64 has
				// Convert.ToUInt64 yield 5, which is stored in ulongValue.
				case SerializedPropertyNumericType.UInt64: if (underlyingType == typeof(ulong)) property.ulongValue = Convert.ToUInt64(value); break;
				case SerializedPropertyNumericType.Int64: if (underlyingType == typeof(long)) property.longValue = Convert.ToInt64(value); break;
				case SerializedPropertyNumericType.UInt32: if (underlyingType == typeof(uint)) property.uintValue = Convert.ToUInt32(value); break;
				case SerializedPropertyNumericType.Int32: if (underlyingType == typeof(int)) property.intValue = Convert.ToInt32(value); break;
				// Narrow widths are stored through the 32-bit accessors. Unsigned values go to
				// uintValue and signed values to intValue, matching how getEnumValue reads them.
				case SerializedPropertyNumericType.UInt16: if (underlyingType == typeof(ushort)) property.uintValue = Convert.ToUInt16(value); break;
				case SerializedPropertyNumericType.Int16: if (underlyingType == typeof(short)) property.intValue = Convert.ToInt16(value); break;
				case SerializedPropertyNumericType.UInt8: if (underlyingType == typeof(byte)) property.uintValue = Convert.ToByte(value); break;
				case SerializedPropertyNumericType.Int8: if (underlyingType == typeof(sbyte)) property.intValue = Convert.ToSByte(value); break;
			}
		}
		/// <summary>
		/// Writes back the value reinterpreted as the given numeric type.
		/// </summary>
		/// <param name="underlyingType">Numeric type expected in the property.</param>
		private void writeUnderlyingValue(Type underlyingType)
		{
			// Reverse of readUnderlyingValue. The value's bits are reinterpreted as the expected
			// integer type, so a concrete enum T is written as its underlying number.
			var value = Value();
			switch (property.numericType)
			{
				// Each case writes only when numericType and the expected type agree. A mismatch
				// writes nothing.
				case SerializedPropertyNumericType.UInt64: if (underlyingType == typeof(ulong)) property.ulongValue = UnsafeUtility.As<T, ulong>(ref value); break;
				case SerializedPropertyNumericType.Int64: if (underlyingType == typeof(long)) property.longValue = UnsafeUtility.As<T, long>(ref value); break;
				case SerializedPropertyNumericType.UInt32: if (underlyingType == typeof(uint)) property.uintValue = UnsafeUtility.As<T, uint>(ref value); break;
				case SerializedPropertyNumericType.Int32: if (underlyingType == typeof(int)) property.intValue = UnsafeUtility.As<T, int>(ref value); break;
				// 16-bit and 8-bit values widen into the 32-bit uint/int accessors; the sign
				// follows the source type.
				case SerializedPropertyNumericType.UInt16: if (underlyingType == typeof(ushort)) property.uintValue = UnsafeUtility.As<T, ushort>(ref value); break;
				case SerializedPropertyNumericType.Int16: if (underlyingType == typeof(short)) property.intValue = UnsafeUtility.As<T, short>(ref value); break;
				case SerializedPropertyNumericType.UInt8: if (underlyingType == typeof(byte)) property.uintValue = UnsafeUtility.As<T, byte>(ref value); break;
				case SerializedPropertyNumericType.Int8: if (underlyingType == typeof(sbyte)) property.intValue = UnsafeUtility.As<T, sbyte>(ref value); break;
			}
		}
	}
}
