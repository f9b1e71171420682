/*
 * Shows one shared picker of graph object types that are components or ScriptableObjects. The menu
 * is built once in the static constructor; each ShowMenu call only renames the root and passes the
 * chosen type to its callback.
 */
using System;
using UnityEngine;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEngine.UIElements;
using App.Blackboard.Data;
using Reflection;

#pragma warning disable 618
namespace PropertyDrawers
{
    internal static class TypeSelectionMenu
    {
        static LogicToolkit.Editors.AdvancedMenu menu;

        static TypeSelectionMenu()
        {
            menu = new LogicToolkit.Editors.AdvancedMenu();
            MenuBuilder.AddItemsByType<IGraphObject>(menu, IsSelectableType);
        }

        /// <summary>
        /// Keeps only types deriving from Component or ScriptableObject.
        /// </summary>
        static bool IsSelectableType(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type);
        }

        public static void ShowMenu(Rect position, string rootName, Action<Type> onSelected)
        {
            menu.SetRootName(rootName);
            menu.Show(position, OnItemSelected);

            // Entries that are not TypedMenuItem are ignored, so onSelected is not called for
            // them.
            void OnItemSelected(AdvancedMenuItem item)
            {
                if (item is TypedMenuItem typedItem)
                {
                    onSelected(typedItem.ItemType);
                }
            }
        }
    }
}
#pragma warning restore 618
