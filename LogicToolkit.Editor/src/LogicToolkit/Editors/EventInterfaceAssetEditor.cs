/*
 * Custom inspector for EventInterfaceAsset that shows the asset's blackboard property as a
 * DataItemListView titled with that property's localized display name.
 */
using LogicToolkit.UnityEditorBridge.Extensions;
using PropertyDrawers;
using UnityEditor;

namespace LogicToolkit.Editors
{
    [CustomEditor(typeof(EventInterfaceAsset))]
    sealed class EventInterfaceAssetEditor : Editor
    {
        public override UnityEngine.UIElements.VisualElement CreateInspectorGUI()
        {
            var paritclesProperty = serializedObject.FindProperty(EventInterfaceAsset.GetBlackboardPropertyName());
            var visualElement = new DataItemListView(paritclesProperty, null, paritclesProperty.GetLocalizedDisplayName());
            return visualElement;
        }
    }
}
