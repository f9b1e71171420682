namespace LogicToolkit.Editors
{
    /// <summary>
    /// Names of editor icons looked up with EditorGUIUtility.FindTexture. The names are hidden like
    /// the string table's texts, so each entry is the table's opaque token named after the holder and
    /// member.
    /// </summary>
    internal static class ObjectPath
    {
        public const string UnityIconAdd = "<Localization:ObjectPath.UnityIconAdd>";
    }
}
