namespace LogicToolkit
{
    /// <summary>
    /// Maps normalized time t to a progress value.
    /// </summary>
    [IgnoreGenerator]
    public interface IEasingFunction
    {
        float Ease(float t);
    }
}
