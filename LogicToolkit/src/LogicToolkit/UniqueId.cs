/*
 * Holds a 128-bit identifier as two serialized ulong halves and compares by value. NewId and
 * FromGuid fill it from a Guid's 16 bytes. SetParts and GetParts let other code read or write the
 * halves directly. Empty is the default value, with both halves zero.
 */
using System;
using System.Runtime.InteropServices;
using EncodedStrings;
using LogicToolkit;
using UnityEngine;

namespace LogicToolkit
{
	[Serializable]
	[IgnoreGenerator]
	public struct UniqueId : IEquatable<UniqueId>
	{
		internal static string LowFieldName() => StringTable.GetString64();

		internal static string HighFieldName() => StringTable.GetString65();

		internal void SetParts(ulong low, ulong high)
		{
			_Low = low;
			_High = high;
		}

		internal void GetParts(out ulong low, out ulong high)
		{
			low = _Low;
			high = _High;
		}

		public readonly bool Equals(UniqueId other)
		{
			return _Low == other._Low && _High == other._High;
		}

		public override readonly bool Equals(object obj)
		{
			return obj is UniqueId id && Equals(id);
		}

		public override readonly int GetHashCode() => HashCode.Combine(_Low, _High);

		public override readonly string ToString()
		{
			return string.Format(StringTable.GetString66(), _Low, _High);
		}

		[SerializeField]
		private ulong _Low;
		[SerializeField]
		private ulong _High;
		public static UniqueId Empty { get; } = new();

		internal static UniqueId FromGuid(Guid guid)
		{
			Span<byte> bytes = stackalloc byte[16];
			guid.TryWriteBytes(bytes);
			// Reads the bytes in the struct's field order: the first eight go to _Low and the last
			// eight to _High, in the platform's byte order.
			return MemoryMarshal.Read<UniqueId>(bytes);
		}

		public static UniqueId NewId()
		{
			var guid = Guid.NewGuid();
			return FromGuid(guid);
		}
		
		/// <summary>
		/// Both operators go through Equals, so two ids are equal exactly when both halves match.
		/// </summary>
		public static bool operator ==(UniqueId a, UniqueId b) => a.Equals(b);
		public static bool operator !=(UniqueId a, UniqueId b) => !a.Equals(b);
	}
}
