namespace LogicToolkit
{
    /// <summary>
    /// Marks an object that holds a graph: an asset or a player.
    /// </summary>
    [IgnoreGenerator]
    public interface IGraphObject
    {
    }
}
