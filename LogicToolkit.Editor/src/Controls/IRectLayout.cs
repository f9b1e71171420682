using UnityEngine;

namespace Controls
{
    /// <summary>
    /// List that creates an item at a position, removes its selected items and tells whether that removal is possible.
    /// </summary>
    internal interface IRectLayout
    {
        void CreateItemAt(Rect bounds);
        void RemoveSelectedItems();
        bool CanRemoveSelected();
    }
}
