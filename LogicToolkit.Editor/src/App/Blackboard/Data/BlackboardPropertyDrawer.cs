/*
 * Shows every serialized LogicToolkit.Blackboard field as a BlackboardVariableListView in place of
 * the default field drawing, and builds the right-click menu for such a view. The menu keeps no
 * state beyond the view it was built for: each handler forwards to that view, and IsReadOnly, read
 * once in the constructor, decides which entries exist.
 */
using App.Blackboard.Data;
using LogicToolkit.Editors.Extensions;
using Localization;
using LogicToolkit.ElementsBridge;
using LogicToolkit.ExtensionsBridge;
using Reflection;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

namespace App.Blackboard.Data
{
    #region class BlackboardPropertyDrawer

    [CustomPropertyDrawer(typeof(LogicToolkit.Blackboard))]
    internal class BlackboardPropertyDrawer : PropertyDrawer
    {
        public override VisualElement CreatePropertyGUI(SerializedProperty property)
        {
            // preferredLabel is the field's display label from PropertyDrawer, so the view is
            // headed with the same text the inspector would use for the field.
            var foldout = new BlackboardVariableListView(property, false, preferredLabel, false);

            return foldout;
        }
    }

    #endregion 
}

namespace Connectors
{
    #region class BlackboardContextMenu

    internal class BlackboardContextMenu : ContextMenuManager
    {
        private readonly BlackboardVariableListView m_Control;

        public BlackboardContextMenu(BlackboardVariableListView control)
        {
            m_Control = control;

            // Entries that change the variable list are added only when the view is editable, so a
            // read-only view gets only the entry bound to OnCopy.
            if (!control.IsReadOnly)
            {
                AddMenuAction(StringTable.GetString229(), OnCut, m_Control.HasSelection, StringTable.GetString229(), null,
                    DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            }

            AddMenuAction(StringTable.GetString230(), OnCopy, m_Control.HasSelection, StringTable.GetString230(), null,
                DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);

            if (!control.IsReadOnly)
            {
                AddMenuAction(StringTable.GetString583(), OnPaste, m_Control.HasSelection, StringTable.GetString583(), null,
                    DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            }

            if (!control.IsReadOnly)
            {
                // The separator and the add and delete entries sit inside one check, so a
                // read-only menu ends without a trailing separator.
                AddSeparator(null);

                AddMenuAction(StringTable.GetString113(), OnAddVariable, null, null, null,
                    DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);

                AddMenuAction(StringTable.GetString125(), OnDelete, m_Control.HasSelection, StringTable.GetString125(), null,
                    DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            }
        }

        private void OnCut(Vector2 position)
        {
            m_Control.CutSelected();
        }

        private void OnCopy(Vector2 position)
        {
            m_Control.CopySelected();
        }

        private void OnPaste(Vector2 position)
        {
            m_Control.PasteVariables();
        }

        private void OnAddVariable(Vector2 position)
        {
            // The list view takes focus before the type menu opens, and the menu is anchored on a
            // zero-size rectangle at the click position.
            m_Control.ListView.Focus();
            m_Control.ShowTypeMenu(new Rect(position, Vector2.zero));
        }

        private void OnDelete(Vector2 position)
        {
            m_Control.DeleteSelected();
        }
    }

    #endregion

}
