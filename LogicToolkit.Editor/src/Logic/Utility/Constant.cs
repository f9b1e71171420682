namespace Logic.Utility
{
    /// <summary>
    /// Pieces joined into USS class names, as in DetailViewBase's header class + "-icon".
    /// </summary>
    internal static class Constant
    {
        public const string DASH = "-";

        public const string ICON = "icon";
    }
}
