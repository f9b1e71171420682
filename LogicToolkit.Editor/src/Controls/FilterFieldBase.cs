using UnityEngine.UIElements;

namespace Controls
{
    /// <summary>
    /// The filter of a tree view data source: it says whether it narrows the items, whether an
    /// item passes, and builds the view that edits it.
    /// </summary>
    internal interface FilterFieldBase
    {
        bool IsNarrowed { get; }

        bool Matches(TreeItemModel item);

        VisualElement CreateView(TreeViewDataSource provider);
    }
}
