// Stand-in for Unity's Unity.Collections.LowLevel.Unsafe.UnsafeUtility on .NET.
//
// Addresses follow Unity's conventions, which the runtime's ObjectWalker relies on:
// - PinGCObjectAndGetAddress returns the object reference itself (the address of the object's header
//   word on .NET, its method-table pointer), pinned until ReleaseGCObject;
// - GetFieldOffset of a field declared in a class is relative to that address (so it includes the
//   header, IntPtr.Size bytes); of a field declared in a struct, relative to the struct's data;
// - PinGCArrayAndGetDataAddress returns the address of element 0.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RawUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        private static readonly Func<FieldInfo, int> s_GetInstanceFieldOffset = CreateFieldOffsetReader();

        public static ref T As<U, T>(ref U from) => ref RawUnsafe.As<U, T>(ref from);

        public static ref T AsRef<T>(void* ptr) where T : struct => ref RawUnsafe.AsRef<T>(ptr);

        /// <summary>The size of an instance of the type: the inline size of a struct, a reference's size otherwise.</summary>
        public static int SizeOf(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return type.IsValueType ? RuntimeHelpers.SizeOf(type.TypeHandle) : IntPtr.Size;
        }

        public static int SizeOf<T>() where T : struct => RawUnsafe.SizeOf<T>();

        /// <summary>The byte offset of an instance field (see the conventions at the top of this file).</summary>
        public static int GetFieldOffset(FieldInfo field)
        {
            if (field == null) throw new ArgumentNullException(nameof(field));
            if (field.IsStatic) throw new ArgumentException("The field is static; only instance fields have an offset.", nameof(field));
            int offset = s_GetInstanceFieldOffset(field);
            return field.DeclaringType.IsValueType ? offset : offset + IntPtr.Size;
        }

        /// <summary>Pins the object and returns its address; ReleaseGCObject(gcHandle) unpins it.</summary>
        public static void* PinGCObjectAndGetAddress(object target, out ulong gcHandle)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var handle = new PinnedGCHandle<object>(target);
            gcHandle = (ulong)(long)PinnedGCHandle<object>.ToIntPtr(handle);
            return (void*)RawUnsafe.As<object, IntPtr>(ref target);
        }

        /// <summary>Pins the array and returns the address of its first element.</summary>
        public static void* PinGCArrayAndGetDataAddress(Array target, out ulong gcHandle)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            var handle = new PinnedGCHandle<object>(target);
            gcHandle = (ulong)(long)PinnedGCHandle<object>.ToIntPtr(handle);
            return RawUnsafe.AsPointer(ref MemoryMarshal.GetArrayDataReference(target));
        }

        public static void ReleaseGCObject(ulong gcHandle)
        {
            var handle = PinnedGCHandle<object>.FromIntPtr((IntPtr)(long)gcHandle);
            handle.Dispose();
        }

        /// <summary>
        /// The runtime's own offset of a field from the start of its object's (or struct's) data,
        /// as its reflection uses it (RuntimeFieldHandle.GetInstanceFieldOffset).
        /// </summary>
        private static Func<FieldInfo, int> CreateFieldOffsetReader()
        {
            var method = typeof(RuntimeFieldHandle).GetMethod("GetInstanceFieldOffset", BindingFlags.Static | BindingFlags.NonPublic);
            if (method == null) throw new PlatformNotSupportedException("This runtime does not expose field offsets.");
            return field => (int)method.Invoke(null, new object[] { field });
        }
    }
}
