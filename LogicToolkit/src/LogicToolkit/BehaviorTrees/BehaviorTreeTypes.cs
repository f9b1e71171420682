/*
 * Declares enums for behavior-tree state, abort scope and decorator mode, and an abort callback
 * interface.
 */
using System;

namespace LogicToolkit.BehaviorTrees
{
    /// <summary>
    /// Values are powers of two, so Self | LowerPriority gives 3.
    /// </summary>
    [Flags]
    public enum AbortFlags
    {
        None = 0,
        Self = 1,
        LowerPriority = 2,
    }

    internal enum BehaviorTreeState
    {
        Stopped = 0,
        Running = 1,
        Paused = 2,
        Success = 3,
        Failure = 4,
    }

    internal enum DecoratorMode
    {
        Evaluate = 0,
        LoopCheck = 1,
    }

    [IgnoreGenerator]
    public interface IAbortReceiver
    {
        void OnAbort();
    }
}
