/*
 * Shows a drop-down tree picker that displays a loading label while dataLoader builds the data
 * source asynchronously, then swaps in a searchable tree view with search already active.
 * ItemSelected is handed to the tree view, and Escape closes the window. Closing or destroying the
 * window raises Destroyed and cancels a load that is still running; that cancellation is
 * swallowed. dataLoader must be set before the GUI is created.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using System.Threading;

namespace LogicToolkit.Editors
{
    internal sealed class TreeViewPopupWindow : DropDownNonAuxWindow
    {
        public Action<Controls.TreeItemModel> ItemSelected;
        public Action Destroyed;

        Controls.SearchableTreeView<Controls.TreeItemView> treeView;
        internal Func<CancellationToken, Task<Controls.TreeViewDataSource>> dataLoader;
        CancellationTokenSource createGuiCancellationTokenSource;

        async void CreateGUI()
        {
            rootVisualElement.RegisterCallback<KeyDownEvent>(HandleWindowKeyDown);
            var loadingLabel = new Label(L10n.Tr(Localization.StringTable.GetString738())) {style = {unityTextAlign = TextAnchor.MiddleCenter}};
            loadingLabel.StretchToParentSize();
            rootVisualElement.Add(loadingLabel);

            createGuiCancellationTokenSource = new();
            // Kept in a local so the finally block disposes this load's source, even if the field
            // has changed by then.
            CancellationTokenSource createGuiCts = createGuiCancellationTokenSource;
            try
            {
                CancellationToken cancellationToken = createGuiCts.Token;
                Controls.TreeViewDataSource guiCreationTask = await dataLoader(cancellationToken);
                treeView = new Controls.SearchableTreeView<Controls.TreeItemView>(guiCreationTask!, ItemSelected) {style = {flexGrow = 1}};
                treeView.SearchActive = true;
                loadingLabel.RemoveFromHierarchy();
                rootVisualElement.Add(treeView);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                createGuiCts?.Dispose();
                // Clears the field only if it still refers to this load's source.
                if (createGuiCancellationTokenSource == createGuiCts) createGuiCancellationTokenSource = null;
            }
        }

        private void HandleWindowKeyDown(KeyDownEvent evt)
        {
            switch (evt.keyCode)
            {
                case KeyCode.Escape:
                    Close();
                    // Stops the event here, so Escape doesn't also reach other handlers once the
                    // window closes.
                    evt.StopPropagation();
                    break;
            }
        }

        void OnDestroy()
        {
            Destroyed?.Invoke();
            // Set only while a load is pending; cancelling it makes CreateGUI end quietly instead
            // of building a view into a destroyed window.
            if (createGuiCancellationTokenSource != null)
            {
                createGuiCancellationTokenSource.Cancel();
                createGuiCancellationTokenSource = null;
            }
        }

        internal void ShowAt(Rect activatorRect)
        {
            this.ShowDropDown(activatorRect, new Vector2(300f, 320f), null);
        }
    }
}
