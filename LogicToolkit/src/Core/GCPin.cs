/*
 * Wraps a pinned managed object or array and its GC handle so the pin can be released with a using
 * block. PinObject and PinArray pin the target and return its raw address. Dispose releases the
 * handle once and clears the flag. Empty holds no pin, so disposing it does nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;

namespace Core
{
	internal struct GCPin : IDisposable
	{
		public static readonly GCPin Empty = new(false, 0);

		private GCPin(bool isPinned, ulong handle)
		{
			this.isPinned = isPinned;
			this.handle = handle;
		}

		public void Dispose()
		{
			if (isPinned == false) return;
			UnsafeUtility.ReleaseGCObject(handle);
			isPinned = false;
		}

		public static unsafe GCPin PinObject(object target, out void* address)
		{
			address = UnsafeUtility.PinGCObjectAndGetAddress(target, out var gcHandle);
			return new GCPin(true, gcHandle);
		}

		public static unsafe GCPin PinArray(Array target, out void* address)
		{
			address = UnsafeUtility.PinGCArrayAndGetDataAddress(target, out var gcHandle);
			return new GCPin(true, gcHandle);
		}

		bool isPinned;
		readonly ulong handle;
	}
}
