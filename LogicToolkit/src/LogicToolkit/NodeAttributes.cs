using System;

namespace LogicToolkit
{
    /// <summary>
    /// Kind flags of a node.
    /// </summary>
    [Flags]
    public enum NodeAttributes
    {
        Unique = 1,
        DontDelete = 2,
        UI = 4,
    }
}
