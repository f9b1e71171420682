/*
 * Bit tests on TypeAttributes used by TypeModel's flag queries.
 */
using System.Reflection;

namespace Metadata
{
    internal static class TypeAttributeExtensions
    {
        public static bool HasAttributes(this TypeAttributes attributes, TypeAttributes flag)
        {
            return (attributes & flag) == flag;
        }

        public static bool HasMaskedAttributes(
            this TypeAttributes attributes,
            TypeAttributes flag,
            TypeAttributes expect)
        {
            // An exact masked compare is needed because NestedPrivate (3) also contains
            // NestedPublic's bit (2).
            return (attributes & flag) == expect;
        }
    }
}
