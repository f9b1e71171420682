using System;
using System.Runtime.CompilerServices;
using EncodedStrings;

namespace Core
{
	internal static partial class EnumHelper
	{
		/// <summary>
		/// Converts between integer types and enums by their bits: the value is widened to a long,
		/// sign-extended when its (underlying) type is signed and zero-extended otherwise, then
		/// truncated to the size of TTo. Example: ConvertValue&lt;int, long&gt;(-1) is -1L and
		/// ConvertValue&lt;long, byte&gt;(0x1FF) is 0xFF.
		/// </summary>
		public static TTo ConvertValue<TFrom, TTo>(TFrom value)
		{
			long bits;
			// For an enum, GetTypeCode gives the code of its underlying type.
			switch (Type.GetTypeCode(typeof(TFrom)))
			{
				case TypeCode.SByte: bits = Unsafe.As<TFrom, sbyte>(ref value); break;
				case TypeCode.Byte: bits = Unsafe.As<TFrom, byte>(ref value); break;
				case TypeCode.Int16: bits = Unsafe.As<TFrom, short>(ref value); break;
				case TypeCode.UInt16: bits = Unsafe.As<TFrom, ushort>(ref value); break;
				case TypeCode.Int32: bits = Unsafe.As<TFrom, int>(ref value); break;
				case TypeCode.UInt32: bits = Unsafe.As<TFrom, uint>(ref value); break;
				case TypeCode.Int64: bits = Unsafe.As<TFrom, long>(ref value); break;
				case TypeCode.UInt64: bits = ToSigned(Unsafe.As<TFrom, ulong>(ref value)); break;
				default: throw new InvalidCastException(StringTable.GetString69());
			}

			TTo result = default;
			switch (Type.GetTypeCode(typeof(TTo)))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
					Unsafe.As<TTo, byte>(ref result) = unchecked((byte)bits);
					break;
				case TypeCode.Int16:
				case TypeCode.UInt16:
					Unsafe.As<TTo, ushort>(ref result) = unchecked((ushort)bits);
					break;
				case TypeCode.Int32:
				case TypeCode.UInt32:
					Unsafe.As<TTo, uint>(ref result) = unchecked((uint)bits);
					break;
				case TypeCode.Int64:
				case TypeCode.UInt64:
					Unsafe.As<TTo, long>(ref result) = bits;
					break;
				default: throw new InvalidCastException(StringTable.GetString69());
			}
			return result;
		}
	}
}
