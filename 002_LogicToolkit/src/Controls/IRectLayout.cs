using UnityEngine;

namespace Controls
{
    /// <summary>
    /// Layout that receives bounds, rebuilds itself and reports whether it is visible.
    /// </summary>
    internal interface IRectLayout
    {
        void CreateItemAt(Rect bounds);
        void RemoveSelectedItems();
        bool IsVisible();
    }
}
