/*
 * Turns reflection types into editor display data: a color per value type, short or
 * namespace-qualified names, declaration strings and assembly-stripped simple names, with all
 * visible words taken from the localized string table. Names are memoized in two caches, one keyed
 * by System.Type and one by the toolkit's reflected-type wrapper. Building a name recursively asks
 * the public GetTypeName for declaring types and generic arguments, so inner names are cached too.
 * Alongside sit small editor helpers: a chained build-assembly filter, managed-reference lookups,
 * slash-normalizing file and menu path joins, shortcut text for menu items, a type-to-script map
 * built once, and two drop-down windows, one of which closes when focus leaves it and its
 * registered companions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Extensions;
using UnityEngine;

namespace Controls
{
    internal static class TypeDisplayUtility
    {
        /// <summary>
        /// Palette read by GetColorForType; the integer vector types have no entries of their own
        /// and reuse the Vector2 and Vector3 colors.
        /// </summary>
        private static readonly Color SignedIntegerColor = Color.cyan;
        private static readonly Color UnsignedIntegerColor = new Color(0f, 1f, 0.8f);
        private static readonly Color BoolColor = Color.red;
        private static readonly Color StringColor = Color.magenta;
        private static readonly Color FloatColor = new Color(0.5f, 1f, 0.5f);
        private static readonly Color Vector2Color = new Color(1f, 0.5f, 0f);
        private static readonly Color Vector3Color = Color.yellow;
        private static readonly Color QuaternionColor = new Color(0.5f, 1f, 0f);
        private static readonly Color UnityObjectColor = new Color(0f, 0.5f, 1f);
        private static readonly Color ObjectColor = Color.white;
        /// <summary>
        /// Fallback for any type that matches none of the explicit cases, such as a custom enum or
        /// a user struct.
        /// </summary>
        private static readonly Color DefaultColor = new Color(0.7f, 0.5f, 1f);
        /// <summary>
        /// Flag union that includes every listed filter category, available to callers as a
        /// starting filter set.
        /// </summary>
        public static TypeFilters DefaultTypeFilters = TypeFilters.SceneObject | TypeFilters.AssetObject | TypeFilters.Class |
            TypeFilters.Struct | TypeFilters.Interface | TypeFilters.Enum | TypeFilters.Primitive |
            TypeFilters.Delegate | TypeFilters.Attribute | TypeFilters.Static;
        /// <summary>
        /// Maps CLR full names such as System.Int32 to the localized keyword shown instead of the
        /// type name. Only these sixteen built-in types get a keyword, and lookups use the exact,
        /// case-sensitive full name.
        /// </summary>
        private static readonly Dictionary<string, string> PrimitiveKeywords = new Dictionary<string, string>()
        {
            { typeof(void).FullName,     Localization.StringTable.GetString425() },
            { typeof(string).FullName,   Localization.StringTable.GetString426() },
            { typeof(int).FullName,      Localization.StringTable.GetString427() },
            { typeof(byte).FullName,     Localization.StringTable.GetString428() },
            { typeof(sbyte).FullName,    Localization.StringTable.GetString429() },
            { typeof(short).FullName,    Localization.StringTable.GetString430() },
            { typeof(ushort).FullName,   Localization.StringTable.GetString431() },
            { typeof(long).FullName,     Localization.StringTable.GetString432() },
            { typeof(uint).FullName,     Localization.StringTable.GetString433() },
            { typeof(ulong).FullName,    Localization.StringTable.GetString434() },
            { typeof(float).FullName,    Localization.StringTable.GetString435() },
            { typeof(double).FullName,   Localization.StringTable.GetString436() },
            { typeof(decimal).FullName,  Localization.StringTable.GetString437() },
            { typeof(object).FullName,   Localization.StringTable.GetString438() },
            { typeof(bool).FullName,     Localization.StringTable.GetString439() },
            { typeof(char).FullName,     Localization.StringTable.GetString440() }
        };
        /// <summary>
        /// Cache for GetSimpleTypeName. It is filled on the first request for each type, is never
        /// evicted, and also stores null or empty results.
        /// </summary>
        private static Dictionary<Type, string> SimpleTypeNames = new Dictionary<Type, string>();

        /// <summary>
        /// Resolves the value type held by a Variable subclass. An explicit ValueTypeAttribute
        /// wins; otherwise the T of a VariableBase&lt;T&gt; ancestor is used; otherwise the result
        /// is null. For example, a class deriving from VariableBase&lt;float&gt; yields float
        /// unless it carries the attribute naming another type.
        /// </summary>
        public static Type GetValueType(Type variableType)
        {
            // Type.IsAssignableFrom returns false for null, so both a null argument and an
            // unrelated type raise ArgumentException here instead of returning null.
            if (typeof(Variable).IsAssignableFrom(variableType) == false)
            {
                throw new ArgumentException(Localization.StringTable.GetString405(), Localization.StringTable.GetString396());
            }
            var attribute = Core.AttributeCache.GetAttribute<ValueTypeAttribute>(variableType);
            if (attribute != null)
            {
                return attribute.ValueType;
            }
            var baseType = LogicToolkit.TypeUtility.FindGenericType(variableType, typeof(VariableBase<>), true);
            if (baseType != null)
            {
                return baseType.GetGenericArguments()[0];
            }
            return null;
        }

        /// <summary>
        /// Color for a type as drawn in the editor. Null gives white, Nullable&lt;T&gt; is
        /// unwrapped, and an array or list is colored by its element. A single UnityEngine.Object
        /// subclass such as Transform returns white, while UnityEngine.Object itself or a
        /// Transform[] falls through to GetColorForType and gets UnityObjectColor.
        /// </summary>
        public static Color GetTypeColor(Type type)
        {
            if (type == null)
            {
                return Color.white;
            }
            var nullableType = LogicToolkit.TypeUtility.FindGenericType(type, typeof(System.Nullable<>), true);
            if (nullableType != null)
            {
                type = nullableType.GetGenericArguments()[0];
            }
            // Records whether the element unwrap happened, because the white override below
            // applies only to a lone object reference and not to collections of them.
            bool isCollection = false;
            var elementType = LogicToolkit.TypeUtility.GetArrayOrListElementType(type);
            if (elementType != null)
            {
                isCollection = true;
                type = elementType;
            }
            if (isCollection == false && type != typeof(UnityEngine.Object) && typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return Color.white;
            }
            return GetColorForType(type);
        }

        /// <summary>
        /// Maps a non-null type to its palette color through exact type checks in order; subclasses
        /// match only through the final UnityEngine.Object test. For example, int? becomes int and
        /// gives SignedIntegerColor, List&lt;string&gt; becomes string and gives StringColor, and a
        /// custom enum gives DefaultColor.
        /// </summary>
        public static Color GetColorForType(Type type)
        {
            // Unlike GetTypeColor, which returns white for null, this method treats null as an
            // error.
            if (type == null)
            {
                throw new ArgumentNullException(Localization.StringTable.GetString396());
            }
            var nullableType = LogicToolkit.TypeUtility.FindGenericType(type, typeof(System.Nullable<>), true);
            if (nullableType != null)
            {
                type = nullableType.GetGenericArguments()[0];
            }
            // The ?? keeps the original type when the helper finds no array or list element.
            type = LogicToolkit.TypeUtility.GetArrayOrListElementType(type) ?? type;
            if (type == null || type == typeof(object))
            {
                return ObjectColor;
            }
            else if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(sbyte))
            {
                return SignedIntegerColor;
            }
            else if (type == typeof(ushort) || type == typeof(byte) || type == typeof(uint) || type == typeof(ulong))
            {
                return UnsignedIntegerColor;
            }
            else if (type == typeof(bool))
            {
                return BoolColor;
            }
            else if (type == typeof(string))
            {
                return StringColor;
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                return FloatColor;
            }
            else if (type == typeof(Vector2))
            {
                return Vector2Color;
            }
            else if (type == typeof(Vector3))
            {
                return Vector3Color;
            }
            else if (type == typeof(Quaternion))
            {
                return QuaternionColor;
            }
            else if (type == typeof(Vector2Int))
            {
                // Integer vectors reuse the float vector colors, so Vector2 and Vector2Int look
                // the same, as do Vector3 and Vector3Int.
                return Vector2Color;
            }
            else if (type == typeof(Vector3Int))
            {
                return Vector3Color;
            }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                // Any UnityEngine.Object, including subclasses, lands here. Through GetTypeColor
                // only the base class itself and collections of these arrive, because a single
                // subclass is turned white there first.
                return UnityObjectColor;
            }
            return DefaultColor;
        }

        /// <summary>
        /// Looks up the keyword for an exact CLR full name and returns false with a null keyword
        /// for any other name. A null key would make the dictionary throw, which is why both name
        /// builders test FullName before calling this.
        /// </summary>
        public static bool TryGetPrimitiveKeyword(string fullName, out string keyword)
        {
            return PrimitiveKeywords.TryGetValue(fullName, out keyword);
        }

        /// <summary>
        /// Holds the plain and qualified name of one type, both computed when the entry is first
        /// requested. Entries sit in two static dictionaries, one for System.Type keys and one for
        /// reflected-type keys, and are never removed.
        /// </summary>
        private class TypeNameCache
        {
            private static Dictionary<Type, TypeNameCache> TypeEntries = new Dictionary<Type, TypeNameCache>();
            private static Dictionary<Reflection.ReflectedType, TypeNameCache> ReflectedTypeEntries = new Dictionary<Reflection.ReflectedType, TypeNameCache>();
            public readonly string PlainName;
            public readonly string QualifiedName;
            private TypeNameCache(Type type)
            {
                // Both forms are built eagerly, so the first request for either form pays for
                // both, once.
                PlainName = BuildTypeName(type, false);
                QualifiedName = BuildTypeName(type, true);
            }
            private TypeNameCache(Reflection.ReflectedType type)
            {
                PlainName = BuildTypeName(type, false);
                QualifiedName = BuildTypeName(type, true);
            }
            /// <summary>
            /// Writes the display name of a System.Type. Null and generic parameters return early,
            /// a by-ref type is replaced by its element, Nullable&lt;T&gt; becomes the argument's
            /// name plus a table suffix, and a built-in type becomes its keyword. Any other type
            /// gets its name with the arity marker removed, followed by its bracketed arguments;
            /// for List&lt;int&gt; that is List, the opening table string, int's keyword and the
            /// closing table string.
            /// </summary>
            private static void AppendTypeName(Type type, bool qualified, StringBuilder builder)
            {
                if (type == null)
                {
                    builder.Append(Localization.StringTable.GetString243());
                    return;
                }
                // Open parameters such as T print only their declared name, never a namespace.
                if (type.IsGenericTypeParameter)
                {
                    builder.Append(type.Name);
                    return;
                }
                // A ref or out parameter type is named like the type it refers to; no by-ref
                // marker is written.
                if (type.IsByRef)
                {
                    type = type.GetElementType();
                }
                // Checked before the keyword lookup. The argument's name goes through GetTypeName,
                // so it is cached as well.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var argument = type.GetGenericArguments()[0];
                    builder.Append(GetTypeName(argument, qualified));
                    builder.Append(Localization.StringTable.GetString636());
                    return;
                }
                // FullName is null for types that contain generic parameters, so it is tested
                // before the dictionary lookup, which would throw on a null key.
                if (type.FullName != null && TryGetPrimitiveKeyword(type.FullName, out var keyword))
                {
                    builder.Append(keyword);
                    return;
                }
                // When qualified, a nested type is prefixed with its declaring type's full
                // qualified name, so the outer namespace appears once through that type; a
                // top-level type is prefixed with its namespace. A type with no namespace gets no
                // prefix.
                if (qualified == true)
                {
                    if (type.IsNested == true)
                    {
                        builder.Append(GetTypeName(type.DeclaringType, qualified));
                        builder.Append(Localization.StringTable.GetString298());
                    }
                    else if (string.IsNullOrEmpty(type.Namespace) == false)
                    {
                        builder.Append(type.Namespace);
                        builder.Append(Localization.StringTable.GetString298());
                    }
                }
                // Generic names carry an arity suffix after a backtick, as in Dictionary`2;
                // cutting at the first backtick leaves Dictionary.
                var name = type.Name;
                if (type.IsGenericType == true)
                {
                    var tickIndex = name.IndexOf('`');
                    if (tickIndex > -1)
                    {
                        name = name.Substring(0, tickIndex);
                    }
                }
                builder.Append(name);
                if (type.IsGenericType == true)
                {
                    builder.Append(Localization.StringTable.GetString112());
                    var arguments = type.GetGenericArguments();
                    // Each argument except the first is preceded by a table separator, and each
                    // name is resolved recursively through the cache.
                    for (int index = 0; index < arguments.Length; index++)
                    {
                        var argument = arguments[index];
                        if (index != 0)
                        {
                            builder.Append(Localization.StringTable.GetString637());
                        }
                        builder.Append(GetTypeName(argument, qualified));
                    }
                    builder.Append(Localization.StringTable.GetString114());
                }
            }

            /// <summary>
            /// The builder comes from a pool and is disposed at the end of the block, so the result
            /// is copied out with ToString inside it.
            /// </summary>
            private static string BuildTypeName(Type type, bool qualified)
            {
                using (Metadata.StringBuilderPool.Get(out var builder))
                {
                    AppendTypeName(type, qualified, builder);
                    return builder.ToString();
                }
            }

            /// <summary>
            /// Applies the same naming rules to the toolkit's reflected-type wrapper, and also
            /// writes arrays and pointers explicitly. A by-ref type writes its element's name, an
            /// array writes its element name and brackets, and a pointer writes its element name
            /// followed by *.
            /// </summary>
            private static void AppendTypeName(Reflection.ReflectedType type, bool qualified, StringBuilder builder)
            {
                if (type == null)
                {
                    builder.Append(Localization.StringTable.GetString243());
                    return;
                }
                if (type.IsGenericTypeParameter())
                {
                    builder.Append(type.Name());
                    return;
                }
                if (type.IsByReference())
                {
                    var elementType = type.ElementType();
                    builder.Append(GetTypeName(elementType, qualified));
                }
                else if (type.IsArray())
                {
                    var elementType = type.ElementType();
                    builder.Append(GetTypeName(elementType, qualified));
                    builder.Append('[');
                    // Writes Rank() - 1 commas, so a rank-1 array gets [], rank 2 gets [,] and
                    // rank 3 gets [,,].
                    for (int dimension = 0; dimension < type.Rank() - 1; dimension++)
                    {
                        builder.Append(',');
                    }
                    builder.Append(']');
                }
                else if (type.IsPointer())
                {
                    var elementType = type.ElementType();
                    builder.Append(GetTypeName(elementType, qualified));
                    builder.Append('*');
                }
                else if (type.IsGenericType() && type.GenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    var argument = type.GenericArguments()[0];
                    builder.Append(GetTypeName(argument, qualified));
                    builder.Append(Localization.StringTable.GetString636());
                }
                else if (string.IsNullOrEmpty(type.FullName()) == false &&
                    TryGetPrimitiveKeyword(type.FullName(), out var keyword))
                {
                    builder.Append(keyword);
                }
                else
                {
                    // For the remaining types, follows the same qualification, backtick trimming
                    // and argument listing as the System.Type builder.
                    if (qualified == true)
                    {
                        if (type.IsNested() == true)
                        {
                            builder.Append(GetTypeName(type.DeclaringType(), qualified));
                            builder.Append(Localization.StringTable.GetString298());
                        }
                        else if (string.IsNullOrEmpty(type.Namespace()) == false)
                        {
                            builder.Append(type.Namespace());
                            builder.Append(Localization.StringTable.GetString298());
                        }
                    }
                    var name = type.Name();
                    if (type.IsGenericType() == true)
                    {
                        var tickIndex = name.IndexOf('`');
                        if (tickIndex > -1)
                        {
                            name = name.Substring(0, tickIndex);
                        }
                    }
                    builder.Append(name);
                    if (type.IsGenericType() == true)
                    {
                        builder.Append(Localization.StringTable.GetString112());
                        var arguments = type.GenericArguments();
                        for (int index = 0; index < arguments.Count; index++)
                        {
                            var argument = arguments[index];
                            if (index != 0)
                            {
                                builder.Append(Localization.StringTable.GetString637());
                            }
                            builder.Append(GetTypeName(argument, qualified));
                        }
                        builder.Append(Localization.StringTable.GetString114());
                    }
                }
            }

            private static string BuildTypeName(Reflection.ReflectedType type, bool qualified)
            {
                using (Metadata.StringBuilderPool.Get(out var builder))
                {
                    AppendTypeName(type, qualified, builder);
                    return builder.ToString();
                }
            }

            /// <summary>
            /// Creates and stores the entry on first request. The constructor runs before Add, and
            /// its recursive GetTypeName calls may already have added entries for other types, such
            /// as generic arguments or the declaring type. GetTypeName filters out null first,
            /// because a null key would throw here.
            /// </summary>
            public static TypeNameCache GetCached(Type type)
            {
                if (TypeEntries.TryGetValue(type, out var entry) == false)
                {
                    entry = new TypeNameCache(type);
                    TypeEntries.Add(type, entry);
                }
                return entry;
            }

            /// <summary>
            /// Same first-request caching for wrapper keys; whether two wrappers hit the same entry
            /// depends on the wrapper's own equality.
            /// </summary>
            public static TypeNameCache GetCached(Reflection.ReflectedType type)
            {
                if (ReflectedTypeEntries.TryGetValue(type, out var entry) == false)
                {
                    entry = new TypeNameCache(type);
                    ReflectedTypeEntries.Add(type, entry);
                }
                return entry;
            }
        }

        /// <summary>
        /// Returns the cached plain or qualified name. Null returns the same table string the
        /// builders write for null, without touching the cache. The builders call back into this
        /// method, which is what makes nested names cached as well.
        /// </summary>
        public static string GetTypeName(Type type, bool qualified)
        {
            if (type == null)
            {
                return Localization.StringTable.GetString243();
            }
            var entry = TypeNameCache.GetCached(type);
            return qualified ? entry.QualifiedName : entry.PlainName;
        }

        /// <summary>
        /// Same contract as the System.Type overload, applied to the reflected-type wrapper.
        /// </summary>
        internal static string GetTypeName(Reflection.ReflectedType type, bool qualified)
        {
            if (type == null)
            {
                return Localization.StringTable.GetString243();
            }
            var entry = TypeNameCache.GetCached(type);
            return qualified ? entry.QualifiedName : entry.PlainName;
        }

        /// <summary>
        /// Composes a declaration-like string in a fixed order: accessibility, then modifiers, kind
        /// and qualified name. For classes whose base is not object, it adds a table separator and
        /// the base's qualified name. Delegates stop early after a delegate marker and their name.
        /// Every word comes from the string table.
        /// </summary>
        public static string GetTypeDeclaration(Type type)
        {
            using (Metadata.StringBuilderPool.Get(out var builder))
            {
                // Nested types use the IsNested* accessibility flags. Top-level types can only be
                // public or not public, so only the first two table entries apply to them.
                if (type.IsNested)
                {
                    if (type.IsNestedPublic == true)
                    {
                        builder.Append(Localization.StringTable.GetString406());
                    }
                    else if (type.IsNestedAssembly == true)
                    {
                        builder.Append(Localization.StringTable.GetString407());
                    }
                    else if (type.IsNestedFamily == true)
                    {
                        builder.Append(Localization.StringTable.GetString408());
                    }
                    else if (type.IsNestedFamORAssem == true)
                    {
                        builder.Append(Localization.StringTable.GetString409());
                    }
                    else if (type.IsNestedFamANDAssem == true)
                    {
                        builder.Append(Localization.StringTable.GetString410());
                    }
                    else if (type.IsNestedPrivate == true)
                    {
                        builder.Append(Localization.StringTable.GetString411());
                    }
                }
                else if (type.IsPublic == true)
                {
                    builder.Append(Localization.StringTable.GetString406());
                }
                else if (type.IsNotPublic == true)
                {
                    builder.Append(Localization.StringTable.GetString407());
                }
                // In metadata a delegate is a sealed class, so it returns here before the modifier
                // and kind branches would describe it as one.
                if (type.IsSubclassOf(typeof(Delegate)))
                {
                    builder.Append(Localization.StringTable.GetString412());
                    builder.Append(GetTypeName(type, true));
                    return builder.ToString();
                }
                // Abstract plus sealed is how a static class appears in metadata, so this pair is
                // tested first. Interfaces are also abstract and are excluded from the abstract
                // modifier; structs and enums are sealed and are excluded from the sealed one.
                if (type.IsAbstract == true && type.IsSealed == true)
                {
                    builder.Append(Localization.StringTable.GetString413());
                }
                else if (type.IsAbstract == true && type.IsInterface == false)
                {
                    builder.Append(Localization.StringTable.GetString414());
                }
                else if (type.IsSealed == true && type.IsValueType == false)
                {
                    builder.Append(Localization.StringTable.GetString415());
                }
                // Enum is tested before IsValueType because enums are value types as well and
                // would otherwise be written as structs.
                if (type.IsClass == true)
                {
                    builder.Append(Localization.StringTable.GetString416());
                }
                else if (type.IsInterface == true)
                {
                    builder.Append(Localization.StringTable.GetString417());
                }
                else if (type.IsEnum == true)
                {
                    builder.Append(Localization.StringTable.GetString418());
                }
                else if (type.IsValueType == true)
                {
                    builder.Append(Localization.StringTable.GetString419());
                }
                builder.Append(GetTypeName(type, true));
                // A base type is shown only for classes and is omitted when it is object. For
                // example, a class deriving from MonoBehaviour shows that base after the
                // separator.
                if (type.IsClass == true && type.BaseType != typeof(object) && type.BaseType != null)
                {
                    builder.Append(Localization.StringTable.GetString142());
                    builder.Append(GetTypeName(type.BaseType, true));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Same composition for the reflected-type wrapper, using its accessor methods and
        /// IsDerivedFrom for the delegate check.
        /// </summary>
        internal static string GetTypeDeclaration(Reflection.ReflectedType type)
        {
            using (Metadata.StringBuilderPool.Get(out var builder))
            {
                if (type.IsNested() == true)
                {
                    if (type.IsNestedPublic() == true)
                    {
                        builder.Append(Localization.StringTable.GetString406());
                    }
                    else if (type.IsNestedAssembly() == true)
                    {
                        builder.Append(Localization.StringTable.GetString407());
                    }
                    else if (type.IsNestedFamily() == true)
                    {
                        builder.Append(Localization.StringTable.GetString408());
                    }
                    else if (type.IsNestedFamilyOrAssembly() == true)
                    {
                        builder.Append(Localization.StringTable.GetString409());
                    }
                    else if (type.IsNestedFamilyAndAssembly() == true)
                    {
                        builder.Append(Localization.StringTable.GetString410());
                    }
                    else if (type.IsNestedPrivate() == true)
                    {
                        builder.Append(Localization.StringTable.GetString411());
                    }
                }
                else if (type.IsPublic() == true)
                {
                    builder.Append(Localization.StringTable.GetString406());
                }
                else if (type.IsNotPublic() == true)
                {
                    builder.Append(Localization.StringTable.GetString407());
                }
                if (type.IsDerivedFrom(typeof(Delegate)))
                {
                    builder.Append(Localization.StringTable.GetString412());
                    builder.Append(GetTypeName(type, true));
                    return builder.ToString();
                }
                if (type.IsAbstract() == true && type.IsSealed() == true)
                {
                    builder.Append(Localization.StringTable.GetString413());
                }
                else if (type.IsAbstract() == true && type.IsInterface() == false)
                {
                    builder.Append(Localization.StringTable.GetString414());
                }
                else if (type.IsSealed() == true && type.IsValueType() == false)
                {
                    builder.Append(Localization.StringTable.GetString415());
                }
                if (type.IsClass() == true)
                {
                    builder.Append(Localization.StringTable.GetString416());
                }
                else if (type.IsInterface() == true)
                {
                    builder.Append(Localization.StringTable.GetString417());
                }
                else if (type.IsEnum() == true)
                {
                    builder.Append(Localization.StringTable.GetString418());
                }
                else if (type.IsValueType() == true)
                {
                    builder.Append(Localization.StringTable.GetString419());
                }
                builder.Append(GetTypeName(type, true));
                if (type.IsClass() == true && type.BaseType() != null &&
                    type.BaseType().Equals(typeof(object)) == false)
                {
                    builder.Append(Localization.StringTable.GetString142());
                    builder.Append(GetTypeName(type.BaseType(), true));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Produces a shortened assembly-qualified name and caches it per type. It starts from
        /// AssemblyQualifiedName and first rewrites each distinct generic argument's qualified name
        /// to that argument's simplified form. It then cuts the string at the earliest of the last
        /// positions of three table markers. Finally, when a separator marker is present and the
        /// name ends with another marker, everything from that separator on is replaced with a
        /// third table string.
        /// </summary>
        public static string GetSimpleTypeName(Type type)
        {
            // Null maps to an empty string and is not cached.
            if (type == null)
            {
                return string.Empty;
            }
            if (SimpleTypeNames.TryGetValue(type, out var name))
            {
                return name;
            }
            // AssemblyQualifiedName is null for generic parameters; such a type skips all trimming
            // and is cached with that null value.
            name = type.AssemblyQualifiedName;
            if (string.IsNullOrEmpty(name) == false)
            {
                // Only constructed generics have their arguments embedded in the name; a
                // definition such as List`1 is left as is.
                if (type.IsGenericType == true && type.IsGenericTypeDefinition == false)
                {
                    var arguments = type.GetGenericArguments();
                    if (arguments != null)
                    {
                        // Tracks arguments already rewritten, so Dictionary<int,int> replaces the
                        // int text only once; a single Replace already covers every occurrence.
                        var replaced = new HashSet<Type>();
                        for (int argumentIndex = 0; argumentIndex < arguments.Length; argumentIndex++)
                        {
                            var argument = arguments[argumentIndex];
                            if (argument == null || replaced.Contains(argument) == true)
                            {
                                continue;
                            }
                            // The recursion simplifies and caches each argument before its text is
                            // substituted.
                            name = name.Replace(argument.AssemblyQualifiedName, GetSimpleTypeName(argument));
                            replaced.Add(argument);
                        }
                    }
                }
                int separatorIndex, index;
                // int.MaxValue acts as a "no marker found" sentinel, and each marker found can
                // only lower the cut. With markers last found at 40 and 55, the name is cut to its
                // first 40 characters.
                int cutIndex = int.MaxValue;
                index = name.LastIndexOf(Localization.StringTable.GetString420(), StringComparison.Ordinal);
                if (index != -1)
                {
                    cutIndex = Math.Min(index, cutIndex);
                }
                index = name.LastIndexOf(Localization.StringTable.GetString421(), StringComparison.Ordinal);
                if (index != -1)
                {
                    cutIndex = Math.Min(index, cutIndex);
                }
                index = name.LastIndexOf(Localization.StringTable.GetString422(), StringComparison.Ordinal);
                if (index != -1)
                {
                    cutIndex = Math.Min(index, cutIndex);
                }
                if (cutIndex != int.MaxValue)
                {
                    name = name.Substring(0, cutIndex);
                }
                // The final rewrite needs both conditions, the separator present and the suffix
                // matching; otherwise the cut name is kept.
                separatorIndex = name.LastIndexOf(Localization.StringTable.GetString423(), StringComparison.Ordinal);
                if (separatorIndex != -1 && name.EndsWith(Localization.StringTable.GetString424(), StringComparison.Ordinal))
                    name = name.Substring(0, separatorIndex) + Localization.StringTable.GetString68();
            }
            // Every processed type is stored, including null or empty results, so no type is
            // worked through twice.
            SimpleTypeNames.Add(type, name);
            return name;
        }

        /// <summary>
        /// Loaded assemblies are checked through normal reflection. Reflection-only assemblies cannot instantiate
        /// attributes, so their attribute data is compared by full type name instead.
        /// </summary>
        public static bool IsAttributeDefined(Type type, Type attributeType, bool inherit)
        {
            // For loaded assemblies, IsDefined already honours inherit, so a false result ends the
            // check without the manual base walk below.
            if (type.Assembly.ReflectionOnly == false && type.IsDefined(attributeType, inherit) == true)
            {
                return true;
            }
            if (type.Assembly.ReflectionOnly == true)
            {
                try
                {
                    var attributeName = attributeType.FullName;
                    // Comparing full names lets an attribute match by name even though no
                    // attribute instance can be created for a reflection-only type.
                    var attributes = CustomAttributeData.GetCustomAttributes(type);
                    foreach (var attribute in attributes)
                    {
                        if (attribute.AttributeType.FullName == attributeName)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                }
                // Any failure while reading attribute data is swallowed and counts as no match for
                // this type, and the search still moves on to the base type when inherit is set.
                if (inherit == true)
                {
                    // Each recursion re-enters this method with the base type, which then takes
                    // whichever branch its own assembly calls for; the walk stops at a match or
                    // when BaseType is null.
                    var baseType = type.BaseType;
                    if (baseType != null)
                        return IsAttributeDefined(type.BaseType, attributeType, inherit);
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Holds one instance of every concrete IFilterBuildAssemblies implementation found through
    /// TypeCache, created once in the static constructor with each type's parameterless
    /// constructor. Abstract types, interfaces and casts that fail are skipped.
    /// </summary>
    internal static class BuildAssemblyFilter
    {
        private static readonly List<UnityEditor.Build.IFilterBuildAssemblies> s_Filters;
        static BuildAssemblyFilter()
        {
            s_Filters = new List<UnityEditor.Build.IFilterBuildAssemblies>();
            foreach (System.Type type in UnityEditor.TypeCache.GetTypesDerivedFrom<UnityEditor.Build.IFilterBuildAssemblies>())
            {
                if (type.IsAbstract == true || type.IsInterface == true)
                    continue;
                var instance = System.Activator.CreateInstance(type) as UnityEditor.Build.IFilterBuildAssemblies;
                if (instance == null)
                    continue;
                s_Filters.Add(instance);
            }
        }
        /// <summary>
        /// True when the path is still in the output after every filter has run, that is, when no
        /// filter removed it.
        /// </summary>
        public static bool IsAssemblyFiltered(string assemblyPath) => FilterAssemblies(new string[] { assemblyPath }).Contains(assemblyPath);
        /// <summary>
        /// Runs the filters as a chain in discovery order, each one receiving the previous filter's
        /// output, always with BuildOptions.None. With no filters the input array comes back
        /// unchanged.
        /// </summary>
        public static string[] FilterAssemblies(string[] assemblyPaths)
        {
            UnityEditor.BuildOptions buildOptions = UnityEditor.BuildOptions.None;
            foreach (UnityEditor.Build.IFilterBuildAssemblies filter in s_Filters)
            {
                assemblyPaths = filter.OnFilterAssemblies(buildOptions, assemblyPaths);
            }
            return assemblyPaths;
        }
    }
    internal static class ManagedReferenceEditorUtility
    {
        /// <summary>
        /// Scans the target's managed references whose types can no longer be resolved and returns
        /// the one whose id matches. When none matches, it returns the default value of that
        /// record.
        /// </summary>
        public static UnityEditor.ManagedReferenceMissingType FindMissingReference(UnityEngine.Object target, long referenceId)
        {
            foreach (var missingType in UnityEditor.SerializationUtility.GetManagedReferencesWithMissingTypes(target))
            {
                if (missingType.referenceId == referenceId)
                {
                    return missingType;
                }
            }
            return default;
        }
        /// <summary>
        /// Visits each child property assignable to ManagedReference&lt;&gt; and runs Refresh on a
        /// pooled property editor for it. The using block disposes that editor after each Refresh.
        /// </summary>
        public static void ClearSerializedReferences(UnityEditor.SerializedProperty property)
        {
            foreach (var child in property.EnumerateAssignableProperties(typeof(Core.ManagedReference<>), true))
            {
                using (Metadata.PooledPropertyEditor<Metadata.DefaultSettings>.Get(child, out var settings))
                {
                    settings.Refresh();
                }
            }
        }
    }
    /// <summary>
    /// The conversions do nothing where the platform separator already is '/'. On Windows only
    /// backslashes change, so Assets\A\b.cs becomes Assets/A/b.cs.
    /// </summary>
    internal static class FilePathUtility
    {
        public static readonly char ForwardSlash = '/';
        public static string ToPlatformSeparators(string path)
        {
            if (System.IO.Path.DirectorySeparatorChar != ForwardSlash)
            {
                path = path.Replace(ForwardSlash, System.IO.Path.DirectorySeparatorChar);
            }
            return path;
        }
        public static string ToForwardSlashes(string path)
        {
            if (System.IO.Path.DirectorySeparatorChar != ForwardSlash)
            {
                path = path.Replace(System.IO.Path.DirectorySeparatorChar, ForwardSlash);
            }
            return path;
        }
        /// <summary>
        /// Path.Combine inserts a separator where one is needed and drops earlier parts when a
        /// later part is rooted; the result is then normalized to '/'.
        /// </summary>
        public static string CombinePaths(string path1, string path2)
        {
            var combined = System.IO.Path.Combine(path1, path2);
            return ToForwardSlashes(combined);
        }
        /// <summary>
        /// Null or empty input yields an empty string, and a single path is only normalized. For
        /// ("Assets", "A", "b.cs") on Windows, the loop builds Assets\A\b.cs and returns
        /// Assets/A/b.cs.
        /// </summary>
        public static string CombinePaths(params string[] paths)
        {
            if (paths == null || paths.Length == 0)
            {
                return string.Empty;
            }
            var combined = paths[0];
            int count = paths.Length;
            for (int index = 1; index < count; index++)
            {
                combined = System.IO.Path.Combine(combined, paths[index]);
            }
            return ToForwardSlashes(combined);
        }
        /// <summary>
        /// For example, Assets/A/b.cs gives Assets/A. On Windows, GetDirectoryName returns
        /// backslashes, which the conversion turns back into '/'.
        /// </summary>
        public static string GetParentDirectory(string path)
        {
            path = System.IO.Path.GetDirectoryName(path);
            return ToForwardSlashes(path);
        }
    }
    internal static class ShortcutUtility
    {
        /// <summary>
        /// Returns the current binding as menu-style text, or null if looking up the binding or
        /// converting it throws.
        /// </summary>
        public static string GetShortcutText(string shortcutId)
        {
            try
            {
                var binding = UnityEditor.ShortcutManagement.ShortcutManager.instance.GetShortcutBinding(shortcutId);
                return LogicToolkit.UnityEditorBridge.ShortcutManagement.KeyCombinationBridge.SequenceToMenuString(binding.keyCombinationSequence);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Builds the id as a fixed table prefix followed by the untranslated menu text.
        /// </summary>
        public static string GetShortcutId(string menuText)
        {
            return Localization.StringTable.GetString443() + menuText;
        }
        /// <summary>
        /// Translates the menu text with L10n.Tr and, only when binding text exists, appends a
        /// table separator and that text. The shortcut lookup uses the untranslated text.
        /// </summary>
        public static string GetLocalizedMenuText(string menuText)
        {
            var shortcutId = GetShortcutId(menuText);
            var shortcutText = GetShortcutText(shortcutId);
            if (string.IsNullOrEmpty(shortcutText))
            {
                return UnityEditor.L10n.Tr(menuText);
            }
            return UnityEditor.L10n.Tr(menuText) + Localization.StringTable.GetString3() + shortcutText;
        }
    }
}
namespace LogicToolkit.Editors
{
    public static class MenuPathUtility
    {
        internal static readonly char SeparatorChar = '/';
        /// <summary>
        /// Joins menu path segments with exactly one '/' at the seam. A + B gives A/B, A/ + B and A
        /// + /B keep their single slash, and A/ + /B trims all of path1's trailing slashes first,
        /// so A// + /B also gives A/B. An empty segment returns the other one unchanged, and only
        /// the seam is touched.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            if (path1 == null || path2 == null)
            {
                // The ternary picks the table entry for whichever argument is null, preferring
                // path1 when both are null.
                throw new ArgumentNullException((path1 == null) ? Localization.StringTable.GetString442() : Localization.StringTable.GetString441());
            }
            if (path2.Length == 0)
            {
                return path1;
            }
            if (path1.Length == 0)
            {
                return path2;
            }
            char lastChar = path1[path1.Length - 1];
            char firstChar = path2[0];
            if (lastChar != MenuPathUtility.SeparatorChar && firstChar != MenuPathUtility.SeparatorChar)
            {
                return path1 + MenuPathUtility.SeparatorChar.ToString() + path2;
            }
            if (lastChar == MenuPathUtility.SeparatorChar && firstChar == MenuPathUtility.SeparatorChar)
            {
                return path1.TrimEnd(new char[] { MenuPathUtility.SeparatorChar, }) + path2;
            }
            return path1 + path2;
        }
    }
    /// <summary>
    /// Maps each script class to its MonoScript. The map is built once, from all MonoScript objects
    /// loaded when the class is first used, and is not refreshed here. Scripts whose GetClass is
    /// null are skipped, and when two scripts report the same class the later one in the array
    /// wins.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal static class MonoScriptUtility
    {
        private static Dictionary<Type, UnityEditor.MonoScript> s_MonoScripts = new Dictionary<Type, UnityEditor.MonoScript>();
        static MonoScriptUtility()
        {
            UnityEditor.MonoScript[] array = Resources.FindObjectsOfTypeAll<UnityEditor.MonoScript>();
            for (int i = 0; i < array.Length; i++)
            {
                UnityEditor.MonoScript monoScript = array[i];
                Type type = monoScript.GetClass();
                if (type == null)
                {
                    continue;
                }
                MonoScriptUtility.s_MonoScripts[type] = monoScript;
            }
        }
        /// <summary>
        /// A null type returns false without reaching the dictionary, whose lookup would throw on a
        /// null key.
        /// </summary>
        public static bool TryGetScript(Type type, out UnityEditor.MonoScript script)
        {
            if (type != null)
            {
                return MonoScriptUtility.s_MonoScripts.TryGetValue(type, out script);
            }
            script = null;
            return false;
        }
    }
}
namespace LogicToolkit.Editors
{
    using System;
    using System.Collections.Generic;
    using LogicToolkit.UnityEditorBridge;
    using LogicToolkit.UnityEditorBridge.Extensions;
    using UnityEditor;
    using UnityEditor.Compilation;
    using UnityEngine;

    /// <summary>
    /// A drop-down that closes itself when focus moves to any window other than itself or a
    /// registered companion, and after each finished script compilation. When it is disabled, it
    /// also closes its registered companions.
    /// </summary>
    internal abstract class DropDownNonAuxWindow : SubWindow
    {
        private List<EditorWindow> auxWindows = new List<EditorWindow>();

        /// <summary>
        /// The null check skips destroyed companions under Unity's overloaded equality, so they
        /// never keep the drop-down open.
        /// </summary>
        private void WindowFocused()
        {
            if (this == EditorWindow.focusedWindow)
                return;
            foreach (EditorWindow window in this.auxWindows)
            {
                if (window != null && window == EditorWindow.focusedWindow)
                    return;
            }
            this.Close();
        }

        /// <summary>
        /// A focused companion keeps the drop-down open. Duplicates are allowed, and
        /// UnregisterWindow removes only one occurrence.
        /// </summary>
        public void RegisterWindow(EditorWindow window)
        {
            this.auxWindows.Add(window);
        }

        public void UnregisterWindow(EditorWindow window)
        {
            this.auxWindows.Remove(window);
        }

        /// <summary>
        /// The focus handler is detached while the window is being shown, so focus changes raised
        /// during the show cannot close it. Removing it before adding it back also keeps the
        /// subscription from OnEnable from doubling.
        /// </summary>
        public void ShowDropDown(Rect buttonRect, Vector2 windowSize, PopupLocation[] locationPriority = null)
        {
            EditorWindow.windowFocusChanged -= new Action(this.WindowFocused);
            this.ShowAsDropDownNonAux(buttonRect, windowSize, locationPriority);
            EditorWindow.windowFocusChanged += new Action(this.WindowFocused);
        }

        private void CompilationFinished(object _)
        {
            this.Close();
        }

        protected override void OnEnable()
        {
            EditorWindow.windowFocusChanged += new Action(this.WindowFocused);
            // Removing the compilation handler before adding it leaves a single subscription even
            // if OnEnable runs more than once.
            CompilationPipeline.compilationFinished -= new Action<object>(this.CompilationFinished);
            CompilationPipeline.compilationFinished += new Action<object>(this.CompilationFinished);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            EditorWindow.windowFocusChanged -= new Action(this.WindowFocused);
            CompilationPipeline.compilationFinished -= new Action<object>(this.CompilationFinished);
            // Iterates a snapshot, so the loop is unaffected if closing a companion changes the
            // list, which is then cleared.
            foreach (EditorWindow window in this.auxWindows.ToArray())
            {
                if (window == null)
                    continue;
                window.Close();
            }
            this.auxWindows.Clear();
            base.OnDisable();
        }
    }
}
namespace LogicToolkit.Editors
{
    using Controls;
    using LogicToolkit.UnityEditorBridge;
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// One shared window instance that shows a help message as a drop-down.
    /// </summary>
    internal class HelpBoxDropDownWindow : SubWindow
    {
        private static HelpBoxDropDownWindow s_Window;
        private string m_Message;
        private HelpBoxMessageType m_MessageType;

        /// <summary>
        /// Reuses the static instance and creates it when it is absent or destroyed, since Unity's
        /// null check covers both. Message and type are set before ShowAsDropDown so the UI built
        /// for the window reads the new values.
        /// </summary>
        public static void ShowHelpBox(Rect buttonRect, Vector2 windowSize, string message, HelpBoxMessageType messageType)
        {
            if (HelpBoxDropDownWindow.s_Window == null)
                HelpBoxDropDownWindow.s_Window = ScriptableObject.CreateInstance<HelpBoxDropDownWindow>();
            HelpBoxDropDownWindow.s_Window.m_Message = message;
            HelpBoxDropDownWindow.s_Window.m_MessageType = messageType;
            HelpBoxDropDownWindow.s_Window.ShowAsDropDown(buttonRect, windowSize);
        }

        /// <summary>
        /// Builds the UI from the stored message fields; the help box is stretched to fill the
        /// window's root element.
        /// </summary>
        private void CreateGUI()
        {
            var helpBox = new HelpBoxElement();
            helpBox.SetText(this.m_Message);
            helpBox.SetMessageType(this.m_MessageType);
            helpBox.StretchToParentSize();
            this.rootVisualElement.Add(helpBox);
        }
    }
}
