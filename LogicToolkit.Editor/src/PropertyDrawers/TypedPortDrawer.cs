/*
 * Drawer that creates a typed port connector from its property's port field on initialization,
 * then releases it and clears the field on bind. TypedConnector returns null if the created
 * connector is of another kind.
 */
using LogicToolkit.Editors;
using UnityEditor;
using LogicToolkit;
using Connectors;
namespace PropertyDrawers;
using Reflection;

internal partial class TypedPortDrawer : ReferenceFieldBase<TypedPortDrawer>
{
    private TypedDataPortConnector typedConnector;

    public TypedDataPortConnector TypedConnector() => typedConnector;

    private void TypedConnector(TypedDataPortConnector value) => typedConnector = value;

    protected override void Initialize()
    {
        base.Initialize();
        TypedConnector(PortConnector.CreateFromProperty(Property.FindPropertyRelative(Core.PortArgument<DataPortWithType>.PortLabel)) as TypedDataPortConnector);
    }

    protected override void OnBind()
    {
        PortConnector.ReleaseConnector(TypedConnector());
        TypedConnector(null);
    }
}
