using System;

namespace Reflection
{
    /// <summary>
    /// Flag arithmetic for [Flags] enums, done on the underlying bits so it works for any enum.
    /// </summary>
    internal static class EnumFlagExtensions
    {
        /// <summary>
        /// Number of bits set in the value, e.g. Player | Package gives 2.
        /// </summary>
        public static int GetFlagsCount<T>(this T value) where T : struct, Enum
        {
            ulong bits = Bits(value);
            int count = 0;
            while (bits != 0)
            {
                bits &= bits - 1;
                count++;
            }
            return count;
        }

        static ulong Bits<T>(T value) where T : struct, Enum
        {
            // Through Int64 so that negative values, such as an inverted flag set, keep their bits;
            // the sign extension beyond the enum's own size is masked off.
            ulong bits = unchecked((ulong)Convert.ToInt64(value));
            int size = System.Runtime.InteropServices.Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T)));
            return size >= 8 ? bits : bits & ((1UL << (size * 8)) - 1);
        }

        public static T AddFlag<T>(this T value, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), unchecked((long)(Bits(value) | Bits(flag))));
        }

        public static T RemoveFlag<T>(this T value, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), unchecked((long)(Bits(value) & ~Bits(flag))));
        }
    }
}
