using Localization;

using LogicToolkit;

using Metadata;

using UnityEditor;

namespace PropertyDrawers
{
	/// <summary>
	/// Reads and writes a graph reference through its asset and id child properties.
	/// </summary>
	struct GraphReferenceProperty : IValueProperty<Blackboard2.GraphReference>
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

		public SerializedProperty Property2() => m_Property;

		public Blackboard2.GraphReference Value3()
		{
			// An asset that is not a FunctionGraphAssetBase is read as null.
			return new Blackboard2.GraphReference(m_AssetProp.objectReferenceValue as FunctionGraphAssetBase, m_IdProp.longValue);
		}

		public void Value2(Blackboard2.GraphReference value)
		{
			m_AssetProp.objectReferenceValue = (UnityEngine.Object)value.GetAsset();
			m_IdProp.longValue = value.GetId();
		}
	}
}
