namespace LogicToolkit.Editors
{
    /// <summary>
    /// Names of serialized fields the inspectors look up.
    /// </summary>
    internal static class SerializedNames
    {
        /// <summary>
        /// The field that holds the LogicController of a LogicBehavior or LogicAsset.
        /// </summary>
        public const string Target = "_LogicController";
    }
}
