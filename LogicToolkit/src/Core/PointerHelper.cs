using System;
using Unity.Collections.LowLevel.Unsafe;

namespace Core
{
	internal static class PointerHelper
	{
		/// <summary>
		/// Reinterprets the address itself, held in a native-sized integer, as T; the memory it
		/// points at is not read.
		/// </summary>
		public static unsafe T ReadPointer<T>(void* pointer)
		{
			nint value = new IntPtr(pointer);
			return UnsafeUtility.As<nint, T>(ref value);
		}
	}
}
