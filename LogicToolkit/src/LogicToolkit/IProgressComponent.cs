namespace LogicToolkit
{
    /// <summary>
    /// A component that reports its activity and progress through a ProgressPlayer.
    /// </summary>
    [IgnoreGenerator]
    public interface IProgressComponent
    {
        ProgressPlayer ProgressPlayer { get; }
    }
}
