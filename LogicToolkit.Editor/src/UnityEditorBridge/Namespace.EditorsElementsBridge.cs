namespace LogicToolkit.Editors.ElementsBridge
{
    /// <summary>
    /// The project's files name this namespace in a using directive and use nothing from it.
    /// </summary>
    internal static class EditorsElementsBridgeNamespace
    {
    }
}
