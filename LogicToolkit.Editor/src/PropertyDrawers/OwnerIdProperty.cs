/*
 * Reads and writes an owner-and-id pair stored as two child serialized fields: an object reference
 * and a unique id. GetValue builds a new key from both on each call and SetValue writes both, so
 * the struct holds only property handles and no copy of the value.
 */
using UnityEditor;
using LogicToolkit;
using Metadata;
namespace PropertyDrawers;
using Connectors;
using Localization;

internal partial struct OwnerIdProperty : IValueProperty<Internal.OwnerIdKey>
{
    private readonly SerializedProperty property;
    private readonly SerializedProperty ownerProperty;
    private readonly SerializedUniqueId idProperty;

    public SerializedProperty GetProperty() => property;

    public Internal.OwnerIdKey GetValue() => new(ownerProperty.objectReferenceValue, idProperty.GetValue());

    public void SetValue(Internal.OwnerIdKey value)
    {
        ownerProperty.objectReferenceValue = value.Owner;
        idProperty.SetValue(value.Id);
    }

    public OwnerIdProperty(SerializedProperty source)
    {
        property = source;
        ownerProperty = source.FindPropertyRelative(StringTable.GetString115());
        idProperty = new SerializedUniqueId(source.FindPropertyRelative(StringTable.GetString116()));
    }
}
