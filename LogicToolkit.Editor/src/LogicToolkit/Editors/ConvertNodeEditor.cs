/*
 * Lays a ConvertNode out as one control row, with the input port field first and the output port
 * field last. The settings button is hidden and there is no body element. Both port properties are
 * registered by path with AddIgnoreProperty.
 */
using LogicToolkit.Editors.Extensions;
using Metadata;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(ConvertNode), true)]
    class ConvertNodeEditor : ComputeNodeBaseEditor
    {
        protected override void OnSetupElement()
        {
            base.OnSetupElement();

            GetNodeView().ShowSettingsButton(false);
            var inputProperty = NodeProperty.FindPropertyRelative(ConvertNode.GetInputFieldName());
            var inputField = new PortField(inputProperty);
            // Inserting at index 0 puts the input before any controls the base class added, while
            // the output is appended after them.
            GetNodeView().GetControlRow().Insert(0, inputField);
            AddIgnoreProperty(inputProperty.propertyPath);

            var outputProperty = NodeProperty.FindPropertyRelative(ConvertNode.GetOutputFieldName());
            var outputField = new PortField(outputProperty);
            GetNodeView().GetControlRow().Add(outputField);
            AddIgnoreProperty(outputProperty.propertyPath);
        }

        private protected override Texture2D GetIconTexture()
        {
            // Uses the reference icon when no specific icon exists for the node type.
            var icon = MemberIcons.IconForTypeOrMember(NodeType);
            if (icon == MemberIcons.FallbackIcon)
                icon = MemberIcons.ReferenceIcon;
            return icon;
        }

        /// <summary>
        /// Returning null means the node has no body, so all of its content lives in the control
        /// row.
        /// </summary>
        public override VisualElement CreateElement() => null;
    }
}
