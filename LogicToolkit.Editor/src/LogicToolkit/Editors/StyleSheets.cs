namespace LogicToolkit.Editors
{
    /// <summary>
    /// USS class names of the inspectors. Their text is hidden like the string table's and shown
    /// nowhere else in plain form, so each entry is the table's opaque token named after the holder
    /// and member.
    /// </summary>
    internal static class StyleSheets
    {
        public const string bindings_list_add_button = "<Localization:StyleSheets.bindings_list_add_button>";

        public const string data_override_section = "<Localization:StyleSheets.data_override_section>";
    }
}
