/*
 * DataPort<> fields get their element type from the field type, read once at initialization and
 * returned from the cache on every resolve.
 */
using System;
using LogicToolkit;
using PropertyDrawers;
using Reflection;
namespace Connectors;

[RepeatableNodeEditor(typeof(DataPort<>), true)]
internal partial class GenericDataPortConnector : DataPortConnectorBase
{
    private Type portDataType;

    protected override void InitializeDataType()
    {
        portDataType = DataPortTypeResolver.GetDataPortType(FieldType);
    }

    protected override Type ResolveDataType()
    {
        return portDataType;
    }
}
