/*
 * Extension methods that fill an AdvancedMenu from types. AddItemsByType walks the types TypeCache
 * reports as derived from a base type and skips abstract types, open generic definitions, types
 * whose TypeMenuInfo has no menu name and types the optional filter rejects. It hands each
 * remaining type to AddTypeItem, which creates a TypedMenuItem at the type's menu path and copies
 * help link, description, keywords and a kind-based icon onto it.
 */
using System;
using LogicToolkit.Editors;
using Metadata;
using Reflection;
using UnityEditor;

namespace App.Blackboard.Data
{
    static class MenuBuilder
    {
        public static AdvancedMenuItem AddTypeItem(this AdvancedMenu menu, Type type, in TypeMenuInfo typeMenuInfo, string localizationTargetType = null)
        {
            // When no path is given, the menu name from typeMenuInfo becomes the menu path. The
            // type goes in as the second argument, so AddItem takes the localization group from
            // the type's assembly.
            localizationTargetType ??= typeMenuInfo.MenuName;
            var item = menu.AddItem<TypedMenuItem>(localizationTargetType, type);
            item.ItemType = type;
            item.HelpUrl = typeMenuInfo.HelpUrl;
            item.Tooltip = typeMenuInfo.Description;
            item.Keywords = typeMenuInfo.Keywords;
            item.Icon = MemberIcons.IconForTypeKind(type);
            return item;
        }

        public static void AddItemsByType(this AdvancedMenu menu, Type baseType, Func<Type, bool> filter = null)
        {
            foreach (var derivedType in TypeCache.GetTypesDerivedFrom(baseType))
            {
                if (derivedType.IsAbstract || derivedType.IsGenericTypeDefinition)
                    continue;

                var typeMenuInfo = TypeMenuInfo.Get(derivedType);
                if (string.IsNullOrEmpty(typeMenuInfo.MenuName))
                    continue;

                if (filter != null && !filter(derivedType))
                    continue;

                menu.AddTypeItem(derivedType, typeMenuInfo); 
            }
        }

        public static void AddItemsByType<T>(this AdvancedMenu menu, Func<Type, bool> filter = null)
        {
            menu.AddItemsByType(typeof(T), filter);
        }
    }
}
