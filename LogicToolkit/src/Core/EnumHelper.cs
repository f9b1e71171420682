/*
 * Moves enum values of any underlying integer width to and from a 64-bit long, and offers bitwise
 * helpers for [Flags] enums. EnumToLong and LongToEnum pick a branch by the enum's underlying
 * type. They reinterpret the enum's storage as an integer of the same width and leave the widening
 * or narrowing to ConvertValue. ToEnumValue and GetEnumLongValue do the same round trip through
 * reflection for a runtime Type, using ToUnsigned and ToSigned so that ulong-backed values keep
 * their bits. The flags helpers check for the attribute first and then work on the long form.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using EncodedStrings;
using Internal;
using LogicToolkit;
using Unity.Collections.LowLevel.Unsafe;

namespace Core
{
	[IgnoreGenerator]
	internal static partial class EnumHelper
	{
		/// <summary>
		/// Reinterprets the same 64 bits without range checks, so -1 becomes ulong.MaxValue;
		/// ToSigned is the exact inverse.
		/// </summary>
		public static unsafe ulong ToUnsigned(long value)
		{
			return *(ulong*)&value;
		}

		public static unsafe long ToSigned(ulong value)
		{
			return *(long*)&value;
		}

		public static long EnumToLong<TEnum>(TEnum value)
		{
			if (typeof(TEnum).IsEnum == false)
				throw new ArgumentException(StringTable.GetString67(), StringTable.GetString68());

			var underlyingType = typeof(TEnum).GetEnumUnderlyingType();
			// Signed and unsigned types of one width share a branch because the reinterpretation
			// depends only on size. A ulong value above long.MaxValue therefore comes back
			// negative.
			if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
				return UnsafeUtility.As<TEnum, long>(ref value);
			if (underlyingType == typeof(int) || underlyingType == typeof(uint))
			{
				var raw = UnsafeUtility.As<TEnum, int>(ref value);
				return ConvertValue<int, long>(raw);
			}

			if (underlyingType == typeof(short) || underlyingType == typeof(ushort))
			{
				var raw = UnsafeUtility.As<TEnum, short>(ref value);
				return ConvertValue<short, long>(raw);
			}

			if (underlyingType == typeof(byte) || underlyingType == typeof(sbyte))
			{
				var raw = UnsafeUtility.As<TEnum, byte>(ref value);
				return ConvertValue<byte, long>(raw);
			}

			// Reached only for an underlying type outside the four widths handled above.
			throw new InvalidCastException(StringTable.GetString69());
		}

		public static TEnum LongToEnum<TEnum>(long value)
		{
			if (typeof(TEnum).IsEnum == false)
				throw new ArgumentException(StringTable.GetString67(), StringTable.GetString68());

			var underlyingType = typeof(TEnum).GetEnumUnderlyingType();
			// Mirrors EnumToLong: the long is narrowed by ConvertValue to the underlying width and
			// then reinterpreted as the enum.
			if (underlyingType == typeof(long) || underlyingType == typeof(ulong))
				return UnsafeUtility.As<long, TEnum>(ref value);
			if (underlyingType == typeof(int) || underlyingType == typeof(uint))
			{
				var raw = ConvertValue<long, int>(value);
				return UnsafeUtility.As<int, TEnum>(ref raw);
			}

			if (underlyingType == typeof(short) || underlyingType == typeof(ushort))
			{
				var raw = ConvertValue<long, short>(value);
				return UnsafeUtility.As<short, TEnum>(ref raw);
			}

			if (underlyingType == typeof(byte) || underlyingType == typeof(sbyte))
			{
				var raw = ConvertValue<long, byte>(value);
				return UnsafeUtility.As<byte, TEnum>(ref raw);
			}

			throw new InvalidCastException(StringTable.GetString69());
		}

		public static Enum ToEnumValue(Type enumType, long value)
		{
			// Enum.ToObject gets a ulong here, so values stored as negative longs by
			// GetEnumLongValue or EnumToLong map back to their large unsigned value.
			if (enumType.GetEnumUnderlyingType() == typeof(ulong))
			{
				var unsignedValue = ToUnsigned(value);
				return (Enum)Enum.ToObject(enumType, unsignedValue);
			}

			return (Enum)Enum.ToObject(enumType, value);
		}

		public static long GetEnumLongValue(Type enumType, Enum value)
		{
			if (enumType.GetEnumUnderlyingType() == typeof(ulong))
			{
				// Convert.ToInt64 would throw OverflowException for ulong values above
				// long.MaxValue, so these go through ToUInt64 and a bit reinterpretation instead.
				var unsignedValue = Convert.ToUInt64(value);
				return ToSigned(unsignedValue);
			}

			return Convert.ToInt64(value);
		}

		public static T CombineFlags<[Label] T>(T a, T b)
			where T : struct, Enum
		{
			if (typeof(T).IsDefined(typeof(FlagsAttribute)) == false)
				throw new ArgumentException(StringTable.GetString70(), StringTable.GetString68());

			var bits = ConvertValue<T, long>(a);
			bits |= ConvertValue<T, long>(b);
			return ConvertValue<long, T>(bits);
		}

		public static T RemoveFlags<[Label] T>(T a, T b)
			where T : struct, Enum
		{
			if (typeof(T).IsDefined(typeof(FlagsAttribute)) == false)
				throw new ArgumentException(StringTable.GetString70(), StringTable.GetString68());

			var bits = ConvertValue<T, long>(a);
			// Clears every bit that is set in b: a = 0b0110 and b = 0b0010 give 0b0100.
			bits &= ~ConvertValue<T, long>(b);
			return ConvertValue<long, T>(bits);
		}

		public static int CountFlags<[Label] T>(T value)
			where T : struct, Enum
		{
			if (typeof(T).IsDefined(typeof(FlagsAttribute)) == false)
				throw new ArgumentException(StringTable.GetString70(), StringTable.GetString68());

			var bits = ConvertValue<T, long>(value);
			// Parallel bit count: each step adds neighbouring fields into fields twice as wide.
			// For 0b1011 the first step gives 0b0110, holding counts 1 and 2 in two-bit fields.
			// The second step gives 0b0011, and the later steps keep 3.
			bits = (bits & 0x55555555L) + (bits >> 1 & 0x55555555L);
			bits = (bits & 0x33333333L) + (bits >> 2 & 0x33333333L);
			bits = (bits & 0x0F0F0F0FL) + (bits >> 4 & 0x0F0F0F0FL);
			bits = (bits & 0x00FF00FFL) + (bits >> 8 & 0x00FF00FFL);
			return (int)((bits & 0x0000FFFFL) + (bits >> 16 & 0x0000FFFFL));
		}
	}
}
