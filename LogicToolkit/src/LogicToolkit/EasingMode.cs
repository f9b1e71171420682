namespace LogicToolkit
{
    /// <summary>
    /// Which part of an easing curve is applied.
    /// </summary>
    public enum EasingMode
    {
        In = 0,
        Out = 1,
        InOut = 2,
    }
}
