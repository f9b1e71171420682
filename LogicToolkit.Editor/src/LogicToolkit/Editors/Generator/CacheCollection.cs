/*
 * Enums for the script generator. ScriptTypeFilters has one bit per ScriptType in the same order,
 * so member t maps to 1 << (int)t; for example, Tween (5) maps to 32.
 */
using System;

namespace LogicToolkit.Editors.Generator
{
    internal enum EnabledState
    {
        None,
        All,
        Mixed
    }

    internal enum InfoState
    {
        None,
        Update,
        New,
        Info,
        Warning,
        Error
    }

    [Flags]
    internal enum ScriptTypeFilters
    {
        None = 0,
        Get = 1,
        Set = 2,
        NewInstance = 4,
        Invoke = 8,
        Event = 16,
        Tween = 32,
        Await = 64,
    }

    internal enum ScriptType
    {
        Get,
        Set,
        NewInstance,
        Invoke,
        Event,
        Tween,
        Await,
    }
}
