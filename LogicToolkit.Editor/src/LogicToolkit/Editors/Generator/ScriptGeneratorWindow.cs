/*
 * Shows the logic scripts recorded for a chosen analyzer assembly as a searchable tree, grouped by
 * namespace folder and then by declaring type, and lets the user import members, apply them and
 * save. Opening a matching asset, or calling OpenAtPath, records an external path and script
 * index, and UpdateLogicScriptWindow then rebuilds the assembly menu, picks an assembly and calls
 * UpdateScriptList. UpdateScriptList cancels and awaits any earlier rebuild, then runs the async
 * overload, which resolves each stored script's member against the metadata cache and builds tree
 * items. That rebuild, ImportMembers and the folder helpers share treeNodeId, allFolders,
 * allTypes, allMembers and rootItems, and each rebuild resets them first. A compilation triggers a
 * rebuild only when this window saw it start and one of its assemblies reported an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using LogicToolkit.ScriptGenerator.Core;
using LogicToolkit.UnityEditorBridge.UIElements.Extensions;
using Metadata;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEditor.Callbacks;
using UnityEditor.Compilation;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using AssemblyInfo = Controls.AssemblyInfo;

namespace LogicToolkit.Editors.Generator
{
    internal sealed class ScriptGeneratorWindow : EditorWindow
    {
        public const string WindowName = "Logic Script Generator";
        /// <summary>
        /// Localized once in the static initializer; reused for the tab title and for the
        /// stylesheet error message.
        /// </summary>
        public static readonly string LocalizedTitle = L10n.Tr(StringTable.GetString501());

        /// <summary>
        /// Minimum width in pixels for the left pane, and the floor for the restored split
        /// position.
        /// </summary>
        private const float MinPaneWidth = 200f;

        /// <summary>
        /// True only while OpenAtPath is inside GetWindow; if CreateGUIPanes runs during that call,
        /// it skips its own rebuild, so the rebuild from ShowWindow, which carries the external
        /// target, is the one that runs.
        /// </summary>
        private static bool openingWindow = false;

        //UI Controls
        private TwoPaneSplitView mainView;

        //State
        [SerializeField]
        private string _SelectedPath;

        /// <summary>
        /// External target set by ShowWindow and consumed by the async rebuild, which selects the
        /// matching item and then resets the path to null and the index to -1.
        /// </summary>
        [NonSerialized]
        private string externalSelectedPath;
        private int externalScriptIndex;

        /// <summary>
        /// The object passed to compilationStarted; compilationFinished compares by reference, so
        /// only the run this window saw start can trigger a refresh.
        /// </summary>
        [NonSerialized]
        private object compilationId = null;
        /// <summary>
        /// Reset when a compilation starts and set once any assembly in that run reports an
        /// error-type message.
        /// </summary>
        private bool hasUpdatedScripts = false;

        /// <summary>
        /// Running id for tree items; each rebuild resets it to 0 and every folder, type and script
        /// item takes the next value, so ids stay unique within one data source, and ImportMembers
        /// continues the same count.
        /// </summary>
        private int treeNodeId = -1;
        /// <summary>
        /// Namespace folder items keyed by display namespace; they are the root entries of the
        /// tree.
        /// </summary>
        private Dictionary<string, TreeViewItemData<TreeItemModel>> allFolders = new Dictionary<string, TreeViewItemData<TreeItemModel>>();
        /// <summary>
        /// Type items keyed by declaring type identifier, each nested under its namespace folder.
        /// </summary>
        private Dictionary<TypeIdentifier, TreeViewItemData<TreeItemModel>> allTypes = new Dictionary<TypeIdentifier, TreeViewItemData<TreeItemModel>>();
        /// <summary>
        /// Member and script-kind pairs already present in the tree; handed to AddMemberWindow and
        /// kept in sync through the public Add, Remove and Contains methods.
        /// </summary>
        private HashSet<ScriptKey> allMembers = new HashSet<ScriptKey>();
        /// <summary>
        /// The list given to the data source; cleared and refilled in place on each rebuild and
        /// sorted after building or importing.
        /// </summary>
        private List<TreeViewItemData<TreeItemModel>> rootItems = new List<TreeViewItemData<TreeItemModel>>();

        //Sub Controls
        private AssemblyDropdown pathSelector;
        private SearchableTreeView<ScriptItemRowView> scriptList;
        private ScrollView sourceScrollView;
        private Button generateAllButton;
        private Button generateButton;
        private VisualElement rightSidePane;
        private VisualElement noSourcePane;
        private Button noSourceGenerateButton;
        private TreeItemModel selectedItem;

        //Data to be filled
        private ScriptFile scriptPath;

        /// <summary>
        /// Non-null while a rebuild runs; its completion source completes in that rebuild's finally
        /// block, so a later UpdateScriptList can cancel it and await its end before starting.
        /// </summary>
        private CancellationTokenSource generateScriptsCts;
        private TaskCompletionSource<bool> generateScriptsTcs;

        [MenuItem("Window/Logic Toolkit/" + WindowName)]
        public static void OpenWindow()
        {
            // GetWindow returns the open instance if there is one; the type argument asks Unity to
            // dock it next to a LogicEditorWindow.
            var window = GetWindow<ScriptGeneratorWindow>(typeof(LogicEditorWindow));
            window.Show();
        }

        public static void OpenAtPath(string scriptPath, int scriptIndex)
        {
            openingWindow = true;
            ScriptGeneratorWindow script;
            // The finally block clears the flag even if GetWindow throws, so later window
            // creations do not keep skipping their initial rebuild.
            try
            {
                script = GetWindow<ScriptGeneratorWindow>(typeof(LogicEditorWindow));
            }
            finally
            {
                openingWindow = false;
            }
            script.ShowWindow(scriptPath, scriptIndex);
        }

        /// <summary>
        /// Unity calls this when an asset is opened; returning false leaves the asset to the
        /// default handler, and true claims it for this window.
        /// </summary>
        [OnOpenAsset]
        private static bool OnOpenAsset(int instanceId, int line)
        {
            var path = AssetDatabase.GetAssetPath(instanceId);
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            var fileName = System.IO.Path.GetFileName(path);
            var extension = System.IO.Path.GetExtension(fileName);
            // Only files whose extension equals the string-table value are handled.
            if (extension != StringTable.GetString481())
            {
                return false;
            }

            var assemblyName = CompilationPipeline.GetAssemblyNameFromScriptPath(path);
            // Strips the file extension from the reported assembly name, so the bare name can be
            // checked against the file name and looked up in the registry.
            assemblyName = System.IO.Path.GetFileNameWithoutExtension(assemblyName);

            if (!GeneratorFile.IsValidFileName(fileName, assemblyName))
            {
                return false;
            }

            var assembly = AssemblyRegistry.GetAssembly(assemblyName);
            // The file is handled only if the assembly's compiler options list the generator
            // analyzer among their Roslyn analyzer DLLs.
            if (!GeneratorHelper.HasGeneratorAnalyzer(assembly.compilerOptions.RoslynAnalyzerDllPaths))
            {
                return false;
            }

            var scriptIndex = line - 1;
            OpenAtPath(path, scriptIndex);
            return true;
        }

        //Init
        private void ShowWindow(string scriptPath, int scriptIndex)
        {
            // The rebuild reads these two fields to pick the assembly and the item to target, then
            // clears them.
            externalSelectedPath = scriptPath;
            externalScriptIndex = scriptIndex;
            UpdateLogicScriptWindow();
        }

        private void OnEnable()
        {
            titleContent = new GUIContent(LocalizedTitle, MemberIcons.NumberIcon);
            // Clears any identity left from before enabling, so a finish event for an earlier run
            // cannot match.
            compilationId = null;

            // Each subscription is undone in OnDisable, so a disabled window stops receiving
            // compilation callbacks.
            CompilationPipeline.compilationStarted += CompilationPipeline_compilationStarted;
            CompilationPipeline.assemblyCompilationFinished += CompilationPipeline_assemblyCompilationFinished;
            CompilationPipeline.compilationFinished += CompilationPipeline_compilationFinished;
        }

        private void OnDisable()
        {
            CompilationPipeline.compilationStarted -= CompilationPipeline_compilationStarted;
            CompilationPipeline.assemblyCompilationFinished -= CompilationPipeline_assemblyCompilationFinished;
            CompilationPipeline.compilationFinished -= CompilationPipeline_compilationFinished;

            compilationId = null;
            // Cancelling makes the running rebuild throw OperationCanceledException at its next
            // check, and UpdateScriptList then returns without touching the UI.
            if (generateScriptsCts != null)
            {
                generateScriptsCts.Cancel();
                generateScriptsCts = null;
            }
        }

        private void CompilationPipeline_compilationStarted(object obj)
        {
            compilationId = obj;
            hasUpdatedScripts = false;
        }

        private void CompilationPipeline_assemblyCompilationFinished(string assemblyPath, CompilerMessage[] compilerMessages)
        {
            // Once one error has been seen in this run, later assemblies are not scanned.
            if (hasUpdatedScripts)
            {
                return;
            }

            foreach (var message in compilerMessages)
            {
                // Only error messages set the flag; warnings and info messages never trigger a
                // refresh.
                if (message.type == CompilerMessageType.Error)
                {
                    hasUpdatedScripts = true;
                    break;
                }
            }
        }

        private void CompilationPipeline_compilationFinished(object obj)
        {
            // For example, started(A), an assembly reports an error, then finished(A) refreshes
            // the window; finished(B) while A is recorded does nothing. The id is cleared in both
            // cases.
            if (compilationId == obj && hasUpdatedScripts)
            {
                UpdateLogicScriptWindow();
            }
            compilationId = null;
        }

        private void CreateGUI()
        {
            // If either stylesheet fails to apply, the window logs an error and builds no panes,
            // so it stays empty.
            if (!StyleSheetLoader.ApplyStyleSheets(rootVisualElement) ||
                !StyleSheetLoader.ApplyStyleSheet(rootVisualElement, StringTable.GetString502()))
            {
                Debug.LogError(string.Format(L10n.Tr(StringTable.GetString37()), LocalizedTitle));
                return;
            }

            CreateGUIPanes();
        }

        /// <summary>
        /// Builds the left pane (assembly toolbar, script tree, generate toolbar) and the right
        /// pane, which at any time holds either noSourcePane or sourceScrollView. UpdateScriptList
        /// swaps between them.
        /// </summary>
        private void CreateGUIPanes()
        {
            mainView = new TwoPaneSplitView();
            rootVisualElement.Add(mainView);

            var leftPane = new VisualElement{style = {minWidth = MinPaneWidth}};
            mainView.Add(leftPane);
            // Saves the width on every layout change; it is read back below when the next window
            // is built.
            leftPane.RegisterCallback<GeometryChangedEvent>(args =>
            {
                UserSettings.instance.SetGeneratorSidePanelWidth(args.newRect.width);
            });

            var pathToolbar = new UnityEditor.UIElements.Toolbar();
            leftPane.Add(pathToolbar);

            pathSelector = new AssemblyDropdown { style = { flexGrow = 1 } };
            pathSelector.RegisterValueChangedCallback(PathSelectorChanged);
            pathToolbar.Add(pathSelector);

            var addMemberButton = new TextButton()
            {
                tooltip = L10n.Tr(StringTable.GetString503())
            };
            addMemberButton.AddToClassList(StringTable.GetString42());
            addMemberButton.AddToClassList(StringTable.GetString43());
            addMemberButton.RegisterCallback<ClickEvent>(AddMemberClicked);
            // The tree starts disabled, with no data source; UpdateScriptList enables it once a
            // data source has been built for a selected assembly.
            scriptList = new SearchableTreeView<ScriptItemRowView>(null, ScriptList_ItemChosen){style = { flexGrow = 1 }};
            scriptList.SetEnabled(false);
            scriptList.Toolbar.Insert(0, addMemberButton);
            leftPane.Add(scriptList);

            var addWindowToolbar = new UnityEditor.UIElements.Toolbar();
            leftPane.Add(addWindowToolbar);
            addWindowToolbar.Add(new ToolbarSpacer{flex = true});

            generateAllButton = new Button(GenerateAllButton_Clicked) { text = L10n.Tr(StringTable.GetString504()) };
            // Both generate buttons start disabled for the same reason as the tree.
            generateAllButton.SetEnabled(false);
            addWindowToolbar.Add(generateAllButton);

            generateButton = new Button(GenerateButton_Clicked) { text = L10n.Tr(StringTable.GetString505()) };
            generateButton.SetEnabled(false);
            addWindowToolbar.Add(generateButton);

            rightSidePane = new VisualElement{style = { minWidth = 150 }};
            mainView.Add(rightSidePane);

            noSourcePane = new VisualElement()
            {
                style =
                {
                    flexGrow = 1,
                    justifyContent = Justify.Center,
                    alignSelf = Align.Center,
                }
            };
            rightSidePane.Add(noSourcePane);

            noSourcePane.Add(new Label(L10n.Tr(StringTable.GetString506())));

            noSourceGenerateButton = new Button()
            {
                text = L10n.Tr(StringTable.GetString497()),
                style =
                {
                    alignSelf = Align.Center,
                }
            };
            noSourceGenerateButton.clicked += NoSourceGenerateButton_Clicked;
            noSourcePane.Add(noSourceGenerateButton);

            // Created detached; UpdateScriptList attaches it when an assembly is selected.
            sourceScrollView = new ScrollView{style = {flexGrow = 1}};

            // Restores the saved width, raised to at least MinPaneWidth; for example, a stored 120
            // gives 200.
            mainView.fixedPaneInitialDimension = Mathf.Max(UserSettings.instance.GetGeneratorSidePanelWidth(), MinPaneWidth);

            // Inside OpenAtPath this call is skipped, and ShowWindow performs the rebuild instead.
            if (!openingWindow)
            {
                UpdateLogicScriptWindow();
            }
        }

        /// <summary>
        /// Rebuilds the detail panel for selectedItem, and the first matching case wins: script
        /// items get ScriptDetailView, type items get the help box, any other model gets the
        /// generic view, and null leaves the panel empty.
        /// </summary>
        private void UnclickSource()
        {
            //Clear
            sourceScrollView.Clear();

            VisualElement decorator = null;

            if (selectedItem is ScriptItem scriptItem)
            {
                decorator = new ScriptDetailView(this, scriptItem);
            }
            else if (selectedItem is MemberScriptItem memberItem)
            {
                decorator = new ScriptGeneratorHelpBox(this, memberItem);
            }
            else if (selectedItem != null)
            {
                decorator = new DetailViewBase<TreeItemModel>(this, selectedItem);
            }

            //Fill
            if (decorator != null)
            {
                sourceScrollView.Add(decorator);
            }
        }

        private void ScriptList_ItemChosen(TreeItemModel item)
        {
            // Wrapper rows are unwrapped, so both selection and the detail view work on the inner
            // model.
            if (item is WrapperItem wrapperItem)
            {
                item = wrapperItem.Inner;
            }
            selectedItem = item;
            UnclickSource();
        }

        private void GenerateAllButton_Clicked()
        {
            var assemblyInfo = pathSelector.value;
            // UpdateScriptList does not store the path of a new assembly, so generating is the
            // point at which that path becomes the remembered selection.
            if (assemblyInfo.IsNew)
            {
                _SelectedPath = assemblyInfo.Path;
            }

            // Only root items that are ScriptGroupItem instances are applied; applying an imported
            // item adds its script to scriptPath through ScriptItem_Applied.
            foreach (var rootItem in scriptList.DataSource.RootItems)
            {
                if (rootItem.data is ScriptGroupItem groupItem)
                {
                    groupItem.Apply();
                }
            }

            // Writes every script added so far; nothing reaches disk before this.
            scriptPath.Save();
        }

        private void GenerateButton_Clicked()
        {
            // Drops any pending (new) assembly choice in the selector, then rebuilds everything
            // from the saved scripts.
            pathSelector.ClearPending();
            UpdateLogicScriptWindow();
        }

        private void AddMemberClicked(ClickEvent args)
        {
            var targetElement = args.target as VisualElement;
            // Converts the button's panel bounds to screen coordinates, so the popup opens over
            // the clicked button.
            var windowRect = targetElement.panel.WorldToScreen(targetElement.worldBound);

            // Passes the live allMembers set and ImportMembers as the callback for the chosen
            // members.
            AddMemberWindow.Show(windowRect, allMembers, ImportMembers);
        }

        private void PathSelectorChanged(ChangeEvent<AssemblyInfo> evt) => UpdateScriptList(evt.newValue);

        /// <summary>
        /// Adds a CallbackScriptItem under the declaring type's item for each chosen member. The
        /// script joins scriptPath only when that item is applied, and it is saved only by
        /// GenerateAllButton_Clicked.
        /// </summary>
        private void ImportMembers(List<ScriptKey> members)
        {
            foreach (var newMember in members)
            {
                var member = newMember.Target;
                var memberScript = newMember.ScriptKind;

                var cache = member.GetMetadataCache();
                var declaringType = member.GetDeclaringType();
                // Static extension methods are filed under the type of their first parameter; for
                // example, static Foo(this Bar b) goes under Bar rather than under its static
                // class.
                if (member is PropertyAccessor method &&
                    method.IsStatic() &&
                    method.HasCustomAttribute(typeof(ExtensionAttribute), false) &&
                    method.GetParameters().Count >= 1)
                {
                    declaringType = method.GetParameters()[0].ParameterType;
                }

                var declaringTypeIdentifier = GeneratorHelper.ToTypeIdentifier(declaringType);
                // Passes false for hasTypeKey, so type items first created by an import do not
                // show info.
                var folderItem = FindOrCreateFolderItem(cache, declaringTypeIdentifier, declaringType, false);

                var scriptBase = GeneratorHelper.CreateScript(member, memberScript);
                var displayName = GeneratorHelper.GetScriptSignature(member, memberScript);

                var item = new CallbackScriptItem(displayName, ScriptItem_Applied);
                item.Path = GeneratorHelper.GetDisplayTypeName(declaringType);
                item.Script = scriptBase;
                item.OwnerType = declaringType;
                item.Member = member;
                item.Icon = GeneratorHelper.GetScriptIcon(member, memberScript);

                // Leaf item with no children.
                var itemData = new TreeViewItemData<TreeItemModel>(treeNodeId++, item, null);
                folderItem.data.AddChild(itemData);

                // Records the pair so the add window and ContainsMember see it as present.
                allMembers.Add(new ScriptKey(member, memberScript));
            }

            // Sorts, re-runs the search matching and refreshes the tree, so the new items appear
            // in order and are filtered by the current search.
            TreeItemSorter.SortTreeItems(rootItems);
            scriptList.DataSource.RebuildMatches();
            scriptList.Refresh();
            UnclickSource();
        }

        private void ScriptItem_Applied(CallbackScriptItem item)
        {
            scriptPath.AddScript(item.Script);
        }

        private void NoSourceGenerateButton_Clicked()
        {
            // Converts the button's window-local rect to screen space for positioning the create
            // popup.
            var windowRect = GUIUtility.GUIToScreenRect(noSourceGenerateButton.worldBound);
            pathSelector.ShowCreatePopup(windowRect);
        }

        private void UpdateLogicScriptWindow()
        {
            // Rebuilds the menu first, so assemblies created since the last rebuild can be
            // selected.
            pathSelector.RebuildMenu();
            SelectInitialAssembly();
        }

        private void SelectInitialAssembly()
        {
            // The external target path takes precedence over the remembered one.
            string path;
            if (!string.IsNullOrEmpty(externalSelectedPath))
            {
                path = externalSelectedPath;
            }
            else
            {
                path = _SelectedPath;
            }

            AssemblyInfo selected = null;
            var assemblies = GeneratorHelper.GetAnalyzerAssemblies();
            foreach (var assembly in assemblies)
            {
                if (path == assembly.Path)
                {
                    selected = assembly;
                    break;
                }
            }

            // If neither path matches, the first analyzer assembly is used; with none at all,
            // selected stays null and the no-source pane is shown.
            if (selected == null && assemblies.Count > 0)
            {
                selected = assemblies[0];
            }

            // Sets the value without raising PathSelectorChanged, so the rebuild runs only once,
            // through the direct call below.
            pathSelector.SetValueWithoutNotify(selected);
            UpdateScriptList(selected);
        }

        /// <summary>
        /// Runs as async void: cancellation ends it quietly, and the UI stays disabled until a
        /// rebuild completes.
        /// </summary>
        private async void UpdateScriptList(AssemblyInfo assemblyInfo)
        {
            scriptList.SetEnabled(false);
            generateAllButton.SetEnabled(false);
            generateButton.SetEnabled(false);

            if (assemblyInfo != null)
            {
                // A new assembly does not overwrite the remembered path, so a later rebuild falls
                // back to the last existing assembly unless a generate run stores the new path.
                if (!assemblyInfo.IsNew)
                {
                    _SelectedPath = assemblyInfo.Path;
                }
                scriptPath = new ScriptFile(assemblyInfo);
                noSourcePane.RemoveFromHierarchy();
                rightSidePane.Add(sourceScrollView);
            }
            else
            {
                _SelectedPath = StringTable.GetString0();
                scriptPath = null;
                sourceScrollView.RemoveFromHierarchy();
                rightSidePane.Add(noSourcePane);
            }

            // Cancels the earlier rebuild and awaits its completion source. The loop checks again
            // because another call may have installed its own source during the await.
            while (generateScriptsCts != null)
            {
                generateScriptsCts.Cancel();
                await generateScriptsTcs.Task;
            }
            generateScriptsTcs = null;

            // The finally block clears the field only if it still holds this call's source, so it
            // never clears a newer call's. It completes tcs on success, on cancellation or on
            // error, which releases any waiter.
            using (var cts = new CancellationTokenSource())
            {
                var tcs = new TaskCompletionSource<bool>();
                generateScriptsCts = cts;
                generateScriptsTcs = tcs;
                try
                {
                    var dataSource = await UpdateLogicScriptWindow(cts.Token);
                    scriptList.DataSource = dataSource;
                }
                catch (OperationCanceledException)
                {
                    // A cancelled rebuild leaves the UI disabled, and the call that cancelled it
                    // enables the UI when it finishes.
                    return;
                }
                finally
                {
                    if (generateScriptsCts == cts)
                    {
                        generateScriptsCts = null;
                    }
                    tcs.SetResult(true);
                }
            }

            // The tree and both buttons are usable only while an assembly is selected.
            var enabled = scriptPath != null;
            scriptList.SetEnabled(enabled);
            generateAllButton.SetEnabled(enabled);
            generateButton.SetEnabled(enabled);
        }

        /// <summary>
        /// Rebuilds all shared tree state from scriptPath. For each stored script it resolves the
        /// declaring type, finds the member by kind, re-files extension methods, derives an
        /// obsolete state and an icon, and adds a BoundScriptItem under the type item. It returns a
        /// data source whose target id is -1 unless the external target matched.
        /// </summary>
        private async Task<TreeViewDataSource> UpdateLogicScriptWindow(CancellationToken cancellationToken)
        {
            treeNodeId = 0;
            var targetId = -1;
            rootItems.Clear();
            allFolders.Clear();
            allTypes.Clear();
            allMembers.Clear();

            //Members Cache
            var cache = new Dictionary<TypeIdentifier, ValueTuple<ReflectedType, bool>>();

            if (scriptPath != null)
            {
                // Wrapping the load lets cancellation end the wait without waiting for the
                // metadata to finish loading.
                var metadataCache = await AsyncExtensions.WithCancellation(MetadataCache.LoadAsync(), cancellationToken);

                for (var scriptIndex = 0; scriptIndex < scriptPath.Scripts.Count; scriptIndex++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    //Get member
                    var logicScriptBase = scriptPath.Scripts[scriptIndex];
                    var memberIdentifier = logicScriptBase.Member;
                    var declaringTypeIdentifier = memberIdentifier.DeclaringType;

                    ReflectedType codeType = null;
                    var hasTypeKey = false;

                    if (cache.TryGetValue(declaringTypeIdentifier, out var typeValue))
                    {
                        codeType = typeValue.Item1;
                        hasTypeKey = typeValue.Item2;
                    }
                    else
                    {
                        codeType = GeneratorHelper.FindTypeInCache(metadataCache, declaringTypeIdentifier, out hasTypeKey);

                        cache.Add(declaringTypeIdentifier, (codeType, hasTypeKey));
                    }

                    MemberInfoBase cachedMember = null;

                    //Get member's type
                    if (codeType != null)
                    {
                        // Fields, properties and events are matched by name alone, taking the
                        // first hit; constructors and methods are matched by full signature
                        // through MatchesMethod.
                        if (memberIdentifier is FieldIdentifier)
                        {
                            foreach (var cachedField in codeType.GetFields())
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                if (cachedField.GetName() == memberIdentifier.Name)
                                {
                                    cachedMember = cachedField;
                                    break;
                                }
                            }
                        }
                        else if (memberIdentifier is PropertyIdentifier)
                        {
                            foreach (var cachedProperty in codeType.GetProperties())
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                if (cachedProperty.GetName() == memberIdentifier.Name)
                                {
                                    cachedMember = cachedProperty;
                                    break;
                                }
                            }
                        }
                        else if (memberIdentifier is ConstructorIdentifier constructorIdentifier)
                        {
                            cachedMember = FindConstructor(codeType, constructorIdentifier, cancellationToken);
                        }
                        else if (memberIdentifier is MethodIdentifier methodIdentifier)
                        {
                            cachedMember = FindMethod(codeType, methodIdentifier, cancellationToken);
                        }
                        else if (memberIdentifier is EventIdentifier)
                        {
                            foreach (var cachedEvent in codeType.GetEvents())
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                if (cachedEvent.GetName() == memberIdentifier.Name)
                                {
                                    cachedMember = cachedEvent;
                                    break;
                                }
                            }
                        }
                    }
                    // Applies the same extension-method re-filing as ImportMembers, and recomputes
                    // the identifier so the type item is looked up under the first parameter's
                    // type.
                    if (cachedMember is PropertyAccessor cachedExtensionMethod &&
                        cachedExtensionMethod.IsStatic() &&
                        cachedExtensionMethod.HasCustomAttribute(typeof(ExtensionAttribute), false) &&
                        cachedExtensionMethod.GetParameters().Count >= 1)
                    {
                        codeType = cachedExtensionMethod.GetParameters()[0].ParameterType;
                        declaringTypeIdentifier = GeneratorHelper.ToTypeIdentifier(codeType);
                    }

                    // hasTypeKey still comes from the lookup of the original declaring type, even
                    // when the member was re-filed.
                    var folderItem = FindOrCreateFolderItem(metadataCache, declaringTypeIdentifier, codeType, hasTypeKey);

                    var script = GeneratorHelper.GetScriptType(logicScriptBase);

                    string memberName;
                    string declaringTypeName;
                    Texture2D memberIcon = null;
                    var memberInfoState = InfoState.None;
                    if (cachedMember != null)
                    {
                        memberName = GeneratorHelper.GetScriptSignature(cachedMember, script);
                        declaringTypeName = GeneratorHelper.GetDisplayTypeName(codeType);

                        if (GeneratorHelper.TryGetObsoleteInfo(cachedMember, out var message, out var isError))
                        {
                            // Error needs both a non-null message and the error flag; for example,
                            // isError true with a null message gives Warning.
                            memberInfoState = message != null && isError ? InfoState.Error : InfoState.Warning;
                        }
                        else if (cachedMember is PropertyDescriptor propertyCache)
                        {
                            var evaluateGetter = false;
                            var evaluateSetter = false;

                            // For a property that is not obsolete itself, the script kind decides
                            // which accessors to check. Get checks the getter and Set the setter;
                            // Event checks only the getter when the property type matches
                            // UnityEventBase and both accessors otherwise. Tween checks both, and
                            // any other kind checks none.
                            switch (logicScriptBase)
                            {
                                case GetPropertyScript _:
                                    evaluateGetter = true;
                                    break;
                                case SetPropertyScript _:
                                    evaluateSetter = true;
                                    break;
                                case EventScript _:
                                    if (TypeExtensions.MatchesModel(typeof(UnityEventBase), propertyCache.GetPropertyType()))
                                    {
                                        evaluateGetter = true;
                                    }
                                    else
                                    {
                                        evaluateGetter = true;
                                        evaluateSetter = true;
                                    }
                                    break;
                                case TweenScript _:
                                    evaluateGetter = true;
                                    evaluateSetter = true;
                                    break;
                            }

                            if (evaluateGetter)
                            {
                                if (GeneratorHelper.TryGetObsoleteInfo(propertyCache.GetGetMethod(), out message, out isError))
                                {
                                    memberInfoState = message != null && isError ? InfoState.Error : InfoState.Warning;
                                }
                            }
                            if (evaluateSetter)
                            {
                                if (GeneratorHelper.TryGetObsoleteInfo(propertyCache.GetSetMethod(), out message, out isError))
                                {
                                    // The setter's result replaces the getter's unless the getter
                                    // already gave Error. For example, getter Warning with setter
                                    // Error gives Error, and getter Error with setter Warning
                                    // stays Error.
                                    if (!evaluateGetter || memberInfoState != InfoState.Error)
                                    {
                                        memberInfoState = message != null && isError ? InfoState.Error : InfoState.Warning;
                                    }
                                }
                            }
                        }

                        memberIcon = GeneratorHelper.GetScriptIcon(cachedMember, script);
                    }
                    else
                    {
                        //If the member is not found, mark the script as an error.
                        memberInfoState = InfoState.Error;
                        // Without a resolved member, the signature, type name and icon come from
                        // the stored identifier. Constructor identifiers are method identifiers
                        // here, so they get the method icons.
                        memberName = GeneratorHelper.GetMemberSignature(memberIdentifier, script);
                        declaringTypeName = GeneratorHelper.GetDisplayTypeName(declaringTypeIdentifier);
                        if (memberIdentifier is FieldIdentifier)
                        {
                            memberIcon = memberIdentifier.IsStatic ? MemberIcons.MemberKindFiveIcon : MemberIcons.MemberKindOneIcon;
                        }
                        else if (memberIdentifier is PropertyIdentifier)
                        {
                            memberIcon = memberIdentifier.IsStatic ? MemberIcons.MemberKindSixIcon : MemberIcons.MemberKindTwoIcon;
                        }
                        else if (memberIdentifier is MethodIdentifierBase)
                        {
                            memberIcon = memberIdentifier.IsStatic ? MemberIcons.MemberKindFourIcon : MemberIcons.MemberKindZeroIcon;
                        }
                        else if (memberIdentifier is EventIdentifier)
                        {
                            memberIcon = memberIdentifier.IsStatic ? MemberIcons.MemberKindSevenIcon : MemberIcons.MemberKindThreeIcon;
                        }
                    }

                    // Added even when the member was not found, in which case the key holds a null
                    // member.
                    allMembers.Add(new ScriptKey(cachedMember, script));

                    var item = new BoundScriptItem(memberName, memberInfoState);
                    item.Path = declaringTypeName;
                    item.Generator = scriptPath;
                    item.Script = logicScriptBase;
                    item.OwnerType = codeType;
                    item.Member = cachedMember;
                    item.Icon = memberIcon;

                    // Passing item.children lets the tree see the item's own child list.
                    var itemData = new TreeViewItemData<TreeItemModel>(treeNodeId++, item, item.children);
                    folderItem.data.AddChild(itemData);

                    if (scriptPath.AssemblyPath == externalSelectedPath &&
                       scriptIndex == externalScriptIndex)
                    {
                        targetId = itemData.id;
                    }
                }
            }

            TreeItemSorter.SortTreeItems(rootItems);

            // Cleared after the first use, so later rebuilds do not reselect the same item.
            externalScriptIndex = -1;
            externalSelectedPath = null;

            return new TreeViewDataSource(rootItems, null, targetId)
            {
                SearchOptions = StringTable.GetString298()
            };
        }

        private static bool MatchesType(ReflectedType type, TypeIdentifier typeIdentifier)
        {
            // Types are matched by comparing full-name strings.
            return type.FullName() == typeIdentifier.FullName;
        }

        /// <summary>
        /// Matches when the name, static flag, parameter count and, for each position, the
        /// parameter modifier and type all agree. For example, Foo(ref int) matches an identifier
        /// with a Ref modifier and type Int32, because the element type int of int&amp; is
        /// compared.
        /// </summary>
        private static bool MatchesMethod(MethodModelBase method, MethodIdentifierBase methodIdentifier)
        {
            if (method.GetName() != methodIdentifier.Name ||
                method.IsStatic() != methodIdentifier.IsStatic)
            {
                return false;
            }

            var cachedParameters = method.GetParameters();
            var parameters = methodIdentifier.Parameters;
            if (cachedParameters.Count != parameters.Length)
            {
                return false;
            }

            for (var i = 0; i < parameters.Length; i++)
            {
                var cachedParameter = cachedParameters[i];
                var parameter = parameters[i];

                if (GeneratorHelper.GetParameterModifier(cachedParameter) != parameter.Modifier)
                {
                    return false;
                }

                var cachedParameterType = cachedParameter.ParameterType;
                // Parameter types with an element type, such as by-ref ones, are compared by their
                // element type, so the stored identifier does not need to record the modifier.
                if (cachedParameterType.ElementType() != null)
                {
                    cachedParameterType = cachedParameterType.ElementType();
                }

                if (!MatchesType(cachedParameterType, parameter.ParameterType))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear scan that returns the first matching constructor; null makes the caller mark the
        /// script as an error.
        /// </summary>
        private static MemberRecord FindConstructor(ReflectedType codeType, ConstructorIdentifier constructorIdentifier,
            CancellationToken cancellationToken)
        {
            foreach (var constructor in codeType.GetConstructors())
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (MatchesMethod(constructor, constructorIdentifier))
                {
                    return constructor;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan over methods, returning the first signature match or null.
        /// </summary>
        private static PropertyAccessor FindMethod(ReflectedType codeType, MethodIdentifier methodIdentifier,
            CancellationToken cancellationToken)
        {
            foreach (var method in codeType.GetMethods())
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (MatchesMethod(method, methodIdentifier))
                {
                    return method;
                }
            }

            return null;
        }

        /// <summary>
        /// Lets detail views keep allMembers in sync; equality of pairs is decided by ScriptKey.
        /// </summary>
        public void RemoveMember(MemberInfoBase script, ScriptType type)
        {
            allMembers.Remove(new ScriptKey(script, type));
        }

        public void AddMember(MemberInfoBase script, ScriptType type)
        {
            allMembers.Add(new ScriptKey(script, type));
        }

        public bool ContainsMember(MemberInfoBase script, ScriptType type)
        {
            return allMembers.Contains(new ScriptKey(script, type));
        }

        /// <summary>
        /// Creates each namespace folder once, as a root item, and returns the existing one on
        /// later calls.
        /// </summary>
        private TreeViewItemData<TreeItemModel> FindOrCreateFolderItem(string folderName)
        {
            if (!allFolders.TryGetValue(folderName, out var folderItem))
            {
                var folderValue = new DefaultIconItem(folderName);
                folderItem = new TreeViewItemData<TreeItemModel>(treeNodeId++,
                    folderValue, folderValue.children);
                allFolders.Add(folderName, folderItem);
                rootItems.Add(folderItem);
            }

            return folderItem;
        }

        private TreeViewItemData<TreeItemModel> FindOrCreateFolderItem(MetadataCache cache, TypeIdentifier declaringTypeIdentifier, ReflectedType codeType, bool hasTypeKey)
        {
            // Creates each type item once. The icon and text come from the reflected type when it
            // was resolved, and from the identifier otherwise.
            if (!allTypes.TryGetValue(declaringTypeIdentifier, out var folderItem))
            {
                Texture2D icon = null;
                if (codeType != null)
                {
                    icon = MemberIcons.IconForTypeReference(codeType);
                }
                else
                {
                    icon = MemberIcons.PropertyIcon;
                }

                string text;
                if (codeType != null)
                {
                    text = TypeDisplayUtility.GetTypeName(codeType, false);
                }
                else
                {
                    text = GeneratorHelper.GetQualifiedTypeName(declaringTypeIdentifier);
                }

                var item = new MemberScriptItem(text)
                {
                    DeclaredType = declaringTypeIdentifier,
                    ReflectedType = codeType,
                    ShowInfo = hasTypeKey
                };
                item.Icon = icon;

                var flattenedNamespace = GeneratorUtility.GetDisplayNamespace(declaringTypeIdentifier.Namespace);
                // The namespace folder is fetched or created before the type item takes its id, so
                // a new folder gets the smaller id.
                var namespaceItem = FindOrCreateFolderItem(flattenedNamespace);

                folderItem = new TreeViewItemData<TreeItemModel>(treeNodeId++, item, item.children);

                allTypes.Add(declaringTypeIdentifier, folderItem);

                namespaceItem.data.AddChild(folderItem);
            }

            return folderItem;
        }
    }
}
