namespace LogicToolkit.UnityEditorBridge
{
    /// <summary>
    /// Side of the activating rect on which a drop-down window opens.
    /// </summary>
    public enum PopupLocation
    {
        Below,
        Left,
        Right,
    }
}
