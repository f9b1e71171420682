using System;

namespace LogicToolkit
{
    /// <summary>
    /// The calls on which a service runs its component; can be combined.
    /// </summary>
    [Flags]
    public enum CallMethods
    {
        OnActivated = 1,
        OnDeactivated = 2,
        OnUpdate = 4,
    }
}
