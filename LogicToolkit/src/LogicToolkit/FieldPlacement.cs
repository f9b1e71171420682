namespace LogicToolkit
{
    /// <summary>
    /// Where a field is shown on its node; fields without FieldPlacementAttribute are on the left.
    /// </summary>
    public enum FieldPlacement
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
    }
}
