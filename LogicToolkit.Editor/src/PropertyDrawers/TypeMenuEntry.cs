/*
 * Derives, for each type, the menu category and the name shown in type selection menus from
 * TypeMenuInfo, caching one entry per type.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;

namespace PropertyDrawers
{
    readonly struct TypeMenuEntry
    {
        public readonly TypeMenuInfo MenuInfo;
        public readonly string Name;
        public readonly string MenuCategory;
        public readonly string DisplayName;

        TypeMenuEntry([NotNull] Type type)
        {
            MenuInfo = TypeMenuInfo.Get(type);
            // menu path
            const char nestSeparator = '+';
            // A menu name attribute sets the category directly. Otherwise the type name is split
            // at its last '+': "Outer+Inner" gives category "Outer" and name "Inner", and a name
            // with no '+' is used whole for both.
            if (MenuInfo.HasMenuNameAttr)
            {
                MenuCategory = MenuInfo.MenuName;
            }
            else
            {
                var nestIndex = MenuInfo.TypeName.LastIndexOf(nestSeparator);
                if (nestIndex >= 0)
                {
                    MenuCategory = MenuInfo.TypeName.Substring(0, nestIndex).TrimEnd();
                }
                else
                {
                    MenuCategory = MenuInfo.TypeName;
                }
            }

            // display name
            if ((MenuInfo.HasMenuNameAttr && !string.IsNullOrEmpty(MenuInfo.MenuName)) ||
                MenuInfo.HasDisplayNameAttr)
            {
                // Names from a non-empty menu name or a display name attribute are taken as given.
                // Only derived names pass through L10nBridge.Tr with the type's assembly.
                Name = MenuInfo.Name;
                DisplayName = MenuInfo.DisplayName;
            }
            else
            {
                var nestIndex = MenuInfo.TypeName.LastIndexOf(nestSeparator);
                if (nestIndex >= 0)
                {
                    Name = MenuInfo.TypeName.Substring(nestIndex + 1).TrimStart();
                }
                else
                {
                    Name = MenuInfo.TypeName;
                }

                DisplayName = L10nBridge.Tr(Name, type.Assembly);
            }
        }

        public static TypeMenuEntry GetMenuInfo(Type type)
        {
            // Stored entries are never replaced, and because the entry is a struct, each caller
            // gets its own copy.
            if (!s_TypeInfoCache.TryGetValue(type, out var info))
            {
                info = new TypeMenuEntry(type);
                s_TypeInfoCache.Add(type, info);
            }

            return info;
        }

        static Dictionary<Type, TypeMenuEntry> s_TypeInfoCache = new Dictionary<Type, TypeMenuEntry>();
    }
}
