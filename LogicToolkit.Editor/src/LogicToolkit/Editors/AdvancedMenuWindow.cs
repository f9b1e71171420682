/*
 * Keeps at most one drop-down menu window open, loads its content asynchronously, and then
 * replaces a loading label with a searchable popup view. Show closes any open instance before it
 * creates, configures and displays a new 300 by 320 window. CreateGUI awaits the loader with a
 * token that OnDestroy cancels, so a window closed during loading stops without building the view.
 * Choosing an item closes the window and invokes the selection and close callbacks. OnDisable
 * invokes the close callback only when the view reports no selection in progress. Escape closes
 * the window.
 */
using App.Blackboard.Data;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    internal sealed class AdvancedMenuWindow : DropDownNonAuxWindow
    {
        static AdvancedMenuWindow instance;

        Func<CancellationToken, Task<MenuSearcher>> loadTreeViewAsync;
        string[] styleSheets;

        public Action<AdvancedMenuItem> ItemSelected;
        public Action Closed;
        public VisualElement ExtraContent;

        MenuPopupView treeView;
        CancellationTokenSource createGuiCancellationToken;

        public static void Show(Rect position, Func<CancellationToken, Task<MenuSearcher>> loadTreeViewAsync, Action<AdvancedMenuItem> onElementSelected, Action onWindowClosed = null, VisualElement customHeader = null, PopupLocation[] popupLocationPreferences = null, params string[] styleSheets)
        {
            if (instance != null)
            {
                // The old window is closed first, so a callback from it never runs against the
                // replacement.
                instance.Close();
                instance = null;
            }

            instance = CreateInstance<AdvancedMenuWindow>();
            instance.loadTreeViewAsync = loadTreeViewAsync;
            instance.styleSheets = styleSheets;
            instance.ItemSelected = onElementSelected;
            instance.Closed = onWindowClosed;
            instance.ExtraContent = customHeader;
            instance.ShowDropDown(position, new Vector2(300, 320), popupLocationPreferences);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // If the view reports a selection in progress, OnTreeElementChosen invokes Closed
            // itself, so it is skipped here.
            if (treeView == null || !treeView.IsSelecting)
            {
                Closed?.Invoke();
            }
        }

        void OnTreeElementChosen(AdvancedMenuItem treeElement)
        {
            Close();

            // ItemSelected has no null check, so Show must receive a non-null onElementSelected.
            ItemSelected.Invoke(treeElement);
            Closed?.Invoke();
        }

        async void CreateGUI()
        {
            StyleSheetLoader.ApplyStyleSheets(rootVisualElement);
            rootVisualElement.AddToClassList(StringTable.GetString629());
            rootVisualElement.RegisterCallback<KeyDownEvent>(OnKeyDown);

            Label loadingLabel = new Label(L10n.Tr(StringTable.GetString738()))
            {
                style = { unityTextAlign = TextAnchor.MiddleCenter }
            };
            loadingLabel.StretchToParentSize();

            rootVisualElement.Add(loadingLabel);

            createGuiCancellationToken = new CancellationTokenSource();
            // The local copy lets the finally block clear the field only while it still holds this
            // source, because OnDestroy may already have set it to null.
            CancellationTokenSource cancellationTokenSource = createGuiCancellationToken;

            MenuSearcher sourceTreeView = null;

            try
            {
                CancellationToken cancellationToken = cancellationTokenSource.Token;
                sourceTreeView = await loadTreeViewAsync(cancellationToken);
                // If the loader finishes without checking the token, this check still stops the
                // GUI from being built after OnDestroy has cancelled.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                // The source is disposed on every path, including cancellation, and is not used
                // after this point.
                cancellationTokenSource?.Dispose();
                if (createGuiCancellationToken == cancellationTokenSource)
                    createGuiCancellationToken = null;
            }

            loadingLabel.RemoveFromHierarchy();

            MenuPopupView popupView = new MenuPopupView(sourceTreeView);
            popupView.SetSearchFocused(true);
            popupView.style.flexGrow = 1;
            treeView = popupView;

            treeView.ItemSelected += OnTreeElementChosen;

            if (styleSheets != null)
            {
                foreach (string sheet in styleSheets)
                {
                    StyleSheetLoader.ApplyStyleSheet(treeView, sheet);
                }
            }

            if (ExtraContent != null)
            {
                // Custom header content is added to the view's toolbar rather than to the root.
                treeView.ToolbarElement.Add(ExtraContent);
            }

            rootVisualElement.Add(treeView);
        }

        private void OnKeyDown(KeyDownEvent keyDownEvent)
        {
            switch (keyDownEvent.keyCode)
            {
                case KeyCode.Escape:
                    Close();
                    keyDownEvent.StopPropagation();
                    break;
            }
        }

        void OnDestroy()
        {
            if (createGuiCancellationToken != null)
            {
                // The pending load in CreateGUI is cancelled, and that method's finally block
                // disposes the source.
                createGuiCancellationToken.Cancel();
                createGuiCancellationToken = null;
            }
        }
    }
}
