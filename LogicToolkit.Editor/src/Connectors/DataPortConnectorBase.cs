/*
 * Editor connectors for ports that carry a data type use this base to decide which wires may be
 * drawn and which existing wires must go when a port's type changes. On initialization it runs the
 * InitializeDataType hook and then UpdateDataType, which asks the subclass's ResolveDataType for
 * the type and recolors the port and its tooltip from it. Connection checks put the output side as
 * source, then accept an assignable type, an implicit numeric conversion, or a pair matched in
 * ConvertibleTypeRegistry.
 */
using LogicToolkit;
using LogicToolkit.Editors;
using PropertyDrawers;
using Reflection;
using Controls;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
namespace Connectors;

internal abstract partial class DataPortConnectorBase : WirePortConnector, IDataPortConnector
{
    /// <summary>
    /// Cached result of ResolveDataType; only UpdateDataType refreshes it, so it goes stale if the
    /// resolved source changes without that call.
    /// </summary>
    private Type dataType;

    public Type DataType => dataType;

    /// <summary>
    /// Empty by default; subclasses read serialized state here that ResolveDataType needs.
    /// </summary>
    protected virtual void InitializeDataType()
    {
    }

    protected abstract Type ResolveDataType();

    private protected override void OnInitialized()
    {
        base.OnInitialized();
        // Setup must come before the first resolve, since subclasses fill fields here that
        // ResolveDataType reads.
        InitializeDataType();
        UpdateDataType();
    }

    public void UpdateDataType()
    {
        dataType = ResolveDataType();
        // An unresolved (null) type gets the color of object, while the tooltip is still built
        // from the raw, possibly null, type.
        PortColor = TypeDisplayUtility.GetColorForType(dataType ?? typeof(object));
        Tooltip = TypeDisplayUtility.GetTypeName(dataType, true);
    }

    public override bool IsConnectable(GraphEditor graphEditor, NodeEditor ownerNodeEditor, NodeEditor targetNodeEditor, PortConnector portConnector, PortType portType)
    {
        // This calls the wire-kind check of WirePortConnector, not this class's override, because
        // the data type is then compared against the other connector's resolved DataType rather
        // than its field type.
        if (!base.CanConnectWireType(portConnector.FieldType, portType))
        {
            return false;
        }
        if (portConnector is not IDataPortConnector dataPortConnector)
        {
            return false;
        }
        return IsDataTypeConnectable(dataPortConnector.DataType, portType);
    }

    /// <summary>
    /// A null target accepts anything; otherwise the source must be assignable to the target or
    /// have an implicit numeric conversion to it.
    /// </summary>
    public static bool IsTypeCompatible(Type sourceType, Type targetType)
    {
        if (targetType is null || targetType.IsAssignableFrom(sourceType))
        {
            return true;
        }
        else if (Core.NumericConversions.IsImplicitConversion(sourceType, targetType))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Wider test used for new wires: it also accepts pairs that ConvertibleTypeRegistry can match.
    /// </summary>
    public static bool CanConnectTypes(Type sourceType, Type targetType)
    {
        if (IsTypeCompatible(sourceType, targetType))
        {
            return true;
        }
        else if (ConvertibleTypeRegistry.HasMatchingType(sourceType, targetType))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Collects the wires on this port whose types no longer fit once the port takes newType, and
    /// removes them through the graph editor's undo-aware removal.
    /// </summary>
    public void DisableIncompatiblePorts(GraphEditor graphEditor, Type newType)
    {
        if (graphEditor is null)
        {
            return;
        }
        using UnityEngine.Pool.PooledObject<HashSet<long>> pooledSet = UnityEngine.Pool.CollectionPool<HashSet<long>, long>.Get(out HashSet<long> incompatibleWires);
        foreach (long wireId in EnumerateWireIds())
        {
            graphEditor.GetGraphView().FindPortsForConnection(wireId, out PortField toField, out PortField fromField);
            // Wires whose port fields are not found in the graph view are left alone.
            if ((fromField is null) || (toField is null))
            {
                continue;
            }
            // newType takes this port's side of the wire: as an output it is the source, as an
            // input the target.
            Type fromType = PortType == PortType.Output ? newType : (fromField.PortConnector as IDataPortConnector).DataType;
            Type toType = PortType == PortType.Output ? (toField.PortConnector as IDataPortConnector).DataType : newType;
            // The check runs with the wire's source as source. A registry match needs a convert
            // node between the ports, so it does not keep a direct wire.
            if (!IsTypeCompatible(fromType, toType))
            {
                incompatibleWires.Add(wireId);
            }
        }
        // Removal happens after the loop, so the wires are not changed while they are enumerated.
        graphEditor.RemoveWiresWithUndo(incompatibleWires);
    }

    private bool IsDataTypeConnectable(Type otherType, PortType portType)
    {
        // With portType Output, this port's DataType is the source and the other type the target;
        // otherwise the roles swap. E.g. portType Output, DataType int, otherType float gives
        // CanConnectTypes(int, float).
        Type targetType = portType == PortType.Output ? otherType : DataType;
        Type sourceType = portType == PortType.Output ? DataType : otherType;
        return CanConnectTypes(sourceType, targetType);
    }

    internal override bool CanConnectWireType(Type fieldType, PortType portType)
    {
        if (!base.CanConnectWireType(fieldType, portType))
        {
            return false;
        }
        // Field types deriving from DataPortWithType pass without a data type check; any other
        // field must be a DataPort<> whose element type is then checked.
        if (typeof(LogicToolkit.DataPortWithType).IsAssignableFrom(fieldType))
        {
            return true;
        }
        if (!LogicToolkit.TypeUtility.HasGenericType(fieldType, typeof(DataPort<>), true))
        {
            return false;
        }
        Type portDataType = DataPortTypeResolver.GetDataPortType(fieldType);
        return IsDataTypeConnectable(portDataType, portType);
    }
}
