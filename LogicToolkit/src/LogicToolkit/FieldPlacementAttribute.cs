using System;

namespace LogicToolkit
{
    /// <summary>
    /// Places the marked field at the given position; one per field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field,
                    AllowMultiple = false)]
    [IgnoreGenerator]
    public class FieldPlacementAttribute : Attribute
    {
        public readonly FieldPlacement Placement;

        public FieldPlacementAttribute(FieldPlacement placement)
        {
            Placement = placement;
        }
    }
}
