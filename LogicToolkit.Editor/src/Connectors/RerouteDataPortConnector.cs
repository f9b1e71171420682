/*
 * Reroute data ports keep their data type in a serialized type property on the port, not in a
 * field's generic argument. The connection rules here repeat those of DataPortConnectorBase and
 * hand the type test to DataPortConnectorBase.CanConnectTypes. SetRerouteType copies a connected
 * port's type into a reroute node's serialized data.
 */
using System;
using UnityEditor;
using LogicToolkit.Editors;
using Reflection;
using Controls;
using PropertyDrawers;
namespace Connectors;
using LogicToolkit;

[RepeatableNodeEditor(typeof(RerouteDataPort))]
internal partial class RerouteDataPortConnector : RerouteConnector, IDataPortConnector
{
    private Type dataType;
    private SerializableTypeProperty typeProperty;

    public Type DataType => dataType;

    /// <summary>
    /// Does nothing unless the node is a RerouteDataNode and the connector carries a data type.
    /// Then it writes that type into the node's reroute port under the same relative property name
    /// that OnInitialized reads.
    /// </summary>
    public static void SetRerouteType(Type nodeType, PortConnector connector, SerializedProperty nodeProperty)
    {
        if (nodeType == typeof(RerouteDataNode) && connector is IDataPortConnector dataPortConnector)
        {
            SerializedProperty portProperty = nodeProperty.FindPropertyRelative(LogicToolkit.RerouteNode<LogicToolkit.RerouteDataPort>.RerouteKey());
            SerializableTypeProperty portTypeProperty = new(portProperty.FindPropertyRelative(RerouteDataPort.DisplayName));
            portTypeProperty.Value = dataPortConnector.DataType;
        }
    }

    private protected override void OnInitialized()
    {
        base.OnInitialized();
        typeProperty = new SerializableTypeProperty(Property.FindPropertyRelative(RerouteDataPort.DisplayName));
        // The type property must exist before UpdateDataType reads it.
        UpdateDataType();
    }

    public void UpdateDataType()
    {
        // Reads the serialized value on each call, so color and tooltip only follow a type change
        // once this runs again.
        dataType = typeProperty.Value;
        PortColor = TypeDisplayUtility.GetColorForType(dataType ?? typeof(object));
        Tooltip = TypeDisplayUtility.GetTypeName(dataType, true);
    }

    public override bool IsConnectable(GraphEditor graphEditor, NodeEditor ownerNodeEditor, NodeEditor targetNodeEditor, PortConnector portConnector, PortType portType)
    {
        // Only the wire-kind check of RerouteConnector runs here; the data type is compared next,
        // using the other connector's resolved DataType.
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
    /// This mirrors DataPortConnectorBase: an output port is the source of the check, and an input
    /// port is the target.
    /// </summary>
    private bool IsDataTypeConnectable(Type otherType, PortType portType)
    {
        Type targetType = portType == PortType.Output ? otherType : DataType;
        Type sourceType = portType == PortType.Output ? DataType : otherType;
        return DataPortConnectorBase.CanConnectTypes(sourceType, targetType);
    }

    internal override bool CanConnectWireType(Type fieldType, PortType portType)
    {
        if (!base.CanConnectWireType(fieldType, portType))
        {
            return false;
        }
        // As in DataPortConnectorBase, fields deriving from DataPortWithType pass without a type
        // check.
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
