namespace LogicToolkit.Nodes
{
    /// <summary>
    /// Keeps the namespace that GraphCanvas and CommentPanel import; none of its types came with the first commit.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace LogicToolkit.Editors.Nodes
{
    /// <summary>
    /// Keeps the namespace that the variable node editors import; none of its types came with the first commit.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
