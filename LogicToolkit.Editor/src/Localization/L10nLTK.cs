namespace Localization
{
    /// <summary>
    /// Named texts of the type picker. The product's text is hidden like the string table's, so each
    /// entry is the table's opaque token named after the holder and member.
    /// </summary>
    internal static class L10nLTK
    {
        public const string TypePicker_AssemblySources = "<Localization:L10nLTK.TypePicker_AssemblySources>";

        public const string TypePicker_TypeFilters = "<Localization:L10nLTK.TypePicker_TypeFilters>";

        public const string TypeSearchWindow_PathSeparator = "<Localization:L10nLTK.TypeSearchWindow_PathSeparator>";
    }
}
