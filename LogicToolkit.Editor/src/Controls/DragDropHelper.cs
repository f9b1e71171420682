/*
 * Helpers for list-view drag-and-drop. One reads back the source list view that the editor's
 * DragAndDrop generic data holds under a fixed key. The other finds the visual element shown for a
 * given item index.
 */
using UnityEditor;
using UnityEngine.UIElements;

namespace Controls
{
    internal static class DragDropHelper
    {
        public const string SourceViewDataKey = "__unity-drag-and-drop__source-view";
        
        public static BaseListView GetDraggedListView()
        {
            return DragAndDrop.GetGenericData(SourceViewDataKey) as BaseListView;
        }
        
        /// <summary>
        /// Returns null when the index has no row. For reorderable rows it returns the first child
        /// of the reorderable-item container, or the row itself if no container is found. Otherwise
        /// it returns the row root.
        /// </summary>
        public static VisualElement GetReorderableItem(BaseListView source, int index)
        {
            VisualElement sourceItem = source.GetRootElementForIndex(index);
            
            if (sourceItem == null)
            {
                return null;
            }
            
            if (sourceItem.ClassListContains(BaseListView.reorderableItemUssClassName))
            {
                VisualElement container = sourceItem.Q(null, BaseListView.reorderableItemContainerUssClassName);
                
                if (container == null)
                {
                    return sourceItem;
                }
                
                return container.hierarchy.ElementAt(0);
            }
            
            return sourceItem;
        }
    }
}
