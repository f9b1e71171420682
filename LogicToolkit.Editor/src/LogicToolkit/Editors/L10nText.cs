namespace LogicToolkit.Editors
{
    /// <summary>
    /// Named texts of the node editors, passed through L10n.Tr. The product's text is hidden like the
    /// string table's, so each entry is the table's opaque token named after the holder and member.
    /// </summary>
    internal static class L10nText
    {
        public const string MissingNodeEditor_HelpBox_Text = "<Localization:L10nText.MissingNodeEditor_HelpBox_Text>";

        public const string GroupNodeEditor_OnContextualMenu_ChangeBackgroundColor = "<Localization:L10nText.GroupNodeEditor_OnContextualMenu_ChangeBackgroundColor>";

        public const string ExecuteNodeEditor_MinimalButton_Tooltip = "<Localization:L10nText.ExecuteNodeEditor_MinimalButton_Tooltip>";
    }
}
