/*
 * Declares internal contracts that other code implements, with no behavior of their own. Several
 * extend outside interfaces such as IEvaluator, IGraphObject and IBlackboardHost, so implementers
 * must satisfy both sets of members. The evaluator contracts go further: IAbortableEvaluator
 * builds on IOperationEvaluator and replaces its Check result type.
 */
using System;
using LogicToolkit;
using LogicToolkit.BehaviorTrees;
using Internal;

namespace Core
{
    internal interface IIdResolver
    {
        (long, long) ResolveId(UnityEngine.Object target);
    }

    [IgnoreGenerator]
    internal interface IPredicate<T>
    {
        bool AddCompletedHandler(T value);
    }

    internal interface IFlagged
    {
        bool IsEnabled();
    }

    [IgnoreGenerator]
    internal interface IOperationEvaluator : IEvaluator
    {
        LogicalOperation Check();
        bool IsSatisfied();
        void AddChangedHandler(Action handler);
        void SetSatisfiedChangedHandler(Action handler);
    }

    [IgnoreGenerator]
    internal interface IConditionCheck
    {
        bool Check();
    }

    [IgnoreGenerator]
    internal interface IValueCheck
    {
        bool AddCompletedHandler(bool value);
    }

    [IgnoreGenerator]
    internal interface IBlackboardOwner : IBlackboardHost
    {
        Blackboard Blackboard { get; }
    }

    internal interface IOutputSink : IOutputPort
    {
        void Commit();
    }

    [IgnoreGenerator]
    internal interface IGraphBehaviorHost : IGraphObject, IBlackboardHost
    {
        NodeGraphData GetGraph();
    }

    [IgnoreGenerator]
    internal interface IControllerHost : IGraphObject, IBlackboardHost
    {
        LogicController LogicController { get; }
    }

    [IgnoreGenerator]
    internal interface IAbortableEvaluator : IOperationEvaluator, IEvaluator
    {
        /// <summary>
        /// The new modifier hides IOperationEvaluator.Check, so a call through an
        /// IAbortableEvaluator reference returns AbortFlags, while the same object cast to
        /// IOperationEvaluator returns LogicalOperation.
        /// </summary>
        new AbortFlags Check();
        bool CanAbort();
        /// <summary>
        /// This returns void, unlike the bool-returning AddCompletedHandler(bool) in IValueCheck.
        /// </summary>
        void AddCompletedHandler(bool value);
    }
}
