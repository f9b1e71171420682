/*
 * A context menu with two actions whose handlers forward to the layout it is given. The
 * constructor registers a create action that places a new item where the menu was opened. It also
 * registers a remove action whose status comes from m_Layout.CanRemoveSelected. The Action+Shift+N
 * shortcut takes the manipulator from the shortcut context and runs the create entry by its key.
 */
using Controls;
using Localization;
using Reflection;
using UnityEditor;
using UnityEditor.ShortcutManagement;
using UnityEngine;
using UnityEngine.UIElements;

namespace Connectors
{
    internal class ScrollDropManipulator : ContextMenuManager
    {
        public const string CreateMenuItemName = "Create";
        public const string CreateShortcutPath = "Logic Toolkit/Create";

        readonly IRectLayout m_Layout;

        static void ShowInspectorWindowShortcut()
        {
            L10n.Tr(StringTable.GetString113());
        }

        public ScrollDropManipulator(IRectLayout layout)
        {
            m_Layout = layout;

            /*
             * Setup current module menu items
             */
            AddMenuAction(
                StringTable.GetString113(),
                OnCreateItem, null, null, StringTable.GetString737(),
                DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(
                StringTable.GetString125(),
                OnRemoveSelected, m_Layout.CanRemoveSelected, StringTable.GetString125(), null,
                DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
        }

        [Shortcut(CreateShortcutPath, typeof(ScrollDropManipulator), KeyCode.N, ShortcutModifiers.Action | ShortcutModifiers.Shift)]
        static void OnCreateShortcut(ShortcutArguments args)
        {
            var context = args.context as ScrollDropManipulator;
            // The key is the same string the constructor passes when registering the create
            // action.
            context.ExecuteItemByKey(StringTable.GetString737());
        }

        void OnCreateItem(Vector2 position)
        {
            // A zero-size rect marks only the click point, so the layout decides the item's size.
            m_Layout.CreateItemAt(new Rect(position, Vector2.zero));
        }

        void OnRemoveSelected(Vector2 position)
        {
            m_Layout.RemoveSelectedItems();
        }
    }
}
