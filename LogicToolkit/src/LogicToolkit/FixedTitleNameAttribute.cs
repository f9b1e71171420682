using System;

namespace LogicToolkit
{
    /// <summary>
    /// Enforces a title name to the node when the node is declared.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [IgnoreGenerator]
    public class FixedTitleNameAttribute : Attribute
    {
        public readonly string Title;

        public FixedTitleNameAttribute(string title)
        {
            Title = title;
        }
    }

}
