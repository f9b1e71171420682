/*
 * Builds the right-click menu for the node search list: four actions and a separator. Each action
 * calls one NodeSearchView method and ignores the click position it receives. Each action is
 * registered with a NodeSearchView check (SelectionHasValue, CanPaste or HasSelection) alongside
 * Normal and Disabled statuses.
 */
using Localization;
using Metadata;
using Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Connectors
{
  internal class NodeSearchContextMenu : ContextMenuManager
  {
    private NodeSearchView _nodeTreeView;

    public NodeSearchContextMenu(NodeSearchView nodeTreeView)
    {
      _nodeTreeView = nodeTreeView;

      // Cut and the next action are both registered with SelectionHasValue, which needs a selected
      // row whose node holds a managed reference. Removal at the end only needs some row to be
      // selected.
      AddMenuAction(StringTable.GetString229(), OnCutSelectionAction, _nodeTreeView.SelectionHasValue, StringTable.GetString229(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
      AddMenuAction(StringTable.GetString230(), OnSelectInGraphAction, _nodeTreeView.SelectionHasValue, StringTable.GetString230(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
      AddMenuAction(StringTable.GetString583(), OnPasteAction, _nodeTreeView.CanPaste, StringTable.GetString583(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
      AddSeparator(null);
      AddMenuAction(StringTable.GetString125(), OnRemoveSelectedAction, _nodeTreeView.HasSelection, StringTable.GetString125(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
    }

    private void OnCutSelectionAction(Vector2 position)
    {
      _nodeTreeView.CutSelection();
    }

    private void OnSelectInGraphAction(Vector2 position)
    {
      _nodeTreeView.SelectInGraph();
    }

    private void OnPasteAction(Vector2 position)
    {
      _nodeTreeView.PasteAtCenter();
    }

    private void OnRemoveSelectedAction(Vector2 position)
    {
      _nodeTreeView.RemoveSelectedNodes();
    }
  }
}
