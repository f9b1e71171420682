/*
 * Builds pooled editor-side connectors for serialized port fields and decides which ports may be
 * wired together. CreateFromProperty resolves the field behind a SerializedProperty and picks a
 * concrete connector subclass registered for the field type. It classifies the port as reroute,
 * input or output by interface, fills a pooled instance and then calls OnInitialized. Subclasses
 * store the wires through the abstract members. The base class compares AllowedWireTypes lists for
 * compatibility, applies PortArity rules for multiple wires, and invokes registered change
 * handlers on refresh or on a disconnect the subclass reports. Get wraps the connector with the
 * pool's Release, and releasing it clears its handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using Reflection;
using UnityEditor;
using UnityEngine;

namespace LogicToolkit.Editors
{
    public abstract class PortConnector
    {
        internal static readonly Vector2 RightDirection = Vector2.right;

        /// <summary>
        /// Pool keyed by concrete connector type; its release action clears change handlers so a
        /// reused connector never calls listeners added by its previous user.
        /// </summary>
        private static TypedObjectPool<PortConnector> s_PortConnectorPool = new TypedObjectPool<PortConnector>(null, portConnector => portConnector.ClearChangeHandlers(), null, true, 10, 10000);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SerializedProperty m_Property;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FieldInfo m_FieldInfo;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type m_FieldType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Type[] m_ConnectableWireTypes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PortType m_PortType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Color m_Color = Color.white;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Tooltip = StringTable.GetString0();

        public SerializedProperty Property { get => m_Property; private set => m_Property = value; }
        public FieldInfo FieldInfo { get => m_FieldInfo; private set => m_FieldInfo = value; }
        public Type FieldType { get => m_FieldType; private set => m_FieldType = value; }
        public Type[]  ConnectableWireTypes   { get => m_ConnectableWireTypes;   private set => m_ConnectableWireTypes = value; }
        /// <summary>
        /// Requires ConnectableWireTypes to be non-null and non-empty; it is null when the field
        /// type has no AllowedWireTypes attribute.
        /// </summary>
        public Type    MainConnectableWireType => ConnectableWireTypes[0];
        public PortType PortType                { get => m_PortType; private set => m_PortType = value; }

        /// <summary>
        /// A reroute port is treated as an output when it acts as the connecting side; input and
        /// output ports map to themselves.
        /// </summary>
        public PortType ConnectorPortType => PortType == PortType.Reroute ? PortType.Output : PortType;

        public Color PortColor
        {
            get => m_Color;
            protected set => m_Color = value;
        }

        public string Tooltip
        {
            get => m_Tooltip;
            protected set => m_Tooltip = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Action m_OnConnectionsChanged = null;

        /// <summary>
        /// Runs at the end of CreateFromProperty after Property, FieldInfo, FieldType, PortType and
        /// ConnectableWireTypes are set, so overrides can read all of them.
        /// </summary>
        private protected virtual void OnInitialized()
        {
        }

        /// <summary>
        /// Gets called when the connector is returned to the pool.
        /// </summary>
        private protected virtual void ClearChangeHandlers()
        {
            // Assigning null drops every handler at once, so handlers added through
            // AddChangeHandler do not carry over into the next use from the pool.
            m_OnConnectionsChanged = null;
        }

        /// <summary>
        /// Adds a handler that is called when the connections changed for this port.
        /// </summary>
        internal void AddChangeHandler(Action handler)
        {
            m_OnConnectionsChanged += handler;
        }

        /// <summary>
        /// Removes a handler that is called when the connections changed for this port.
        /// </summary>
        internal void RemoveChangeHandler(Action handler)
        {
            m_OnConnectionsChanged -= handler;
        }

        /// <summary>
        /// The bool from ApplyWireConnection is discarded and no change handlers run here; handlers
        /// run only through RefreshForEditor or DisconnectWire.
        /// </summary>
        internal void ConnectWire(long nodeId, PortType portType)
        {
            ApplyWireConnection(nodeId, portType);
        }

        internal void RefreshForEditor(GraphEditor graphEditor)
        {
            // The subclass hook runs before the handlers so they observe the refreshed state.
            OnEditorRefresh(graphEditor);
            m_OnConnectionsChanged?.Invoke();
        }

        internal virtual void OnEditorRefresh(GraphEditor graphEditor)
        {
        }

        internal void DisconnectWire(long nodeId, PortType portType)
        {
            // Whether anything is removed is up to the subclass in ShouldRaiseChanged; this method
            // only notifies handlers when that call returns true.
            if (ShouldRaiseChanged(nodeId, portType))
            {
                m_OnConnectionsChanged?.Invoke();
            }
        }

        internal bool SupportsMultipleWires(Type wireType, PortType newPortType)
        {
            // A field marked with InterfaceMarkerAttribute never takes multiple wires, whatever
            // the wire type's attribute says.
            if (FieldInfo.IsDefined(typeof(Internal.InterfaceMarkerAttribute), false))
                return false;

            if (wireType != null)
            {
                // check the editor attribute
                // if the attribute is not available, assume its true anyway
                Internal.PortArityAttribute wireEditorAttribute = Core.AttributeCache.GetAttribute<Internal.PortArityAttribute>(wireType);
                if (wireEditorAttribute != null)
                {
                    // Inputs use MultiInput, while outputs and reroutes use MultiOutput. A null
                    // wire type, a missing attribute or any other port type falls through to true.
                    switch (newPortType)
                    {
                        case PortType.Input:
                            return wireEditorAttribute.MultiInput;
                        case PortType.Output:
                        case PortType.Reroute:
                            return wireEditorAttribute.MultiOutput;
                    }
                }
            }

            return true; // by default we allow to change
        }

        internal bool AllowsMultipleConnections(PortType newPortType)
        {
            // With two or more wire types, multiple connections are allowed without checking
            // attributes; for example, [A, B] gives true, while [A] defers to A's PortArity
            // attribute.
            if (ConnectableWireTypes.Length >= 2)
                return true;
            else
                return SupportsMultipleWires(MainConnectableWireType, newPortType);
        }

        internal void RebuildAllPorts()
        {
            // Only the Input and Output sides are rebuilt; a reroute port is covered by these two
            // calls rather than its own.
            RebuildPort(PortType.Input);
            RebuildPort(PortType.Output);
        }

        internal bool ContainsWire(PortType portType, long nodeId)
        {
            try
            {
                // Any exception from the subclass lookup, including a null id array reaching
                // Contains, is turned into false.
                return GetConnectedWireIds(portType).Contains(nodeId);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lazy iterator that runs nothing until enumerated. A reroute yields its input ids
        /// followed by its output ids, with duplicates kept.
        /// </summary>
        internal IEnumerable<long> EnumerateWireIds()
        {
            switch (PortType)
            {
                case PortType.Input:
                    foreach (long nodeId in GetConnectedWireIds(PortType.Input))
                        yield return nodeId;
                    break;
                case PortType.Output:
                    foreach (long nodeId in GetConnectedWireIds(PortType.Output))
                        yield return nodeId;
                    break;
                case PortType.Reroute:
                    foreach (long nodeId in GetConnectedWireIds(PortType.Input))
                        yield return nodeId;
                    foreach (long nodeId in GetConnectedWireIds(PortType.Output))
                        yield return nodeId;
                    break;
            }
        }

        internal static PortConnector CreateFromProperty(SerializedProperty property)
        {
            // Returns null without touching the pool when the property is null or no connector
            // type is registered for the field type.
            if (property == null)
                return null;

            FieldInfo fieldInfo = ScriptAttributeUtilityBridge.GetFieldInfoFromProperty(property, out Type fieldType);
            Type portConnectorType = TypeAttributeCache<RepeatableNodeEditorAttribute, PortConnector>.GetAttributedType(fieldType);

            if (portConnectorType == null)
                return null;

            // Input is the fallback when the field implements none of the port interfaces. The
            // reroute check comes first, so a type implementing both IReroutePort and IInputPort
            // counts as Reroute.
            PortType portType = PortType.Input;
            if (typeof(LogicToolkit.IReroutePort).IsAssignableFrom(fieldType))
                portType = PortType.Reroute;
            else if (typeof(IInputPort).IsAssignableFrom(fieldType))
                portType = PortType.Input;
            else if (typeof(IOutputPort).IsAssignableFrom(fieldType))
                portType = PortType.Output;

            PortConnector portConnector = s_PortConnectorPool.Get(portConnectorType);
            portConnector.Property = property;
            portConnector.FieldInfo = fieldInfo;
            portConnector.FieldType = fieldType;
            portConnector.PortType = portType;
            portConnector.ConnectableWireTypes = GetWireTypes(fieldType);
            portConnector.OnInitialized();
            return portConnector;
        }

        internal static Type FindSharedWireType(PortConnector portConnector1, PortConnector portConnector2)
        {
            // Returns the first type in connector 1's order that connector 2 also lists; for
            // example, [Int, Float] against [Float, Int] gives Int. It returns null when nothing
            // is shared.
            Type[] connectableWireTypes1 = portConnector1.ConnectableWireTypes;
            Type[] connectableWireTypes2 = portConnector2.ConnectableWireTypes;
            foreach (Type wireType in connectableWireTypes1)
            {
                if (connectableWireTypes2.Contains(wireType))
                    return wireType;
            }

            return null;
        }

        internal static Type[] GetWireTypes(Type wireType)
        {
            // Null when the type has no AllowedWireTypes attribute; callers must handle that case.
            return Core.AttributeCache.GetAttribute<Internal.AllowedWireTypesAttribute>(wireType)?.WireTypes;
        }

        /// <summary>
        /// Indicates if this port can connect with the given port connector.
        /// By default the port connector depends on the type of field.
        /// For example an integer cannot connect to a string.
        /// </summary>
        public virtual bool IsConnectable(GraphEditor graphEditor, NodeEditor ownerNodeEditor, NodeEditor targetNodeEditor, PortConnector portConnector, PortType portType)
        {
            // The base check ignores both editors and the graph and tests only the other
            // connector's field type against this port's side.
            return CanConnectWireType(portConnector.FieldType, portType);
        }

        /// <summary>
        /// Gets the port connector.
        /// Port connectors are pooled and should be returned to the pool after usage.
        /// </summary>
        public static PooledObject<PortConnector> Get(SerializedProperty property, out PortConnector portConnector)
        {
            // The out parameter is assigned before the wrapper is built, so callers get the
            // connector (or null) and the wrapper holding the pool's Release together.
            return new PooledObject<PortConnector>(portConnector = CreateFromProperty(property), s_PortConnectorPool.Release);
        }

        /// <summary>
        /// Releases the port connector back to the pool.
        /// </summary>
        internal static void ReleaseConnector(PortConnector portConnector)
        {
            s_PortConnectorPool.Release(portConnector);
        }

        internal virtual bool CanConnectWireType(Type type, PortType portType)
        {
            // An input side only accepts IOutputPort types, and an output or reroute side only
            // accepts IInputPort types.
            switch (portType)
            {
                case PortType.Input:
                    if (!typeof(IOutputPort).IsAssignableFrom(type))
                        return false;
                    break;
                case PortType.Output:
                case PortType.Reroute:
                    if (!typeof(IInputPort).IsAssignableFrom(type))
                        return false;
                    break;
            }

            // Input compares this field (target) with the other type (required), and Output does
            // the reverse. Reroute sets both to the other type, so the equality check below
            // rejects it unless that type is itself a reroute port.
            Type targetType   = portType == PortType.Input ? FieldType : type;
            Type requiredType = portType == PortType.Output ? FieldType : type;

            // if the targetType is a reroute port we still allow any connections
            if (targetType == requiredType && !typeof(LogicToolkit.IReroutePort).IsAssignableFrom(targetType))
                return false;

            // Example: an input field whose wire types are [int], against an output type with
            // [int, float], finds int in both lists and returns true. Any null list returns false.
            Type[] targetWireTypes   = GetWireTypes(targetType);   // get types the target type can connect with
            Type[] requiredWireTypes = GetWireTypes(requiredType); // check if supported wire types can be implemented by the required type

            if (targetWireTypes == null || requiredWireTypes == null)
                return false;

            foreach (Type wireType in targetWireTypes)
            {
                if (requiredWireTypes.Contains(wireType))
                    return true;
            }

            return false;
        }

        internal virtual bool IsEditorCompatible(GraphEditor graphEditor)
        {
            return true;
        }

        #region interface

        internal abstract IEnumerable<SerializedProperty> EnumerateProperties();

        internal abstract bool IsTypeConnectable(PortType portType, Type type);

        internal abstract bool HasConnectableWires(PortType portType);

        /// <summary>
        /// Indicates if this port connection should notify when connections changes.
        /// </summary>
        private protected abstract bool ShouldRaiseChanged(long nodeId, PortType portType);

        /// <summary>
        /// Gets the connected wires, represented by id.
        /// </summary>
        internal abstract long[] GetConnectedWireIds(PortType portType);

        /// <summary>
        /// The result is ignored by ConnectWire.
        /// </summary>
        private protected abstract bool ApplyWireConnection(long nodeId, PortType portType);

        /// <summary>
        /// Called by RebuildAllPorts once with Input and once with Output.
        /// </summary>
        internal abstract void RebuildPort(PortType portTypeSide);
        #endregion interface
    }
}
