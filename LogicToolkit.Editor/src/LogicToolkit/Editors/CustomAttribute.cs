namespace LogicToolkit.Editors
{
    /// <summary>
    /// Base attribute that binds the declaring type to an inspected type.
    /// </summary>
    public abstract class CustomAttribute : System.Attribute
    {
        /// <summary>
        /// Type that the attributed class handles.
        /// </summary>
        public readonly System.Type InspectedType;
        /// <summary>
        /// When true, every type derived from InspectedType is bound as well, unless a closer
        /// registration already covers it.
        /// </summary>
        public readonly bool UseForChildren = false;

        public CustomAttribute(System.Type inspectedType)
        {
            InspectedType = inspectedType;
        }

        public CustomAttribute(System.Type inspectedType, bool useForChildren)
        {
            InspectedType = inspectedType;
            UseForChildren = useForChildren;
        }
    }
}
