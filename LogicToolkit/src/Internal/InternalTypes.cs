/*
 * Declares small internal contracts and two serializable structs used as plain data.
 * LogicalCondition pairs a LogicalOperation with an Invert flag, and ValuePair holds a generic
 * When and Then value. The interfaces only fix signatures. Some pair an add method with a remove
 * method for handlers, and IChangeListener takes ids in the same (long, long) shape that
 * IIdResolver returns.
 */
using System;
using System.Collections.Generic;
using LogicToolkit;

namespace Internal
{
    /// <summary>
    /// Serializable with public fields, so both fields are stored when the struct is serialized.
    /// </summary>
    [Serializable]
    [IgnoreGenerator]
    internal struct LogicalCondition
    {
        public bool Invert;
        public LogicalOperation LogicalOperation;
    }

    [IgnoreGenerator]
    internal interface IActionHandler
    {
        void OnAction();
    }

    internal interface IActionNotifier
    {
        void AddCompletedHandler(Action handler);
        void RemoveCompletedHandler(Action handler);
    }

    [IgnoreGenerator]
    internal interface IActivatable
    {
        /// <summary>
        /// IsActive can be both read and set, and the handlers registered below take a bool
        /// argument.
        /// </summary>
        bool IsActive { get; set; }
        void AddCompletedHandler(Action<bool> handler);
        void RemoveCompletedHandler(Action<bool> handler);
    }

    [IgnoreGenerator]
    internal interface IIdentifiable<T>
    {
        T Id { get; }
    }

    internal interface INamed
    {
        string GetName();
    }

    internal interface ITaskExecutor
    {
        TaskStatus OnExecute();
    }

    internal interface IValueProvider
    {
        SubGraphCaller GetProvidedValue();
    }

    internal interface IResettable
    {
        void Reset();
    }

    [IgnoreGenerator]
    internal interface IBindable
    {
        GraphRunner GetTarget();
        void SetTarget(GraphRunner target);
        void Validate();
    }

    internal interface IValueSource<T>
    {
        T GetValue();
    }

    /// <summary>
    /// Generic over both types, so each pairing of When and Then types is a distinct struct type.
    /// </summary>
    [Serializable]
    internal struct ValuePair<TWhen, TThen>
    {
        public TWhen When;
        public TThen Then;
    }

    internal interface INodeFactory
    {
        FunctionDefinitionMap CreateNode();
    }

    internal interface IChangeListener
    {
        /// <summary>
        /// Receives a source and a target object plus a list of id pairs matching the tuple shape
        /// of IIdResolver.ResolveId.
        /// </summary>
        void NotifyChanged(UnityEngine.Object source, UnityEngine.Object target, List<(long, long)> changedIds);
    }

    [IgnoreGenerator]
    internal interface ISignalReceiver
    {
        void Apply();
    }

    [IgnoreGenerator]
    internal interface IRefreshable
    {
        void Refresh();
    }
}
