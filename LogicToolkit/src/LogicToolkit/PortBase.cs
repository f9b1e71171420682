using System;
using System.Collections.Generic;
using System.Diagnostics;
using Core;
using EncodedStrings;
using Internal;
using LogicToolkit;
using UnityEngine;

namespace LogicToolkit
{
    /// <summary>
    /// Base type that implements a port.
    /// </summary>
    public abstract class Port : PortBase, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Serialized key names come from the string table rather than literal text.
        /// </summary>
        internal static string GetWireKey() => StringTable.GetString85();

        [SerializeField]
        private List<TypedManagedReference<Wire>> _ConnectedWires = new();

        /// <summary>
        /// Returns the number of connections to the port.
        /// </summary>
        public int ConnectedWiresCount => _ConnectedWires.Count;

        /// <summary>
        /// Gets Wire ID of the connection destination.
        /// </summary>
        /// <param name="index">Index of connection destination to get</param>
        /// <returns>Wire ID of connection destination</returns>
        public long GetConnectedWireIdAt(int index) => _ConnectedWires[index]?.GetRid() ?? -2L;

        /// <summary>
        /// Gets the wire of the connection destination.
        /// </summary>
        /// <param name="index">Index of connection destination to get</param>
        /// <returns>Wire of connection destination</returns>
        public Wire GetConnectedWireAt(int index) => _ConnectedWires[index]?.GetTyped();
        
        /// <summary>
        /// Deletes the specified Wire ID.
        /// </summary>
        /// <param name="wireIds">List of Wire IDs</param>
        public void DeleteWireIds(List<long> wireIds)
        {
            var dirty = false;
            for(var i = _ConnectedWires.Count - 1; i >= 0; i--)
            {
                if(wireIds.Contains(_ConnectedWires[i].GetRid()))
                {
                    _ConnectedWires.RemoveAt(i);
                    dirty = true;
                }
            }
            if(dirty)
            {
                GetName();
            }
        }

        /// <summary>
        /// Is called when the wire of the connection destination is updated.
        /// </summary>
        private protected virtual void GetName()
        {
        }

        /// <summary>
        /// Rebuilds caches after deserialization, since the wire list may have changed.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            GetName();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }
    }

    /// <summary>
    /// Type that implements a port.
    /// </summary>
    [IgnoreGenerator]
    [HideInVariableMenu]
    public abstract class PortBase : IPredicate<NodeRecord>
    {
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NodeRecord _Owner;

        internal NodeRecord GetOwner() => _Owner;

        private void SetOwner(NodeRecord owner) => _Owner = owner;

        /// <summary>
        /// Node of this component.
        /// </summary>
        public Node Node => GetOwner()?.GetManagedReference();

        /// <summary>
        /// Links the port to its owning record and registers it there; always returns false.
        /// </summary>
        bool IPredicate<NodeRecord>.AddCompletedHandler(NodeRecord owner)
        {
            SetOwner(owner);
            GetOwner().AddPort(this);
            return false;
        }
    }
}
namespace Internal
{
    [AttributeUsage(AttributeTargets.Field)]
    internal class InlineFieldAttribute : PropertyAttribute
    {
        public InlineFieldAttribute() : base(true)
        {
        }
    }

    // Defines extension methods
    internal static class WireExtensions
    {
        /// <summary>
        /// Returns the first connected wire of type T0, or null; throws on a null port.
        /// </summary>
        public static T0 GetConnectedWire<T0>(this IInputPort inputPort) where T0 : Wire
        {
            if(inputPort == null)
            {
                throw new ArgumentNullException(StringTable.GetString38());
            }

            for(var i = 0; i < inputPort.ConnectedWiresCount; i++)
            {
                if(inputPort.GetConnectedWireAt(i) is T0 connectedWire)
                {
                    return connectedWire;
                }
            }
            return null;
        }

        public static T0 GetConnectedWire<T0>(this IOutputPort outputPort) where T0 : Wire
        {
            if(outputPort == null)
            {
                throw new ArgumentNullException(StringTable.GetString38());
            }

            for(var i = 0; i < outputPort.ConnectedWiresCount; i++)
            {
                if(outputPort.GetConnectedWireAt(i) is T0 connectedWire)
                {
                    return connectedWire;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The wire types that the port can connect to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [IgnoreGenerator]
    internal class AllowedWireTypesAttribute : Attribute
    {
        /// <summary>
        /// List of wire types that can be connected.
        /// </summary>
        public readonly Type[] WireTypes;

        /// <summary>
        /// Initializes the attribute.
        /// </summary>
        public AllowedWireTypesAttribute(params Type[] wireTypes)
        {
            // Kept as given; the params array may be empty.
            WireTypes = wireTypes;
        }
    }
}
