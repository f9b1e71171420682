/*
 * Draws an execute node with its input port as the header and a small toggle button pinned to the
 * frame's top-left corner. The button is bound to the node's breakpoint field through a serialized
 * property binding, and the context menu offers the same value as a checked item. While the view
 * is on a panel, it listens to the editor's pause state and to the node's breakpoint-hit event. It
 * highlights the button only when a breakpoint is hit and the editor is paused. The node instance
 * it listens to is cached, rebound on attach and on play mode changes, and released on detach.
 */
using LogicToolkit.UnityEditorBridge.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors {

    [CustomNodeEditor(typeof(ExecuteNode), true)]
    partial class ExecuteNodeEditor : NodeEditor {

        static string minimalClass = UssClasses.ExecuteNodeEditor.Minimal;

        /// <summary>
        /// Set in OnSetupElement to the property named by GetInputPortFieldName, which becomes the
        /// header port field.
        /// </summary>
        SerializedProperty columnCountProperty;

        /// <summary>
        /// Set to the property named by GetBreakPointFieldName; the toggle button reads and writes
        /// it.
        /// </summary>
        SerializedProperty minimalProperty;

        /// <summary>
        /// The node instance that currently holds HandleExecutingChanged as a breakpoint-hit
        /// handler, or null when none is registered.
        /// </summary>
        ExecuteNode executeNode;

        VisualElement minimalButton;

        Connectors.SerializedPropertyBinding<bool> toggleManipulator;

        public bool IsEnabled => toggleManipulator.Value();

        public void SetEnabled(bool value) => toggleManipulator.SetValue(value);

        protected override void OnSetupElement() {
            base.OnSetupElement();

            columnCountProperty = NodeProperty.FindPropertyRelative(ExecuteNode.GetInputPortFieldName());
            minimalProperty = NodeProperty.FindPropertyRelative(ExecuteNode.GetBreakPointFieldName());
            PortField inputField = new PortField(columnCountProperty);
            GetNodeView().SetHeader(inputField);
            // The input port is drawn as the header port field, so it is excluded from the
            // content fields.
            AddIgnoreProperty(columnCountProperty.propertyPath);

            GetNodeView().RegisterCallback<AttachToPanelEvent>(HandleAttachToPanel);
            GetNodeView().RegisterCallback<DetachFromPanelEvent>(HandleDetachFromPanel);
            // On a play mode change, the managed reference is checked again and the handler moves
            // to the current instance if it differs.
            GetNodeView().AddManipulator(new Controls.PlayModeListener(HandlePlayStateChange));

            // Setup can run again on the same editor, and removing the earlier button keeps only
            // one button in the outline.
            if (minimalButton != null) {
                minimalButton.RemoveFromHierarchy();
                minimalButton = null;
            }
            minimalButton = new VisualElement {
                tooltip = L10n.Tr(L10nText.ExecuteNodeEditor_MinimalButton_Tooltip),
            };
            minimalButton.AddToClassList(minimalClass);
            // Pins the button's center to the top-left corner of the node frame with a zero
            // offset.
            minimalButton.AddManipulator(new Controls.AnchoredPositionManipulator(SpriteAlignment.Center, GetNodeView().GetFrame(), SpriteAlignment.TopLeft, default(Vector2)));
            toggleManipulator = new Connectors.SerializedPropertyBinding<bool>(minimalProperty, OnMinimalChanged);
            minimalButton.AddManipulator(toggleManipulator);
            GetNodeView().GetOutline().Add(minimalButton);
            // The breakpoint field is shown only through the button, so the generic property
            // fields skip it.
            AddIgnoreProperty(minimalProperty.propertyPath);

        }

        void HandleAttachToPanel(AttachToPanelEvent evt) {
            EditorApplication.pauseStateChanged += OnPauseStateChange;
            SubscribeExecuteNodeChanged();
            ExecuteNode currentExecuteNode = NodeProperty.managedReferenceValue as ExecuteNode;
            // Sets the first highlight without waiting for an event: it is on only when the node
            // reports a hit breakpoint and the editor is already paused.
            OnExecutingChanged(currentExecuteNode.IsBreakPointHit() && EditorApplication.isPaused);

        }

        void HandleDetachFromPanel(DetachFromPanelEvent evt) {
            EditorApplication.pauseStateChanged -= OnPauseStateChange;
            UnsubscribeExecuteNodeChanged();
        }

        void HandlePlayStateChange(PlayModeStateChange playModeStateChange) {
            SubscribeExecuteNodeChanged();
        }

        void SubscribeExecuteNodeChanged() {
            ExecuteNode newExecuteNode = NodeProperty.managedReferenceValue as ExecuteNode;
            // The same instance already has the handler, and adding it again would register it
            // twice.
            if (executeNode == newExecuteNode) return;
            UnsubscribeExecuteNodeChanged();
            executeNode = newExecuteNode;
            if (executeNode != null) {
                executeNode.AddBreakPointHitHandler(HandleExecutingChanged);
            }
        }

        void UnsubscribeExecuteNodeChanged() {
            if (executeNode != null) {
                executeNode.RemoveBreakPointHitHandler(HandleExecutingChanged);
                executeNode = null;
            }
        }

        void OnPauseStateChange(PauseState state) {
            ExecuteNode currentExecuteNode = NodeProperty.managedReferenceValue as ExecuteNode;
            OnExecutingChanged(currentExecuteNode.IsBreakPointHit() && state == PauseState.Paused);
        }

        void HandleExecutingChanged(bool executing) {
            // A hit reported while the editor runs gives no highlight; when the editor then
            // pauses, OnPauseStateChange checks IsBreakPointHit again and turns the highlight on.
            OnExecutingChanged(executing && EditorApplication.isPaused);
        }

        void OnExecutingChanged(bool executing) {
            minimalButton.EnableInClassList(UssClasses.ExecuteNodeEditor.Highlight, executing);
        }

        void OnMinimalChanged(bool minimal) {
            VisualElementBridge.SetChecked(minimalButton, minimal);
        }

        public override void OnContextualMenu(ContextualMenuPopulateEvent e) {
            base.OnContextualMenu(e);
            e.menu.AppendAction(L10n.Tr(L10nText.ExecuteNodeEditor_MinimalButton_Tooltip), OnMinimalMenu, OnMinimalStatus);
        }

        void OnMinimalMenu(DropdownMenuAction action) {
            // Flips the bound value, so the menu item and the button act on one property.
            toggleManipulator.SetValue(!toggleManipulator.Value());
        }

        DropdownMenuAction.Status OnMinimalStatus(DropdownMenuAction action) {
            // Shows the menu item checked while the bound value is true.
            return toggleManipulator.Value() ? DropdownMenuAction.Status.Checked : DropdownMenuAction.Status.Normal;
        }

    }

}
