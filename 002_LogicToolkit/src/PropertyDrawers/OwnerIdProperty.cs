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

    public SerializedProperty Property2() => property;

    /// <summary>
    /// Pairs the referenced owner object with the stored id; the setter writes both halves back to
    /// their properties.
    /// </summary>
    public Internal.OwnerIdKey Value3() => new(ownerProperty.objectReferenceValue, idProperty.Value3());

    public void Value2(Internal.OwnerIdKey value)
    {
        ownerProperty.objectReferenceValue = value.Owner;
        idProperty.Value2(value.Id);
    }

    public OwnerIdProperty(SerializedProperty source)
    {
        property = source;
        ownerProperty = source.FindPropertyRelative(StringTable.GetString115());
        idProperty = new SerializedUniqueId(source.FindPropertyRelative(StringTable.GetString116()));
    }
}
