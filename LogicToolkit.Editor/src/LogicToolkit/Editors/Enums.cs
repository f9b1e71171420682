/*
 * Shared enums for the editor. The [Flags] enums use power-of-two values so members combine with
 * bitwise OR, and their All members are the precomputed union of every single bit.
 */
using System;

namespace LogicToolkit.Editors
{
    [Flags]
    public enum AssemblySources
    {
        None = 0,
        Player = 1,
        Package = 2,
        Precompiled = 4,
        UnityEngine = 8,
        SystemAssembly = 16,
        /// <summary>
        /// 1 + 2 + 4 + 8 + 16, so All equals 31.
        /// </summary>
        All = Player | Package | Precompiled | UnityEngine | SystemAssembly,
    }

    internal enum CacheState
    {
        Unset,
        Null,
        Setted
    }

    internal enum GenericParameterType
    {
        Type,
        Method
    }

    [Flags]
    internal enum MoveKeys
    {
        /// <summary>
        /// Keys combine, so Up | Left gives 5 for a diagonal move.
        /// </summary>
        None = 0,
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 8,
    }

    internal enum NodeLayer
    {
        Normal,
        Group
    }

    public enum PortType
    {
        Input,
        Output,
        Reroute
    }

    /// <summary>
    /// There is no zero member, so default(ResizeDirection), which is 0, has no name.
    /// </summary>
    [Flags]
    internal enum ResizeDirection
    {
        Top = 0x1,
        Bottom = 0x2,
        Left = 0x4,
        Right = 0x8,
        /// <summary>
        /// Corners are unions of two edges; for example, TopLeft is 0x1 | 0x4 = 0x5.
        /// </summary>
        TopLeft = Top | Left,
        TopRight = Top | Right,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
    }

    internal enum SerializedPropertyEventType
    {
        Changed,
        Deleted,
    }

    internal enum SnapState
    {
        Off,
        On,
        InitOn,
    }

    [Flags]
    public enum TypeFilters
    {
        None = 0,
        SceneObject = 1,
        AssetObject = 2,
        Class = 4,
        Struct = 8,
        Interface = 16,
        Enum = 32,
        Primitive = 64,
        Delegate = 128,
        Attribute = 256,
        Static = 512,
        Abstract = 1024,
        Generic = 2048,
        /// <summary>
        /// The union of the twelve bits 1 through 2048 is 4095.
        /// </summary>
        All = SceneObject | AssetObject | Class | Struct | Interface | Enum | Primitive | Delegate | Attribute | Static | Abstract | Generic
    }

    internal enum VariableType
    {
        Single,
        List
    }
}
