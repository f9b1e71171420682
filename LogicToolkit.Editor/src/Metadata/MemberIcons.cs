/*
 * Supplies editor icons for runtime types, reflected type models and members. The static
 * constructor loads a fixed set of textures once, some through built-in editor icon names and the
 * rest through the editor resource loader. The lookup methods then pick among those textures by
 * the shape of a type. IconForMember resolves icons for Unity objects and node types: it checks a
 * member-icon attribute first, then caches one texture per type, found through an asset GUID,
 * several editor lookups and finally FallbackIcon. Two static dictionaries, keyed by Type and by
 * GUID string, hold these results and are never cleared here.
 */
using System;
using System.Collections.Generic;
using App.Blackboard.Data;
using Localization;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using Reflection;
using UnityEditor;
using UnityEngine;

namespace Metadata
{
    static class MemberIcons
    {
        /// <summary>
        /// Every field is assigned exactly once in the static constructor. IconForName returns null
        /// when neither of its lookups finds the name, so the fields it fills may be null.
        /// </summary>
        public static readonly Texture2D ScriptIcon;
        public static readonly Texture2D FallbackIcon;
        public static readonly Texture2D ConstructorIcon;
        public static readonly Texture2D EventIcon;
        public static readonly Texture2D FieldIcon;
        public static readonly Texture2D NullTypeIcon;
        public static readonly Texture2D PropertyIcon;
        public static readonly Texture2D ParameterIcon;
        public static readonly Texture2D OperatorIcon;
        public static readonly Texture2D NamespaceIcon;
        public static readonly Texture2D NumberIcon;
        public static readonly Texture2D ValueIcon;
        public static readonly Texture2D ListIcon;
        public static readonly Texture2D NullMemberIcon;
        public static readonly Texture2D GetterIcon;
        public static readonly Texture2D ClassIcon;
        public static readonly Texture2D StaticClassIcon;
        public static readonly Texture2D MemberKindOneIcon;
        public static readonly Texture2D MemberKindFiveIcon;
        public static readonly Texture2D MemberKindTwoIcon;
        public static readonly Texture2D MemberKindSixIcon;
        public static readonly Texture2D MemberKindZeroIcon;
        public static readonly Texture2D MemberKindEightIcon;
        public static readonly Texture2D MemberKindFourIcon;
        public static readonly Texture2D MemberKindThreeIcon;
        public static readonly Texture2D MemberKindSevenIcon;
        public static readonly Texture2D InterfaceIcon;
        public static readonly Texture2D EnumIcon;
        public static readonly Texture2D StructIcon;
        public static readonly Texture2D DelegateIcon;
        public static readonly Texture2D SignatureIcon;
        public static readonly Texture2D AttributeIcon;
        public static readonly Texture2D ReferenceIcon;
        public static readonly Texture2D ExtraIcon;
        public static readonly Texture2D WarningIcon;
        public static readonly Texture2D ObsoleteIcon;

        /// <summary>
        /// Holds IconForMember's per-type result, including FallbackIcon, so the GUID and editor
        /// lookups run at most once per type.
        /// </summary>
        static readonly Dictionary<Type, Texture2D> types = new Dictionary<Type, Texture2D>();

        /// <summary>
        /// Holds loads by asset GUID. A GUID whose path or asset cannot be found is stored as null,
        /// so it is not looked up again.
        /// </summary>
        static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Runs once, before any member of the class is first used, so every icon field is set
        /// before any lookup method reads it.
        /// </summary>
        static MemberIcons()
        {
            ScriptIcon = IconForName(StringTable.GetString265());
            FallbackIcon = IconForName(StringTable.GetString266());
            ConstructorIcon = IconForName(StringTable.GetString267());
            EventIcon = IconForName(StringTable.GetString268());
            FieldIcon = IconForName(StringTable.GetString269());
            NullTypeIcon = IconForName(StringTable.GetString270());
            PropertyIcon = IconForName(StringTable.GetString136());
            ParameterIcon = IconForName(StringTable.GetString271());
            OperatorIcon = IconForName(StringTable.GetString272());
            NamespaceIcon = IconForName(StringTable.GetString273());
            NumberIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString274());
            ValueIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString275());
            ListIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString276());
            NullMemberIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString277());
            GetterIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString278());
            ClassIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString279());
            StaticClassIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString280());
            MemberKindOneIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString281());
            MemberKindFiveIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString282());
            MemberKindTwoIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString283());
            MemberKindSixIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString284());
            MemberKindZeroIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString285());
            MemberKindEightIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString286());
            MemberKindFourIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString287());
            MemberKindThreeIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString288());
            MemberKindSevenIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString289());
            InterfaceIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString290());
            EnumIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString291());
            StructIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString292());
            DelegateIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString293());
            SignatureIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString294());
            AttributeIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString295());
            ReferenceIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString296());
            ExtraIcon = EditorResourceLoader.LoadEditorTexture(StringTable.GetString297());
            WarningIcon = IconForName("console.warnicon.sml");
            ObsoleteIcon = IconForName("console.erroricon.sml");
        }

        /// <summary>
        /// Whenever GetArrayOrListElementType yields an element type, ListIcon wins before the
        /// element itself is considered. Only strict subclasses of UnityEngine.Object get a
        /// kind-specific icon. Every other type, including UnityEngine.Object itself, gets
        /// ValueIcon.
        /// </summary>
        public static Texture2D IconForType(Type type)
        {
            if (type == null)
                return NullTypeIcon;

            Type arrayOrListElementType = LogicToolkit.TypeUtility.GetArrayOrListElementType(type);
            if (arrayOrListElementType != null)
                return ListIcon;

            // IsAssignableFrom is also true for the type itself, so the inequality test is what
            // keeps UnityEngine.Object off the kind-specific path.
            if (type != typeof(UnityEngine.Object) && typeof(UnityEngine.Object).IsAssignableFrom(type))
                return IconForTypeKind(type);

            return ValueIcon;
        }

        /// <summary>
        /// Returns the icon Unity shows for the type's MonoScript asset, or null when no script is
        /// found. A null result lets IconForMember's fallback chain move on to FallbackIcon.
        /// </summary>
        static Texture2D GetIcon(Type baseType)
        {
            if (!MonoScriptUtility.TryGetScript(baseType, out UnityEditor.MonoScript monoScript))
                return null;

            return EditorGUIUtility.GetIconForObject(monoScript);
        }

        /// <summary>
        /// A null or empty GUID returns null before the cache is touched, since a dictionary cannot
        /// take a null key.
        /// </summary>
        static Texture2D GetTextureByGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return null;

            if (!textures.TryGetValue(guid, out Texture2D texture))
            {
                string assetPath = AssetDatabase.GUIDToAssetPath(guid);
                if (!string.IsNullOrEmpty(assetPath))
                    texture = AssetDatabase.LoadAssetAtPath(assetPath, typeof(Texture2D)) as Texture2D;

                textures.Add(guid, texture);
            }

            return texture;
        }

        /// <summary>
        /// For a non-null type with a MemberIconAttribute, its Kind is mapped straight to one of
        /// nine member-kind icons, and that result is not cached. For other types, the per-type
        /// cache is checked first. On a miss, the texture comes from the AssetGuidAttribute, then
        /// the editor bridge lookup, then the mini type thumbnail, then the script icon, and
        /// finally FallbackIcon.
        /// </summary>
        public static Texture2D IconForMember(Type type)
        {
            if (type == null)
                return NullMemberIcon;

            LogicToolkit.MemberIconAttribute memberIcon = Core.AttributeCache.GetAttribute<LogicToolkit.MemberIconAttribute>(type);
            if (memberIcon is not null)
            {
                // A Kind value outside these nine cases leaves the switch and continues to the
                // cached lookup below, as if no attribute were present.
                switch (memberIcon.Kind)
                {
                    case LogicToolkit.MemberIconKind.Field:
                        return MemberKindZeroIcon;
                    case LogicToolkit.MemberIconKind.StaticField:
                        return MemberKindOneIcon;
                    case LogicToolkit.MemberIconKind.Property:
                        return MemberKindTwoIcon;
                    case LogicToolkit.MemberIconKind.StaticProperty:
                        return MemberKindThreeIcon;
                    case LogicToolkit.MemberIconKind.Method:
                        return MemberKindFourIcon;
                    case LogicToolkit.MemberIconKind.StaticMethod:
                        return MemberKindFiveIcon;
                    case LogicToolkit.MemberIconKind.ExtensionMethod:
                        return MemberKindSixIcon;
                    case LogicToolkit.MemberIconKind.Event:
                        return MemberKindSevenIcon;
                    case LogicToolkit.MemberIconKind.StaticEvent:
                        return MemberKindEightIcon;
                }
            }

            if (!types.TryGetValue(type, out Texture2D texture))
            {
                Internal.AssetGuidAttribute metadata = Core.AttributeCache.GetAttribute<Internal.AssetGuidAttribute>(type);
                if (metadata is not null)
                    texture = GetTextureByGuid(metadata.GUID);

                // Runs when there is no GUID attribute or its asset did not load. For a type with
                // no built-in texture or thumbnail but with a script icon, GetIcon's result is
                // used. Whatever is chosen is stored in types for later calls.
                if (texture == null)
                    texture = EditorGUIUtilityBridge.FindTexture(type)
                              ?? AssetPreview.GetMiniTypeThumbnail(type)
                              ?? GetIcon(type)
                              ?? FallbackIcon;

                types.Add(type, texture);
            }

            return texture;
        }

        /// <summary>
        /// Differs from IconForMember only for null, which gets NullTypeIcon instead of
        /// NullMemberIcon.
        /// </summary>
        public static Texture2D IconForTypeOrMember(Type type)
        {
            if (type == null)
                return NullTypeIcon;

            return IconForMember(type);
        }

        /// <summary>
        /// Unity objects, node components, nodes and function graphs go to IconForMember. Any other
        /// type is classified by shape, in the order interface, class, enum, struct. Delegates are
        /// tested inside the class branch because delegate types are classes. A class that is both
        /// abstract and sealed gets StaticClassIcon, as System.Math does, since that is how static
        /// classes appear through reflection. Enum must come before IsValueType because enums are
        /// value types too. A type matching none of these tests yields null.
        /// </summary>
        public static Texture2D IconForTypeKind(Type type)
        {
            if (type == null)
                return NullMemberIcon;

            if (typeof(UnityEngine.Object).IsAssignableFrom(type)
                || typeof(LogicToolkit.NodeComponent).IsAssignableFrom(type)
                || typeof(LogicToolkit.Node).IsAssignableFrom(type)
                || typeof(LogicToolkit.FunctionGraphBase).IsAssignableFrom(type))
                return IconForMember(type);

            if (type.IsInterface)
                return InterfaceIcon;

            if (type.IsClass)
            {
                if (typeof(System.Delegate).IsAssignableFrom(type))
                    return DelegateIcon;

                if (type.IsAbstract && type.IsSealed)
                    return StaticClassIcon;

                return ClassIcon;
            }

            if (type.IsEnum)
                return EnumIcon;

            if (type.IsValueType)
                return StructIcon;

            return null;
        }

        /// <summary>
        /// Follows the same order as IconForTypeKind, but works on a ReflectedType model, using
        /// TypeExtensions.MatchesModel and the model's own shape queries. A model matching a Unity
        /// object, node component or node is mapped back to a runtime Type through SystemType. When
        /// that mapping returns null, FallbackIcon is used instead of a kind icon.
        /// </summary>
        internal static Texture2D IconForTypeReference(ReflectedType type)
        {
            if (type == null)
                return NullMemberIcon;

            if (TypeExtensions.MatchesModel(typeof(UnityEngine.Object), type)
                || TypeExtensions.MatchesModel(typeof(LogicToolkit.NodeComponent), type)
                || TypeExtensions.MatchesModel(typeof(LogicToolkit.Node), type))
            {
                Type nativeType = type.SystemType();
                if (nativeType != null)
                    return IconForMember(nativeType);

                return FallbackIcon;
            }

            if (type.IsInterface())
                return InterfaceIcon;

            if (type.IsClass())
            {
                if (TypeExtensions.MatchesModel(typeof(System.Delegate), type))
                    return DelegateIcon;

                if (type.IsAbstract() && type.IsSealed())
                    return StaticClassIcon;

                return ClassIcon;
            }

            if (type.IsEnum())
                return EnumIcon;

            if (type.IsValueType())
                return StructIcon;

            return null;
        }

        /// <summary>
        /// Tries the direct texture lookup first and falls back to IconContent, casting its image
        /// to Texture2D. A name that neither finds, or an image that is not a Texture2D, gives
        /// null.
        /// </summary>
        public static Texture2D IconForName(string iconName)
        {
            Texture2D result = EditorGUIUtility.FindTexture(iconName);
            if (result != null)
                return result;

            GUIContent iconContent = EditorGUIUtility.IconContent(iconName);
            return iconContent?.image as Texture2D;
        }
    }
}
