/*
 * Shows a group node on the group layer with sort order 1001 and no body content. Its background
 * tint is bound to the node's color field. A context menu item opens a color picker that writes
 * the chosen color through the same binding, which then tints the view again. The nodes it groups
 * are the ones the canvas finds inside its layout rectangle.
 */
using System.Collections.Generic;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors {

    [CustomNodeEditor(typeof(GroupNode))]
    partial class GroupNodeEditor : NodeEditor {

        Connectors.SerializedPropertyBinding<Color> colorManipulator;

        private protected override void OnInitializeView() {
            base.OnInitializeView();
            SetLayer(NodeLayer.Group);
            sortOrder = 1001;
        }

        protected override void OnSetupElement() {

            base.OnSetupElement();

            colorManipulator = new Connectors.SerializedPropertyBinding<Color>(NodeProperty.FindPropertyRelative(GroupNode.GetColorFieldName()), OnBackgroundColorChanged);
            GetNodeView().AddManipulator(colorManipulator);

            GetNodeView().UseBodyRect = true;
            // The content area does not take pointer events itself.
            GetNodeView().contentContainer.pickingMode = PickingMode.Ignore;
        }

        internal override IEnumerable<Metadata.NodeElement> GetNodeViews() {
            // Membership is worked out from the current layout on every call, so moving or
            // resizing the group changes the result.
            foreach (Metadata.NodeElement nodeView in GetNodeView().Canvas.GetNodesInRect(GetNodeView().layout)) {
                yield return nodeView;
            }
        }

        public override void OnContextualMenu(ContextualMenuPopulateEvent e) {
            base.OnContextualMenu(e);
            e.menu.AppendAction(L10n.Tr(L10nText.GroupNodeEditor_OnContextualMenu_ChangeBackgroundColor), OnBackgroundColorMenu, DropdownMenuAction.Status.Normal);
        }

        void OnBackgroundColorMenu(DropdownMenuAction action) {
            // The picker opens with the current color and reports each pick to SetBackgroundColor.
            ColorPickerBridge.Show(SetBackgroundColor, colorManipulator.Value(), false, false);
        }

        void OnBackgroundColorChanged(Color value) {
            GetNodeView().SetTint(value);
        }

        void SetBackgroundColor(Color value) {
            colorManipulator.SetValue(value);
        }

        public override VisualElement CreateElement() {
            return null;
        }
    }

}
