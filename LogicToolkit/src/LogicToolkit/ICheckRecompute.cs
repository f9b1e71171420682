namespace LogicToolkit
{
    /// <summary>
    /// A component hosted by a ComputeNode that tells whether the node must compute again.
    /// </summary>
    [IgnoreGenerator]
    public interface ICheckRecompute
    {
        bool OnCheckRecompute();
    }
}
