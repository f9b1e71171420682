/*
 * Builds per-type menu metadata for editor pickers from attributes on the type: menu path, leaf
 * name, localized display name, help link, localized description and search keywords, each with a
 * fallback when its attribute is missing. Get is the only way to obtain an instance. It builds the
 * metadata on first request and returns the cached object for that Type afterward. The static
 * cache has no locking and is never cleared in this code.
 */
using System;
using System.Collections.Generic;
using ComponentTypes;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.Editors
{
    public sealed class TypeMenuInfo
    {
        public readonly string MenuName;
        public readonly string MenuNameRaw;
        public readonly bool HasMenuNameAttr;
        public readonly string TypeName;
        public readonly string Name;
        public readonly string DisplayName;
        public readonly bool HasDisplayNameAttr;
        public readonly string HelpUrl;
        public readonly string Description;
        public readonly string[] Keywords;
        public readonly string GroupName;


        TypeMenuInfo(Type type)
        {
            var menuName = Core.AttributeCache.GetAttribute<MenuNameAttribute>(type);
            var typeMenu = Core.AttributeCache.GetAttribute<Internal.GroupNameAttribute>(type);
            var displayName = Core.AttributeCache.GetAttribute<System.ComponentModel.DisplayNameAttribute>(type);
            var helpURL = Core.AttributeCache.GetAttribute<HelpURLAttribute>(type);
            var description = Core.AttributeCache.GetAttribute<System.ComponentModel.DescriptionAttribute>(type);
            var keyword = Core.AttributeCache.GetAttribute<MenuKeywordsAttribute>(type);

            // TypeName is the nicified CLR name, for example "MyCoolType" becomes "My Cool Type",
            // and it is the menu name when no MenuNameAttribute exists.
            TypeName = ObjectNames.NicifyVariableName(type.Name);


            GroupName = typeMenu?.GroupName;
            var mName = menuName?.MenuName ?? TypeName;
            MenuNameRaw = mName;
            // The group prefix is added only when both names are non-empty and the menu name has
            // no leading '/'. For example, group "Math" and menu "Add" give "Math/Add", while
            // "/Add" is kept with its slash. MenuNameRaw keeps the unprefixed name.
            if (!string.IsNullOrEmpty(mName) &&
                !string.IsNullOrEmpty(GroupName) &&
                !mName.StartsWith('/'))
            {
                mName = $"{GroupName}/{mName}";
            }

            MenuName = mName;

            HasMenuNameAttr = menuName != null;

            // Name priority is DisplayNameAttribute, then the last segment of the prefixed menu
            // path ("Math/Add" gives "Add"), then TypeName.
            if (displayName != null)
            {
                Name = displayName.DisplayName;
            }
            else if (!string.IsNullOrEmpty(mName))
            {
                // Split the items on '/' and use only the last item in the string (the actual name of the menu item).
                var menuPath = mName.Split('/');
                // A path ending in '/' yields an empty Name, because the last split item is empty.
                Name = menuPath[^1];
            }
            else
            {
                Name = TypeName;
            }

            HasDisplayNameAttr = displayName != null;

            DisplayName = L10nBridge.Tr(Name, type.Assembly);

            // Missing attributes produce empty strings and an empty keyword array rather than
            // null, so callers need no null checks.
            HelpUrl = helpURL?.URL ?? string.Empty;
            Description = description != null ? L10nBridge.Tr(description.Description, type.Assembly) : string.Empty;
            Keywords = keyword?.Keywords ?? Array.Empty<string>();
        }

        static Dictionary<Type, TypeMenuInfo> table = new();

        /// <summary>
        /// Creates the entry on a cache miss and returns the same instance on every later call for
        /// that Type.
        /// </summary>
        public static TypeMenuInfo Get(Type type)
        {
            if (!table.TryGetValue(type, out var menu))
            {
                menu = new TypeMenuInfo(type);
                table.Add(type, menu);
            }

            return menu;
        }
    }
}
