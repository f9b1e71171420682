namespace LogicToolkit
{
    /// <summary>
    /// When a compute node computes again: on every read, once per frame, once per executing node
    /// or component, or only when an input has changed (Dirty).
    /// </summary>
    public enum RecomputeMode
    {
        Always = 0,
        Frame = 1,
        Node = 2,
        Component = 3,
        Dirty = 4,
    }
}
