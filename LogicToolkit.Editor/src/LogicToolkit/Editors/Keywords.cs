namespace LogicToolkit.Editors
{
    /// <summary>
    /// Words the inspectors join into button and menu texts. The product's text is hidden like the
    /// string table's, so each entry is the table's opaque token named after the holder and member.
    /// </summary>
    internal static class Keywords
    {
        public const string Add = "<Localization:Keywords.Add>";

        public const string Create = "<Localization:Keywords.Create>";

        public const string Asset = "<Localization:Keywords.Asset>";
    }
}
