/*
 * Finds the parameterless instance methods marked with ContextMenu on a type and its base types,
 * and adds them to a DropdownMenu as actions run against a given object. The first call for a type
 * scans it by reflection and caches the result. Each distinct menu path becomes one entry that
 * pairs an action method with an optional bool validate method, sorted by priority. Later calls
 * for the same type reuse the cached list, so only the context object differs between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace PropertyDrawers
{
    /// <summary>
    /// Utility methods for DropdownMenu.
    /// </summary>
    internal static class ContextMenuBuilder
    {
        /// <summary>
        /// One per distinct menu path. Either method may be null when only the action or only the
        /// validator was found for that path.
        /// </summary>
        private class MenuItemEntry
        {
            public string menuItemPath;
            public MethodInfo menuMethod;
            public MethodInfo validateMethod;
            public int priority;
        }

        /// <summary>
        /// Filled once per context type and never cleared, so methods are looked up only on the
        /// first call for each type.
        /// </summary>
        private static Dictionary<Type, ReadOnlyCollection<MenuItemEntry>> typeToMenuComponentMethods = new Dictionary<Type, ReadOnlyCollection<MenuItemEntry>>();

        /// <summary>
        /// Appends menu actions to the container menu. Invokes the appended actions on context object.
        /// </summary>
        public static void PopulateDropdownMenu(DropdownMenu menu, Type contextType, object context, bool addMenuItemSeparator = false)
        {
            // A null type adds nothing, not even the requested separator.
            if (contextType == null)
                return;

            if (typeToMenuComponentMethods.TryGetValue(contextType, out ReadOnlyCollection<MenuItemEntry> menuComponents) == false)
            {
                Dictionary<string, MenuItemEntry> paths = new Dictionary<string, MenuItemEntry>();

                // Walks from the given type up through its base types. A method seen again on a
                // base type does not replace one already found, because only null slots are
                // filled.
                var type = contextType;
                while (type != null)
                {
                    var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

                    foreach (var method in methods)
                    {
                        var menuItemAttribute = method.GetCustomAttribute<ContextMenu>();
                        if (menuItemAttribute == null)
                            continue;

                        if (method.IsGenericMethod)
                        {
                            Debug.LogWarningFormat("Ignoring {0}.{1} for having type parameters in its context menu method.", method.DeclaringType.Name, method.Name);
                            continue;
                        }

                        // Methods with type or value parameters are skipped because they are later
                        // invoked with no arguments.
                        if (method.GetParameters() is var args && args != null && args.Length != 0)
                        {
                            Debug.LogWarningFormat("Ignoring {0}.{1} for having non-empty parameters in its context menu method.", method.DeclaringType.Name, method.Name);
                            continue;
                        }

                        // The action method and the validate method with the same path string
                        // share one entry.
                        if (paths.TryGetValue(menuItemAttribute.menuItem, out MenuItemEntry componentMethod) == false)
                        {
                            componentMethod = new MenuItemEntry();
                            componentMethod.menuItemPath = menuItemAttribute.menuItem;
                            paths.Add(menuItemAttribute.menuItem, componentMethod);
                        }

                        if (menuItemAttribute.validate)
                        {
                            // Only a bool-returning validator is kept, because the status callback
                            // casts its result to bool.
                            if (method.ReturnType == typeof(bool) && componentMethod.validateMethod == null)
                            {
                                componentMethod.validateMethod = method;
                            }
                        }
                        else if (componentMethod.menuMethod == null)
                        {
                            componentMethod.menuMethod = method;
                        }

                        // Each matching method overwrites the priority, so the method processed
                        // last for a path decides it.
                        componentMethod.priority = menuItemAttribute.priority;
                    }

                    type = type.BaseType;
                }

                var componentList = paths.Values.ToList();
                // Ascending order, for example priorities 10, 0 and 5 become 0, 5, 10. List.Sort
                // is not stable, so entries with equal priority have no fixed order.
                componentList.Sort((a, b) => a.priority.CompareTo(b.priority));

                menuComponents = componentList.AsReadOnly();
                typeToMenuComponentMethods.Add(contextType, menuComponents);
            }

            // Add menu and invoke execution function on the context.
            foreach (var menuComponent in menuComponents)
            {
                // An entry with only a validate method adds no menu item.
                if (menuComponent.menuMethod == null)
                    continue;

                // The separator is added at most once, just before the first action appended. If
                // no action is appended, no separator is added.
                if (addMenuItemSeparator == true)
                {
                    menu.AppendSeparator();
                    addMenuItemSeparator = false;
                }

                // Need local variables as lambda expression use them as references and not values.
                var captureMethod = menuComponent.menuMethod;
                var captureValidateMethod = menuComponent.validateMethod;

                menu.AppendAction(menuComponent.menuItemPath, delegate (DropdownMenuAction action)
                {
                    // The method is invoked on context, so context must be an instance of
                    // contextType or a type derived from it.
                    captureMethod?.Invoke(context, null);
                }, delegate (DropdownMenuAction action)
                {
                    // No validator gives Normal. A validator that returns false gives Disabled.
                    if (captureValidateMethod != null)
                    {
                        bool enabled = (bool)captureValidateMethod.Invoke(context, null);

                        if (enabled == false)
                        {
                            return DropdownMenuAction.Status.Disabled;
                        }
                    }

                    return DropdownMenuAction.Status.Normal;
                });
            }
        }
    }
}
