namespace LogicToolkit.Editors
{
    /// <summary>
    /// USS class names of the node editors. Their text is hidden like the string table's and shown
    /// nowhere else in plain form, so each entry is the table's opaque token named after the holder
    /// and member.
    /// </summary>
    internal static class UssClasses
    {
        internal static class ExecuteNodeEditor
        {
            public const string Minimal = "<Localization:UssClasses.ExecuteNodeEditor.Minimal>";

            public const string Highlight = "<Localization:UssClasses.ExecuteNodeEditor.Highlight>";
        }
    }
}
