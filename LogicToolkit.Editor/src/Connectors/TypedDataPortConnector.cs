/*
 * For DataPortWithType fields, the data type is a serialized value kept on the port itself.
 * Setting it through TypeValue writes the property and at once refreshes the cached type, color
 * and tooltip.
 */
using System;
using UnityEditor;
using LogicToolkit;
using LogicToolkit.Editors;
using Reflection;
namespace Connectors;

[RepeatableNodeEditor(typeof(DataPortWithType), true)]
internal partial class TypedDataPortConnector : DataPortConnectorBase
{
    private SerializableTypeProperty typeProperty;

    public Type TypeValue() => typeProperty.Value;

    public void TypeValue(Type value)
    {
        typeProperty.Value = value;
        UpdateDataType();
    }

    protected override void InitializeDataType()
    {
        typeProperty = new SerializableTypeProperty(Property.FindPropertyRelative(DataPortWithType.Title));
    }

    protected override Type ResolveDataType()
    {
        return typeProperty.Value;
    }
}
