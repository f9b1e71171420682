/*
 * Custom editor for ActionNode. During setup it caches one serialized property and puts an input
 * port in the node header. CreateElement later binds a headerless component element to that cached
 * property.
 */
using UnityEngine.UIElements;
using UnityEditor;
using Localization;
using Metadata;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(ActionNode))]
    internal class ActionNodeEditor : ExecuteNodeEditor
    {
        private SerializedProperty _OverrideIdProperty;

        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            // CreateElement binds this cached property, so that method depends on this setup step
            // having run first.
            _OverrideIdProperty = NodeProperty.FindPropertyRelative(StringTable.GetString702());

            // Port In.
            SerializedProperty propertyIn = NodeProperty.FindPropertyRelative(StringTable.GetString703());
            PortField actionNodePort = new PortField(propertyIn);

            GetNodeView().SetHeader(actionNodePort);
        }

        public override VisualElement CreateElement()
        {
            VisualElement element = new VisualElement();

            NodeComponentElement typeElement = new NodeComponentElement(this, null)
            {
                showHeader = false,
            };
            typeElement.BindSerializedProperty(_OverrideIdProperty);
            element.Add(typeElement);

            return element;
        }
    }
}
