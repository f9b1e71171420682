/*
 * Builds the right-click menu for a drag source element. Each entry forwards to one method on the
 * source passed to the constructor, and the copy, paste and rebuild entries also take a predicate
 * from that same source. The handlers ignore the click position they receive.
 */
using Localization;

using Metadata;

using Reflection;

using UnityEngine;
using UnityEngine.UIElements;

namespace Connectors
{
    class GraphContextMenu : ContextMenuManager
    {
        DragSourceElement m_Source;

        public GraphContextMenu(DragSourceElement source)
        {
            // The source must be stored before the entries are added, because the predicate
            // arguments below are read from m_Source.
            m_Source = source;

            // Each entry passes Normal and then a fallback status. The rebuild entry passes Hidden
            // where the others pass Disabled, and the refresh entry passes no predicate.
            AddMenuAction(StringTable.GetString229(), OnCopyAndRefresh, m_Source.HasBothComponents, StringTable.GetString229(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString230(), OnCopy, m_Source.HasBothComponents, StringTable.GetString230(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString729(), OnPaste, m_Source.CanPasteComponent, StringTable.GetString583(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddMenuAction(StringTable.GetString730(), OnRefresh, null, null, null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Disabled, true);
            AddSeparator(null);
            AddMenuAction(StringTable.GetString125(), OnRebuild, m_Source.IsEditable, StringTable.GetString125(), null, DropdownMenuAction.Status.Normal, DropdownMenuAction.Status.Hidden, true);

            StopEventPropagation = true;
        }

        void OnCopyAndRefresh(Vector2 position)
        {
            m_Source.CopyAndRefresh();
        }

        void OnCopy(Vector2 position)
        {
            m_Source.CopyToClipboard();
        }

        void OnPaste(Vector2 position)
        {
            m_Source.PasteFromClipboard();
        }

        void OnRefresh(Vector2 position)
        {
            m_Source.RequestRefresh();
        }

        void OnRebuild(Vector2 position)
        {
            m_Source.RequestRebuild();
        }
    }
}
