/*
 * A dropdown editor window for picking a script entry from a searchable menu and, when the tabbed
 * layout is requested, a script type from a member tree scoped to an analyzer assembly. Show
 * closes any earlier instance held in the static field, then stores the callbacks and loader
 * delegates before calling ShowDropDown. CreateGUI later builds placeholder labels and runs
 * ReadScripts, plus ReadMembers in tabbed mode, concurrently; each loader swaps its placeholder
 * for real content once its data arrives. One CancellationTokenSource is shared by these steps:
 * OnDestroy cancels it so pending loads stop, and CreateGUI's finally block disposes it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Generator;
using Metadata;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    internal class SelectScriptWindow : DropDownNonAuxWindow
    {
        /// <summary>
        /// The window most recently opened through Show, which closes it before creating a new one,
        /// so Show keeps at most one open.
        /// </summary>
        private static SelectScriptWindow _window;
        /// <summary>
        /// Loader delegates assigned by Show before ShowDropDown, because CreateGUI reads them as
        /// soon as the window builds its UI.
        /// </summary>
        private Func<CancellationToken, Task<MenuSearcher>> _searchFunc;
        private Func<ScriptKey[], CancellationToken, Task<TreeViewDataSource>> _membersFunc;
        private string[] _styleSheets;
        /// <summary>
        /// Invoked by OnSelected without a null check, so Show's itemSelected must be non-null if a
        /// menu item can be picked.
        /// </summary>
        public Action<AdvancedMenuItem> ScriptSelected;
        /// <summary>
        /// Receives the assembly currently chosen in the dropdown (null when no analyzer assemblies
        /// exist), the clicked type item and this window.
        /// </summary>
        public Action<AssemblyInfo, ScriptTypeItem, SelectScriptWindow> ScriptChosen;
        public Action Closed;
        /// <summary>
        /// Added to the search view's toolbar inside ReadScripts, so it only appears if set before
        /// the scripts finish loading.
        /// </summary>
        public VisualElement ExtraContent;
        private bool _showTabbedMenu;
        private MenuPopupView _itemSearchView;
        private EnumToolbarField<SelectScriptTabType> _selectedTabType;
        /// <summary>
        /// Created in CreateGUI, cancelled and cleared by OnDestroy, disposed in CreateGUI's
        /// finally block.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private VisualElement _loadingScreen;
        private VisualElement _errorScreen;
        private AssemblyDropdown _categories;

        private SearchableTreeView<TreeItemView> _categoryTreeView;

        internal static void Show(
            Rect sourceRect, 
            bool showTabbedMenu,
            Func<CancellationToken, Task<MenuSearcher>> readScriptAsync,
            Func<ScriptKey[], CancellationToken, Task<TreeViewDataSource>> membersAsync,
            Action<AdvancedMenuItem> itemSelected, 
            Action<AssemblyInfo, ScriptTypeItem, SelectScriptWindow> callback,
            Action onClosed = null, 
            params string[] styleSheets)
        {
            if (_window != null)
            {
                _window.Close();
                _window = null;
            }

            _window = CreateInstance<SelectScriptWindow>();
            _window.ScriptSelected = itemSelected;
            _window.ScriptChosen = callback;
            _window.Closed = onClosed;
            _window._showTabbedMenu = showTabbedMenu;
            _window._searchFunc = readScriptAsync;
            _window._membersFunc = membersAsync;
            _window._styleSheets = styleSheets;
            // Opens as a 300 by 320 dropdown anchored to sourceRect.
            _window.ShowDropDown(sourceRect, new Vector2(300, 320), null);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            // Runs whenever the window is disabled, which includes closing by Escape, by a
            // selection, or by Show replacing it.
            Closed?.Invoke();
        }

        private void OnSelected(AdvancedMenuItem menuItem)
        {
            ScriptSelected(menuItem);
            // The window closes right after the callback, so picking a menu item is a one-shot
            // action.
            Close();
        }
        
        /// <summary>
        /// Cancellation from either loader is swallowed below; other exceptions are not caught
        /// here.
        /// </summary>
        private async void CreateGUI()
        {
            StyleSheetLoader.ApplyStyleSheets(rootVisualElement);
            rootVisualElement.AddToClassList(StringTable.GetString629());
            rootVisualElement.RegisterCallback<KeyDownEvent>(OnKeyDownEvent);

            if (_showTabbedMenu)
            {
                _selectedTabType = new EnumToolbarField<SelectScriptTabType>
                {
                    style = { flexGrow = 1 },
                };
                _selectedTabType.RegisterValueChangedCallback(evt => { ScriptableSingleton<UserSettings>.instance.SetSelectScriptTabType(evt.newValue); });
                // Restores the saved tab without notifying, so the change callback above does not
                // write the same value back.
                _selectedTabType.SetValueWithoutNotify(ScriptableSingleton<UserSettings>.instance.GetSelectScriptTabType());
                rootVisualElement.Add(_selectedTabType);

                _loadingScreen = new Label(L10n.Tr(StringTable.GetString738()))
                {
                    style =
                    {
                        unityTextAlign = TextAnchor.MiddleCenter
                    }
                };
                _loadingScreen.StretchToParentSize();
                // Placeholder for the Scripts tab until ReadScripts replaces it with the search
                // view.
                _selectedTabType.SetOptionContent(SelectScriptTabType.Scripts, _loadingScreen);
                
                _errorScreen = new Label(L10n.Tr(StringTable.GetString738()))
                {
                    style =
                    {
                        unityTextAlign = TextAnchor.MiddleCenter
                    }
                };
                _errorScreen.StretchToParentSize();
                // Placeholder for the Members tab until ReadMembers replaces it with the tree
                // container.
                _selectedTabType.SetOptionContent(SelectScriptTabType.Members, _errorScreen);
            }
            else
            {
                _loadingScreen = new Label(L10n.Tr(StringTable.GetString738()))
                {
                    style =
                    {
                        unityTextAlign = TextAnchor.MiddleCenter
                    }
                };
                _loadingScreen.StretchToParentSize();
                rootVisualElement.Add(_loadingScreen);
            }
            _cancellationTokenSource = new CancellationTokenSource();
            // A local copy keeps the source reachable for disposal even if OnDestroy clears the
            // field while the loads are awaited.
            var cancellationTokenSource = _cancellationTokenSource;
            try
            {
                var ct = cancellationTokenSource.Token;
                var readScriptTask = ReadScripts(ct);
                if (_showTabbedMenu)
                {
                    var readMembersTask = ReadMembers(ct);
                    // Both loads run at once; WhenAll rethrows a cancellation from either one.
                    await Task.WhenAll(readScriptTask, readMembersTask);
                }
                else
                {
                    await readScriptTask;
                }
                ct.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    // The field is cleared only if it still refers to this source and not to one
                    // that replaced it.
                    if (_cancellationTokenSource == cancellationTokenSource)
                    {
                        _cancellationTokenSource = null;
                    }
                }
            }
        }

        private void OnFocus()
        {
            if (_categoryTreeView != null)
            {
                _categoryTreeView.TreeView.ClearSelection();
            }
        }

        /// <summary>
        /// Awaits the searcher, wraps it in a MenuPopupView wired to OnSelected, applies any extra
        /// style sheets and ExtraContent, then swaps the loading placeholder for the view.
        /// </summary>
        private async Task ReadScripts(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            var searchResult = await _searchFunc(ct);
            var itemSearchView = new MenuPopupView(searchResult);
            itemSearchView.SetSearchFocused(true);
            itemSearchView.style.flexGrow = 1;
            _itemSearchView = itemSearchView;
            _itemSearchView.ItemSelected += OnSelected;
            
            if (_styleSheets != null)
            {
                foreach (var styleSheet in _styleSheets)
                {
                    StyleSheetLoader.ApplyStyleSheet(_itemSearchView, styleSheet);
                }
            }
            if (ExtraContent != null)
            {
                _itemSearchView.ToolbarElement.Add(ExtraContent);
            }

            // In tabbed mode this placeholder is the Scripts tab content, which SetOptionContent
            // below then replaces.
            if (_loadingScreen != null)
            {
                _loadingScreen.RemoveFromHierarchy();
                _loadingScreen = null;
            }

            if (_showTabbedMenu)
            {
                _selectedTabType.SetOptionContent(SelectScriptTabType.Scripts, _itemSearchView);
            }
            else
            {
                rootVisualElement.Add(_itemSearchView);
            }
        }
        
        /// <summary>
        /// Only called in tabbed mode, since it uses _selectedTabType without a check; the raw
        /// member catalog is converted by _membersFunc into the tree's data source.
        /// </summary>
        private async Task ReadMembers(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            var rawTree = await GeneratorHelper.GetMemberCatalogAsync();
            ct.ThrowIfCancellationRequested();
            var membersTree = await _membersFunc(rawTree, ct);
            
            var container = new VisualElement()
            {
                style =
                {
                    flexGrow = 1
                }
            };
            var toolbar = new Toolbar();
            container.Add(toolbar);
            
            _categories = new AssemblyDropdown()
            {
                style = { flexGrow = 1 },
            };
            // Persists the chosen assembly path, skips assemblies flagged IsNew, and stores a
            // fixed table string when the value is cleared.
            _categories.RegisterValueChangedCallback(evt =>
            {
                var assembly = evt.newValue;
                if (assembly != null)
                {
                    if (!assembly.IsNew)
                    {
                        ScriptableSingleton<UserSettings>.instance.SetSelectedGenerateAssembly(assembly.Path);
                    }
                }
                else
                {
                    ScriptableSingleton<UserSettings>.instance.SetSelectedGenerateAssembly(StringTable.GetString0());
                }
            });
            
            toolbar.Add(_categories);

            // Restores the saved assembly by path, falling back to the first one; for example, if
            // the saved path matches none of three assemblies, the first is selected, and with
            // none the value stays null.
            AssemblyInfo selectedAssembly = null;
            var assemblies = GeneratorHelper.GetAnalyzerAssemblies();
            var selectedPath = ScriptableSingleton<UserSettings>.instance.GetSelectedGenerateAssembly();
            foreach (var assembly in assemblies)
            {
                if (selectedPath == assembly.Path)
                {
                    selectedAssembly = assembly;
                    break;
                }
            }
            if (selectedAssembly == null && assemblies.Count > 0)
            {
                selectedAssembly = assemblies[0];
            }
            // Set without notifying, so restoring does not overwrite the saved path.
            _categories.SetValueWithoutNotify(selectedAssembly);
            
            _categoryTreeView = new SearchableTreeView<TreeItemView>(membersTree, OnMemberClicked)
            {
                style = { flexGrow = 1 }
            };
            _categoryTreeView.SearchActive = true;
            container.Add(_categoryTreeView);
            
            // Null-conditional because the placeholder exists only if built in CreateGUI.
            _errorScreen?.RemoveFromHierarchy();
            _errorScreen = null;
            
            _selectedTabType.SetOptionContent(SelectScriptTabType.Members, container);

        }

        private void OnMemberClicked(TreeItemModel obj)
        {
            // Only ScriptTypeItem nodes trigger ScriptChosen; clicks on other tree nodes are
            // ignored.
            if (obj is ScriptTypeItem item)
            {
                ScriptChosen(_categories.value, item, this);
            }
        }

        private void OnKeyDownEvent(KeyDownEvent evt)
        {
            var keyboardEvent = evt;
            switch (keyboardEvent.keyCode)
            {
                case KeyCode.Escape:
                    Close();
                    // Stops the event so parent elements do not also handle Escape.
                    evt.StopPropagation();
                    break;
            }
        }
        
        private void OnDestroy()
        {
            // Cancels the loads still pending; disposal is left to CreateGUI's finally block.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = null;
            }
        }
    }
}

namespace Reflection
{
    /// <summary>
    /// A class-only attribute whose two constructors forward the target type, and optionally the
    /// inherit flag, to CustomAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class TargetTypeAttribute : LogicToolkit.Editors.CustomAttribute
    {
        public TargetTypeAttribute(Type type) : base(type)
        {

        }

        public TargetTypeAttribute(Type type, bool inherit) : base(type, inherit)
        {
            
        }
    }
}
