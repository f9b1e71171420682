namespace LogicToolkit
{
    /// <summary>
    /// How widely a linked blackboard instance is shared: for the whole run, for the loaded
    /// scenes, or while it is referenced.
    /// </summary>
    public enum BlackboardDataLinkShareType
    {
        Global = 0,
        Scene = 1,
        ReferenceCounter = 2,
    }
}
