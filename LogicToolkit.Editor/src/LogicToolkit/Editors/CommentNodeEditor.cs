/*
 * Editor for CommentNode: it sets a sort order of 1000, starts the node collapsed and shows the
 * comment as a multiline text field bound to the node's comment property.
 */
using UnityEngine.UIElements;
using UnityEditor.UIElements;
using UnityEditor;

namespace LogicToolkit.Editors
{
    [CustomNodeEditor(typeof(CommentNode))]
    internal class CommentNodeEditor : NodeEditor
    {
        private protected override void OnInitializeView()
        {
            base.OnInitializeView();

            sortOrder = 1000;

            SetCollapsed(true);
        }

        public override VisualElement CreateElement()
        {
            SerializedProperty property = NodeProperty.FindPropertyRelative(CommentNode.CommentPropertyName);
            TextField field = new TextField
            {
                multiline = true
            };

            // Do not select text the content when focused.
            field.selectAllOnFocus = false;
            // Clicking into the text would otherwise also select everything on mouse release.
            field.selectAllOnMouseUp = false;
            field.BindProperty(property);

            // Stops context menu population from bubbling past the text field to its ancestor
            // elements.
            field.RegisterCallback<ContextualMenuPopulateEvent>(evt => evt.StopPropagation());

            return field;
        }
    }
}
