/*
 * Draws a task node whose body is a NodeComponentElement bound to the task component property.
 * Each time that element rebuilds its content, the completed output port is added. The result port
 * is added too unless the component's type carries HideResultFieldAttribute.
 */
using Metadata;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(TaskNode))]
    class TaskNodeEditor : ExecuteNodeEditor
    {
        SerializedProperty m_TaskProperty;

        protected override void OnSetupElement()
        {
            base.OnSetupElement();
            // CreateElement binds to this property, so it relies on OnSetupElement having run
            // first.
            m_TaskProperty = NodeProperty.FindPropertyRelative(TaskNode.ComponentFieldName);
        }

        public override VisualElement CreateElement()
        {
            var container = new VisualElement();
            var taskTypeContainer = new NodeComponentElement(this, null)
            {
                ContentRebuilt = OnTaskTypeContentCreated,
                showHeader = false
            };
            taskTypeContainer.BindSerializedProperty(m_TaskProperty);
            container.Add(taskTypeContainer);
            return container;
        }

        void OnTaskTypeContentCreated(NodeContentContainer container)
        {
            // If the node's managed reference is null, or reading it throws, no ports are added.
            try
            {
                if (NodeProperty.managedReferenceValue == null)
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            var portProp = NodeProperty.FindPropertyRelative(TaskNode.CompletedPortName);
            var executePortField = new PortField(portProp);
            executePortField.ConfigureField(null, portProp);
            container.AddField(portProp, executePortField);

            var nodeComponent = ManagedReferenceEditor<DefaultSettings>.GetReference(m_TaskProperty) as NodeComponent;
            // The attribute lookup includes inherited attributes. When the reference is not a
            // NodeComponent, taskTypeAttrs is null and the result port is shown.
            var taskTypeAttrs = nodeComponent?.GetType().GetCustomAttributes(typeof(HideResultFieldAttribute), true);
            if (taskTypeAttrs == null || taskTypeAttrs.Length == 0)
            {
                // result field
                var resultPortProp = NodeProperty.FindPropertyRelative(TaskNode.ResultPortName);
                var resultPortField = new PortField(resultPortProp);
                resultPortField.ConfigureField(null, resultPortProp);
                container.AddField(resultPortProp, resultPortField);
            }
        }
    }
}
