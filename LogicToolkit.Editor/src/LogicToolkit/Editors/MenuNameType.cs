namespace LogicToolkit.Editors
{
    /// <summary>
    /// The way how type names are displayed in a popup
    /// </summary>
    public enum MenuNameType
    {
        /// <summary>
        /// Removes "Node" prefix and adds category prefix if display name
        /// was not specified
        /// </summary>
        Ajustment,

        /// <summary>
        /// Uses InspectorNameAttribute and removes all the spaces for
        /// types that do not have this attribute
        /// </summary>
        DisplayName,

        /// <summary>
        /// Removes "Node" suffix and adds category prefix if display name
        /// was not specified
        /// </summary>
        NodeDisplayName,

        /// <summary>
        /// Displays type full names
        /// </summary>
        Unprocessed
    }
}
