namespace LogicToolkit
{
    /// <summary>
    /// How a node's size is set along one axis.
    /// </summary>
    public enum ResizeMode
    {
        Manual = 0,
        Auto = 1,
        Configurable = 2,
    }
}
