/*
 * Adapts a serialized property to IValueProperty for FunctionGraphReference. It caches two child
 * properties, an object reference to the graph asset and a long graph id, and converts between
 * them and the struct value.
 */
using Localization;

using LogicToolkit;

using Metadata;

using UnityEditor;

namespace PropertyDrawers
{
	struct GraphReferenceProperty : IValueProperty<Internal.FunctionGraphReference>
	{
		readonly SerializedProperty m_Property;
		readonly SerializedProperty m_AssetProp;
		readonly SerializedProperty m_IdProp;

		public GraphReferenceProperty(SerializedProperty property)
		{
			m_Property = property;
			m_AssetProp = property.FindPropertyRelative(StringTable.GetString153());
			m_IdProp = property.FindPropertyRelative(StringTable.GetString161());
		}

		public SerializedProperty GetProperty() => m_Property;

		public Internal.FunctionGraphReference GetValue()
		{
			// An asset that is not a FunctionGraphAssetBase reads back as null through the as
			// cast.
			return new Internal.FunctionGraphReference(m_AssetProp.objectReferenceValue as FunctionGraphAssetBase, m_IdProp.longValue);
		}

		public void SetValue(Internal.FunctionGraphReference value)
		{
			m_AssetProp.objectReferenceValue = value.Asset;
			m_IdProp.longValue = value.GraphId;
		}
	}
}
