/*
 * Lets the user pick a Unity object from project and package assets, built-in resources or
 * GameObjects in the open scenes, filtered by the context's required types. A caller gets the
 * single window through GetInstance and calls OpenWith, which stores the context and callbacks,
 * builds the candidate lists once and shows the window. CreateGUI then stacks a search toolbar,
 * source toggles and a ListView above an IMGUI preview pane. Typing and toggling only re-filter
 * the prebuilt lists into m_ListViewItems, which the ListView is bound to. A user selection writes
 * the object back into the context and fires the select callback, and OnDisable reports the final
 * object and the cancel flag to the close callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using UnityEditor;
using UnityEditor.AnimatedValues;
using UnityEditor.SearchService;
using UnityEditor.UIElements;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace LogicToolkit.Editors
{
    internal class AdvancedObjectSelectorWindow : EditorWindow
    {
        private static AdvancedObjectSelectorWindow _instance;
        /// <summary>
        /// Reuses any loaded window of this type, including hidden ones, before creating one, so at
        /// most one selector is kept in _instance; OnDisable clears it.
        /// </summary>
        public static AdvancedObjectSelectorWindow GetInstance()
        {
            if (_instance == null)
            {
                var instances = Resources.FindObjectsOfTypeAll<AdvancedObjectSelectorWindow>();
                if (instances != null && instances.Length > 0)
                {
                    _instance = instances[0];
                }
                else
                {
                    _instance = CreateInstance<AdvancedObjectSelectorWindow>();
                }
            }
            return _instance;
        }

        private static readonly string s_EditorPrefsKeys = StringTable.GetString19();

        /// <summary>
        /// Persisted height of the preview pane, 300 by default. It sets the split view's initial
        /// size, is rewritten on every geometry change of the preview bar, and drives CanShowLeft
        /// and CanShowRight.
        /// </summary>
        private static readonly EditorPrefsValue<float> s_MaximizedWidth = new EditorPrefsValue<float>(s_EditorPrefsKeys, 300f);

        /// <summary>
        /// Chooses which result list RefreshListView shows; the asset and scene toggles switch it.
        /// </summary>
        private HierarchyType m_hierarchyType = HierarchyType.Assets;
        private ObjectSelectorSearchContext m_context;
        private Action<Object> m_OnObjectSelected;
        private Action<Object, bool> m_OnClose;
        /// <summary>
        /// Starts true so that closing without any selection reports a cancel; any user selection
        /// or choose sets it to false.
        /// </summary>
        private bool m_canceled = true;
        private List<ObjectEntry> m_AssetSearchResults;
        private List<ObjectEntry> m_SceneSearchResults;
        /// <summary>
        /// The ListView is bound to this exact list instance, so it is cleared and refilled in
        /// place and never replaced.
        /// </summary>
        private List<ObjectEntry> m_ListViewItems;
        private ToolbarSearchField m_SearchBar;
        private ListView m_ListView;
        private string m_SearchFilter;
        private ObjectEntry m_Active;
        /// <summary>
        /// Placeholder row with InstanceId 0, put first in every refresh; selecting it resolves to
        /// no object.
        /// </summary>
        private ObjectEntry m_None;
        private ToolbarToggle m_AssetToggle;
        private ToolbarToggle m_SceneToggle;
        private VisualElement m_PreviewBar;
        private IMGUIContainer m_PreviewContainer;
        /// <summary>
        /// One editor per previewed object. Objects without preview GUI are stored with a null
        /// editor so they are not retried, and all entries are destroyed in OnDisable.
        /// </summary>
        private Dictionary<Object,Editor> m_PreviewEditors;
        /// <summary>
        /// The faded values of these two flags are used as alpha for the two preview layouts, so a
        /// layout change cross-fades instead of switching at once.
        /// </summary>
        private AnimBool m_RightAnim = new AnimBool();
        private AnimBool m_LeftAnim = new AnimBool();
        /// <summary>
        /// Class names shared by MakeItem, which creates the row children, and BindItem, which
        /// finds them again; the two must agree.
        /// </summary>
        public static readonly string ClassPrefix = StringTable.GetString20();
        public static readonly string RootClass = ClassPrefix + StringTable.GetString21();
        public static readonly string PreviewClass = ClassPrefix + StringTable.GetString22();
        public static readonly string ItemClass = ClassPrefix + StringTable.GetString23();
        public static readonly string ThumbnailClass = ClassPrefix + StringTable.GetString24();
        public static readonly string LabelClass = ClassPrefix + StringTable.GetString25();

        /// <summary>
        /// Margin around the preview image; kPreviewHorizontalHeight is the label height in the
        /// side-by-side layout.
        /// </summary>
        private const float kPreviewToggleEdgeSize = 5f;
        private const float kPreviewHorizontalHeight = 75f;
        
        /// <summary>
        /// Becomes true only after the deferred initial focus has run.
        /// </summary>
        public bool IsPreviewOpen { get; private set; }

        public string SearchText => m_SearchFilter;

        /// <summary>
        /// Only re-filters the list and does not change the search field's text; SyncSearchField
        /// sets the field, whose change callback then leads back here.
        /// </summary>
        public void SetSearchText(string value)
        {
            m_SearchFilter = value;
            RefreshListView();
        }

        /// <summary>
        /// Must run before CreateGUI, because CreateGUI reads m_context and binds the lists that
        /// InitDropdown builds. The title joins the required type names: with types A, B and C it
        /// gets A, then the GetString11 separator and B, then the GetString12 separator before the
        /// last name C. A null type takes its name from requiredTypeNames at the same index.
        /// </summary>
        public void OpenWith(ObjectSelectorSearchContext dataSource, Action<Object> onObjectSelectedCallback, Action<Object , bool> onCloseCallback)
        {
            m_context = dataSource;
            m_OnObjectSelected = onObjectSelectedCallback;
            m_OnClose = onCloseCallback;

            var title = StringTable.GetString10();
            var i = 0;
            // The count is taken up front so the loop knows which name is the last one.
            var types = dataSource.requiredTypes.Count();
            foreach (var t in dataSource.requiredTypes)
            {
                if (i != 0)
                {
                    title += i == types - 1 ? StringTable.GetString12() : StringTable.GetString11();
                }
                title += t == null ? dataSource.requiredTypeNames.ElementAt(i) : t.Name;
                i++;
            }
            titleContent = new GUIContent(L10n.Tr(title));
            // The lists are built before ShowAuxWindow so they exist when the window's GUI is
            // created.
            InitDropdown();
            ShowAuxWindow();
            UpdatePreviewState();
        }

        /// <summary>
        /// Existing lists are cleared rather than replaced, which keeps the ListView's binding
        /// valid. A source whose flag is missing from visibleObjects leaves its list empty.
        /// </summary>
        private void CreateSearchList()
        {
            if (m_AssetSearchResults == null)
                m_AssetSearchResults = new List<ObjectEntry>();
            else
                m_AssetSearchResults.Clear();

            if (m_SceneSearchResults == null)
                m_SceneSearchResults = new List<ObjectEntry>();
            else
                m_SceneSearchResults.Clear();

            if (m_ListViewItems == null)
                m_ListViewItems = new List<ObjectEntry>();
            else
                m_ListViewItems.Clear();

            // One scratch list serves both sources and is cleared between them.
            var searchResults = new List<ObjectEntry>();
            if (m_context.visibleObjects.HasFlag(VisibleObjects.Assets))
            {
                searchResults.AddRange(GetPackageAssets(m_context));
                // Only package and project assets are sorted; built-in resources are appended
                // after the sort, so they come last in their own order.
                searchResults.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
                searchResults.AddRange(GetBuiltinResources(m_context));
            }
            m_AssetSearchResults.AddRange(searchResults);
            searchResults.Clear();
            if (m_context.visibleObjects.HasFlag(VisibleObjects.Scene))
            {
                searchResults.AddRange(GetSceneObjects(m_context));
                searchResults.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));
            }

            m_SceneSearchResults.AddRange(searchResults);
        }

        private void InitDropdown()
        {
            m_SearchFilter = StringTable.GetString0();
            // Rebuilt on each open; IsBuiltin keeps its Icon getter from looking up assets, and
            // InstanceId 0 makes PreviewImage show no image.
            m_None = new ObjectEntry()
            {
                InstanceId = 0,
                DisplayName = L10n.Tr(StringTable.GetString13()),
                IsBuiltin = true
            };

            CreateSearchList();
        }

        /// <summary>
        /// Toggles exist only for the sources flagged in visibleObjects, so m_AssetToggle or
        /// m_SceneToggle may stay null. The ListView wraps m_ListViewItems, and the RefreshListView
        /// call at the end fills it.
        /// </summary>
        private void CreateGUI()
        {
            StyleSheetLoader.ApplyStyleSheets(rootVisualElement);
            StyleSheetLoader.ApplyStyleSheet(rootVisualElement, StringTable.GetString14());
            // Pane index 1, the preview bar, is the fixed pane and starts at the persisted height.
            var splitView = new TwoPaneSplitView(1, s_MaximizedWidth.GetValue(), TwoPaneSplitViewOrientation.Vertical);
            rootVisualElement.Add(splitView);

            var leftView = new VisualElement();
            leftView.AddToClassList(RootClass);
            splitView.Add(leftView);
            var searchContainer = new Toolbar();
            leftView.Add(searchContainer);
            m_SearchBar = new ToolbarSearchField();
            m_SearchBar.AddToClassList(StringTable.GetString7());
            m_SearchBar.RegisterValueChangedCallback(OnBasicFilterChange);
            searchContainer.Add(m_SearchBar);
            var selectorContainer = new Toolbar();
            leftView.Add(selectorContainer);
            if (m_context.visibleObjects.HasFlag(VisibleObjects.Assets))
            {
                m_AssetToggle = new ToolbarToggle
                {
                    text = L10n.Tr(StringTable.GetString15())
                };
                m_AssetToggle.AddToClassList(StringTable.GetString16());
                m_AssetToggle.RegisterValueChangedCallback(SelectionLogic);
                // The initial state is set without notify so SelectionLogic does not fire while
                // the GUI is being built.
                m_AssetToggle.SetValueWithoutNotify(m_hierarchyType == HierarchyType.Assets);
                selectorContainer.Add(m_AssetToggle);
            }
            if (m_context.visibleObjects.HasFlag(VisibleObjects.Scene))
            {
                m_SceneToggle = new ToolbarToggle
                {
                    text = L10n.Tr(StringTable.GetString17())
                };
                m_SceneToggle.AddToClassList(StringTable.GetString16());
                m_SceneToggle.RegisterValueChangedCallback(SceneSelectionLogic);
                m_SceneToggle.SetValueWithoutNotify(m_hierarchyType == HierarchyType.GameObjects);
                selectorContainer.Add(m_SceneToggle);
            }

            // Rows have a fixed height of 16 and are created by MakeItem and filled by BindItem.
            m_ListView = new ListView(m_ListViewItems, 16f, MakeItem, BindItem);
            m_ListView.selectionChanged += OnSelectionChanged;
            m_ListView.itemsChosen += OnItemsChosen;
            m_ListView.style.flexGrow = 1;
            leftView.Add(m_ListView);

            m_PreviewBar = new VisualElement();
            m_PreviewBar.AddToClassList(PreviewClass);
            m_PreviewBar.RegisterCallback<GeometryChangedEvent>(PreviewBarOnGeometryChanged);
            splitView.Add(m_PreviewBar);

            m_PreviewContainer = new IMGUIContainer(PreviewBarGUIHandle);
            m_PreviewBar.Add(m_PreviewContainer);

            RefreshListView();
            // Focus is deferred through delayCall to a later editor update instead of being set
            // during GUI creation.
            EditorApplication.delayCall += OnInitialFocus;
        }
        private void OnEnable()
        {
            // DontSave keeps the window object from being saved with anything.
            hideFlags = HideFlags.DontSave;
            // Repaints while a fade runs so the preview alpha updates smoothly.
            m_LeftAnim.valueChanged.AddListener(Repaint);
            m_LeftAnim.speed = 1.5f;
            m_RightAnim.valueChanged.AddListener(Repaint);
            m_RightAnim.speed = 1.5f;
            UpdatePreviewState();
        }

        /// <summary>
        /// The preview is shown only if the pane is at least 37 high.
        /// </summary>
        private bool CanShowLeft()
        {
            return s_MaximizedWidth.GetValue() >= 37f;
        }

        /// <summary>
        /// Checks whether the width left of a square thumbnail is enough for the label. With width
        /// 600 and height 100: 600 - 100 - 5 = 495 &gt; min(180, 256), so true. With width 500 and
        /// height 300: 195 &gt; 256 fails, so the stacked layout is used.
        /// </summary>
        private bool CanShowRight()
        {
            return position.width - s_MaximizedWidth.GetValue() - kPreviewToggleEdgeSize >
                   Mathf.Min(s_MaximizedWidth.GetValue() * 2 - 20, 256f);
        }
        
        /// <summary>
        /// Assigns value as well as target, so the layout snaps without a fade. The result is one
        /// of three states: no preview when the pane is too short, side-by-side (m_RightAnim,
        /// DrawPreviewLeft) when wide enough, or stacked (m_LeftAnim, DrawPreviewRight).
        /// </summary>
        public void UpdatePreviewState()
        {
            var showLeft = CanShowLeft();
            var showRight = CanShowRight();
            m_LeftAnim.target = m_LeftAnim.value = showLeft && !showRight;
            m_RightAnim.target = m_RightAnim.value = showLeft && showRight;
        }
        
        private void OnDisable()
        {
            // Closing by any means ends here, so the close callback receives the selection and
            // whether the user ever selected or chose.
            m_OnClose?.Invoke(GetSelectedObject(), m_canceled);
            // Clears the singleton only if it is this window, so another window set in _instance
            // is kept.
            if (_instance == this)
                _instance = null;
            
            if (m_PreviewEditors != null)
            {
                foreach (var item in m_PreviewEditors)
                {
                    DestroyImmediate(item.Value);
                }
                m_PreviewEditors.Clear();
            }
        }

        public void SyncSearchField(string filter)
        {
            // Needs CreateGUI to have run; a changed value fires OnBasicFilterChange and so
            // refreshes the list.
            m_SearchBar.value = filter;
        }

        private void OnBasicFilterChange(ChangeEvent<string> evt)
        {
            SetSearchText(evt.newValue);
        }

        /// <summary>
        /// Rebuilds the visible rows: m_None first, then the active source's entries, filtered only
        /// when the search text is non-empty. It then reselects the context's current object by
        /// instance id.
        /// </summary>
        private void RefreshListView()
        {
            List<ObjectEntry> listViewItems = null;
            switch (m_hierarchyType)
            {
                case HierarchyType.Assets:
                    listViewItems = m_AssetSearchResults;
                    break;
                case HierarchyType.GameObjects:
                    listViewItems = m_SceneSearchResults;
                    break;
            }
            m_ListViewItems.Clear();
            m_ListViewItems.Add(m_None);
            IEnumerable<ObjectEntry> filteredSearchResults = listViewItems;
            // For example, the text "cube" keeps an entry named "My Cube", because matching is a
            // case-insensitive substring test.
            if (listViewItems != null && !string.IsNullOrEmpty(SearchText))
                filteredSearchResults = listViewItems?.Where(MatchesCustomFilter);

            if (filteredSearchResults != null) m_ListViewItems.AddRange(filteredSearchResults);

            if (m_context.currentObject != null)
            {
                var index = m_ListViewItems.FindIndex(x => x.InstanceId == m_context.currentObject.GetInstanceID());
                if (index >= 0)
                {
                    // This sets m_Active directly and skips the user-selection overload, so a
                    // refresh neither fires the select callback nor clears m_canceled.
                    OnSelectionChanged(m_ListViewItems[index]);
                }
                // Selection is set without notify for the same reason; Rebuild then rebinds every
                // row so the active row's icon updates.
                m_ListView.SetSelectionWithoutNotify(new[] {index});
            }
            else
            {
                OnSelectionChanged(m_None);
                m_ListView.SetSelectionWithoutNotify(new int[1] {0});
            }
            m_ListView.Rebuild();
        }

        /// <summary>
        /// Runs for user selection only. It writes the object back into the context so later
        /// refreshes reselect it, then rebinds the rows so the active-state icon moves to the new
        /// row.
        /// </summary>
        private void OnSelectionChanged(IEnumerable<object> items)
        {
            OnSelectionChanged(items.FirstOrDefault() as ObjectEntry);
            m_canceled = false;
            m_context.currentObject = GetSelectedObject();
            m_OnObjectSelected?.Invoke(m_context.currentObject);
            m_ListView.RefreshItems();
        }

        /// <summary>
        /// Returns a cached editor or creates one. An object whose editor has no preview GUI gets a
        /// destroyed editor and a null cache entry, so callers receive null and draw only the
        /// label.
        /// </summary>
        Editor BeginPreview(Object obj)
        {
            if (m_PreviewEditors == null) { m_PreviewEditors = new Dictionary<Object, Editor>(); }

            Editor ed;
            if (!m_PreviewEditors.TryGetValue(obj, out ed))
            {
                ed = Editor.CreateEditor(obj);

                if (!ed.HasPreviewGUI())
                {
                    DestroyImmediate(ed);
                    ed = null;
                }

                m_PreviewEditors.Add(obj, ed);
            }
            return ed;
        }

        /// <summary>
        /// Builds the label as name, separator, nicified type name (so "MeshFilter" becomes "Mesh
        /// Filter"), the editor's info string if any, then the asset path. A selected m_None row
        /// gets the GetString13 text. Both layouts may be drawn together while a fade is running.
        /// </summary>
        private void PreviewBarGUIHandle()
        {
            GUI.Box(new Rect(0, 0, position.width, s_MaximizedWidth.GetValue()), StringTable.GetString0(), SelectorStyles.BoxStyle);
            if (m_ListView.selectedIndices.Count() != 0)
            {
                Editor editor = null;
                var obj = GetSelectedObject();
                string label;
                if (obj != null)
                {
                    editor = BeginPreview(obj);
                    var objType = ObjectNames.NicifyVariableName(obj.GetType().Name);
                    if (editor != null)
                    {
                        label = editor.GetInfoString();
                        label = !string.IsNullOrEmpty(label)
                            ? editor.target.name + StringTable.GetString18() + objType + StringTable.GetString18() + label
                            : editor.target.name + StringTable.GetString18() + objType;
                    }
                    else
                    {
                        label = obj.name + StringTable.GetString18() + objType;
                    }
                    label +=  StringTable.GetString18() + AssetDatabase.GetAssetPath(obj);
                }
                else
                {
                    label = StringTable.GetString13();
                }

                // The side-by-side layout follows m_RightAnim and the stacked one follows
                // m_LeftAnim.
                if (m_RightAnim.faded != 0f)
                {
                    GUI.color = new Color(1f, 1f, 1f, m_RightAnim.faded);
                    DrawPreviewLeft(s_MaximizedWidth.GetValue(), label, editor);
                }
                if (m_LeftAnim.faded != 0f)
                {
                    GUI.color = new Color(1f, 1f, 1f, m_LeftAnim.faded);
                    DrawPreviewRight(s_MaximizedWidth.GetValue(), label, editor);
                }

                GUI.color = Color.white;
            }
            
            // Draws a 32-wide icon centred horizontally at the top of the pane.
            GUI.Label(new Rect(position.width * 0.5f - 16f, 2f, 32f, SelectorStyles.IconStyle.fixedHeight), GUIContent.none, SelectorStyles.IconStyle);
        }
        
        /// <summary>
        /// The height argument is the pane height. With height 100 and width 400, the thumbnail is
        /// (5, 5, 90, 90) and the label box is at x 103, y 12.5, width 292 and height 75, centred
        /// vertically.
        /// </summary>
        private void DrawPreviewLeft(float height, string label, Editor editor)
        {
            var left = new Rect(kPreviewToggleEdgeSize, kPreviewToggleEdgeSize, height - kPreviewToggleEdgeSize*2, height - kPreviewToggleEdgeSize*2);
            var right = new Rect(height + 3, (height - kPreviewHorizontalHeight) * 0.5f, position.width - height -3- kPreviewToggleEdgeSize, kPreviewHorizontalHeight);
            if (editor != null && editor.HasPreviewGUI())
                editor.OnPreviewGUI(left, SelectorStyles.PreviewBackgroundStyle);
            if (EditorGUIUtility.isProSkin)
                EditorGUI.DropShadowLabel(right, label, SelectorStyles.LabelStyle);
            else
                GUI.Label(right, label, SelectorStyles.LabelStyle);
        }

        /// <summary>
        /// The preview fills the pane minus the margin on each side, and the label is drawn over it
        /// with the bottom-aligned style.
        /// </summary>
        private void DrawPreviewRight(float height, string label, Editor editor)
        {
            var preview = new Rect(kPreviewToggleEdgeSize, kPreviewToggleEdgeSize, position.width - kPreviewToggleEdgeSize*2, height - kPreviewToggleEdgeSize*2);
            if(editor != null && editor.HasPreviewGUI())
                editor.OnPreviewGUI(preview, SelectorStyles.PreviewBackgroundStyle);
            if (EditorGUIUtility.isProSkin)
                EditorGUI.DropShadowLabel(preview, label, SelectorStyles.BottomLabelStyle);
            else
                EditorGUIBridge.DoDropShadowLabel(preview, EditorGUIUtilityBridge.TempContent(label), SelectorStyles.BottomLabelStyle, 0.3f);
        }

        private void BindItem(VisualElement element, int index)
        {
            // Indices outside the current list are ignored.
            if (index < 0 || index >= m_ListViewItems.Count ) return;
                var item = m_ListViewItems[index];

                var icon = element.Q<PreviewImage>(null, ThumbnailClass);
                // Tells the thumbnail whether this row is the active entry so it can use the
                // active-state icon.
                icon.Bind(item, m_Active == item);

                var label = element.Q<Label>(null, LabelClass);
                label.text = item.DisplayName;
        }

        private static VisualElement MakeItem()
        {
            var container = new VisualElement();
            container.AddToClassList(ItemClass);

            var icon = new PreviewImage { scaleMode = ScaleMode.ScaleToFit };
            icon.AddToClassList(ThumbnailClass);
            container.Add(icon);

            var label = new Label();
            label.AddToClassList(LabelClass);
            container.Add(label);

            return container;
        }

        /// <summary>
        /// Only records the entry; this may be null if the item is not an ObjectEntry.
        /// </summary>
        private void OnSelectionChanged(ObjectEntry item)
        {
            m_Active = item;
        }

        /// <summary>
        /// Choosing an item, unlike selecting, closes the window at once. It does not fire the
        /// select callback or update the context; the result reaches the caller through OnDisable's
        /// close callback.
        /// </summary>
        private void OnItemsChosen(IEnumerable<object> chosenItems)
        {
            OnSelectionChanged(chosenItems.FirstOrDefault() as ObjectEntry);
            m_canceled = false;
            Close();
        }

        /// <summary>
        /// Roots are the GetString15 path plus each visible package's asset path, with duplicates
        /// skipped. Each root's hierarchy is walked with NextWithDepthCheck from the root's depth.
        /// The method is lazy, so the walk runs while CreateSearchList adds the results.
        /// </summary>
        private static IEnumerable<ObjectEntry> GetPackageAssets(ObjectSelectorSearchContext context)
        {
            var rootPaths = new List<string>();
            rootPaths.Add(StringTable.GetString15());
            var packages = PackageManagerUtilityInternalBridge.GetAllVisiblePackages(true);
            foreach (var package in packages)
            {
                if (!rootPaths.Contains(package.assetPath))
                    rootPaths.Add(package.assetPath);
            }

            foreach (var rootPath in rootPaths)
            {
                var data = new HierarchyProperty(rootPath);
                var startDepth = data.depth;
                int[] expanded = null;
                while (data.NextWithDepthCheck(expanded, startDepth))
                {
                    var obj = data.pptrValue;
                    // Entries whose object cannot be loaded are skipped.
                    if (obj == null) continue;
                        
                    var objType = obj.GetType();
                    Component[] objectComponents = null;
                    // A GameObject asset matches if GameObject itself fits a required type or any
                    // of its components does. For example, with Rigidbody required, a prefab with
                    // a Rigidbody is listed. Components are fetched once per object and reused
                    // across the required types. A null requiredTypes matches nothing.
                    var hasTypeWereLookingFor = context.requiredTypes != null && context.requiredTypes.Any(x =>
                    {
                        if (objType == typeof(GameObject))
                        {
                            var components = obj as GameObject;
                            objectComponents = objectComponents ?? components.GetComponents<Component>();
                            return x.IsAssignableFrom(objType) || objectComponents.Any(component =>
                            {
                                var componentAssignableFrom = x.IsAssignableFrom(component.GetType());
                                return componentAssignableFrom;
                            });
                        }
                        return x.IsAssignableFrom(objType);
                    });

                    if (!hasTypeWereLookingFor)
                        continue;

                    yield return new ObjectEntry(data, HierarchyType.Assets);
                }
            }
        }
        
        /// <summary>
        /// Walks the GameObjects hierarchy of the loaded scenes. A required GameObject type accepts
        /// every object; any other type needs a component assignable to it, and components are
        /// fetched again for each such type.
        /// </summary>
        private static IEnumerable<ObjectEntry> GetSceneObjects(ObjectSelectorSearchContext context)
        {
            var data = new HierarchyProperty(HierarchyType.GameObjects,false);

            while (data.Next(null))
            {
                var gameObject = data.pptrValue as GameObject;
                if(gameObject == null) continue;
                
                var gameObjectType = gameObject.GetType();
                var hasTypeWereLookingFor = context.requiredTypes != null && context.requiredTypes.Any(type =>
                {
                    if (type == typeof(GameObject))
                    {
                        return true;
                    }
                    var components = gameObject.GetComponents<Component>();
                    return components.Any(component =>
                    {
                        var typeIsAssignableFrom = type.IsAssignableFrom(component.GetType());
                        return typeIsAssignableFrom;
                    });
                });
                    if(!hasTypeWereLookingFor)
                        continue;

                yield return new ObjectEntry(data, HierarchyType.GameObjects);
            }
        }

        /// <summary>
        /// Looks up built-in resources for each id in a fixed list. Only resources that resolve to
        /// an object directly assignable to a required type are kept; components are not checked
        /// here.
        /// </summary>
        private static IEnumerable<ObjectEntry> GetBuiltinResources(ObjectSelectorSearchContext context)
        {
            var iconsNeeded = new[] {43, 21, 28, 128, 48, 213, 1113};
            foreach (var iconId in iconsNeeded)
            {
                var objectsInResource = EditorGUIUtilityBridge.GetBuiltinResourceList(iconId);
                foreach (var builtinResource in objectsInResource)
                {
                        var objectResource = EditorUtility.InstanceIDToObject(builtinResource.m_InstanceID);
                        if (objectResource == null) continue;
                        var hasTypeWereLookingFor = context.requiredTypes != null && context.requiredTypes.Any(type =>
                        {
                            var typeIsAssignableFrom = type.IsAssignableFrom(objectResource.GetType());
                            return typeIsAssignableFrom;
                        });
                        if (!hasTypeWereLookingFor)
                            continue;
                        
                        yield return new ObjectEntry(builtinResource);
                }
            }
        }

        /// <summary>
        /// With no active entry this returns null without a lookup.
        /// </summary>
        UnityEngine.Object GetSelectedObject() => m_Active == null
            ? null
            : EditorUtility.InstanceIDToObject(m_Active.InstanceId);

        /// <summary>
        /// The two toggles act as radio buttons: turning one on switches the source, clears the
        /// other silently and refreshes, and turning the active one off is undone so one stays on.
        /// </summary>
        private void SelectionLogic(ChangeEvent<bool> evt)
        {
            if (evt.newValue)
            {
                m_hierarchyType = HierarchyType.Assets;
                m_SceneToggle.SetValueWithoutNotify(false);
                RefreshListView();
            }
            else
            {
                m_AssetToggle.SetValueWithoutNotify(true);
            }
        }
        private void SceneSelectionLogic(ChangeEvent<bool> evt)
        {
            if (evt.newValue)
            {
                m_hierarchyType = HierarchyType.GameObjects;
                m_AssetToggle?.SetValueWithoutNotify(false);
                RefreshListView();
            }
            else
            {
                m_SceneToggle.SetValueWithoutNotify(true);
            }
        }

        /// <summary>
        /// Saves the new pane height for later opens and changes only the targets, so a resize that
        /// crosses a threshold cross-fades between layouts.
        /// </summary>
        private void PreviewBarOnGeometryChanged(GeometryChangedEvent evt)
        {
            s_MaximizedWidth.SetValue(evt.newRect.height);
            var showLeft = CanShowLeft();
            var showRight = CanShowRight();
            m_LeftAnim.target = showLeft && !showRight;
            m_RightAnim.target = showLeft && showRight;
        }

        void OnInitialFocus()
        {
            m_ListView.Focus();
            IsPreviewOpen = true;
        }

        bool MatchesCustomFilter(ObjectEntry item) => item.DisplayName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Row data; InstanceId is the key used to match the context's current object and to
        /// resolve the selection.
        /// </summary>
        public class ObjectEntry
        {
            public int InstanceId;
            public string DisplayName;
            public HierarchyType Source;
            public bool IsBuiltin;
            Texture2D m_Icon;
            internal string guid;

            /// <summary>
            /// Icons for non-built-in entries are found on demand. Asset entries return
            /// AssetDatabase results on each call, first by instance path and then by guid, while
            /// scene entries store their mini thumbnail in m_Icon. Built-in entries return only
            /// what SetIcon or a constructor stored.
            /// </summary>
            public Texture2D Icon
            {
                get
                {
                    if (m_Icon == null && !IsBuiltin)
                    {
                        if (Source == HierarchyType.Assets)
                        {
                            var path = InstanceId != 0 ? AssetDatabase.GetAssetPath(InstanceId) : null;
                            if (path != null)
                            {
                                return AssetDatabase.GetCachedIcon(path) as Texture2D;
                            }

                            path = !string.IsNullOrEmpty(guid) ? AssetDatabase.GUIDToAssetPath(guid) : null;
                            if (path != null)
                            {
                                return InternalEditorUtility.FindIconForFile(path);
                            }
                        }
                        else if (Source == HierarchyType.GameObjects)
                        {
                            var obj = EditorUtility.InstanceIDToObject(InstanceId);
                            m_Icon = AssetPreview.GetMiniThumbnail(obj);
                        }
                    }
                    return m_Icon;
                }
            }

            public void SetIcon(Texture2D value)
            {
                m_Icon = value;
            }

            public ObjectEntry() { }

            public ObjectEntry(HierarchyProperty property, HierarchyType type)
            {
                InstanceId = property.instanceID;
                DisplayName = property.name;
                Source = type;
                IsBuiltin = false;
                // Sub-assets keep the hierarchy's icon and empty folders get the empty-folder
                // texture. Other entries leave m_Icon null so the Icon getter resolves it later.
                if (!property.isMainRepresentation)
                {
                    m_Icon = property.icon;
                }
                else if (property.isFolder && !property.hasChildren)
                {
                    m_Icon = EditorGUIUtility.FindTexture(UnityEditor.Experimental.EditorResources.emptyFolderIconName);
                }
                else
                {
                    m_Icon = null;
                }
                if (Source == HierarchyType.Assets)
                {
                    guid = property.guid;
                }
            }
            
            /// <summary>
            /// Built-in entries keep the default Source and are flagged IsBuiltin, so they get
            /// icons only through SetIcon.
            /// </summary>
            internal ObjectEntry(BuiltinResource resource)
            {
                InstanceId = resource.m_InstanceID;
                DisplayName = resource.m_Name;
                IsBuiltin = true;
            }
        }

        private static class SelectorStyles
        {
            public static GUIStyle LabelStyle = StringTable.GetString527();
            
            public static GUIStyle BottomLabelStyle = StringTable.GetString528();

            public static GUIStyle IconStyle = StringTable.GetString529();

            public static GUIStyle BoxStyle = StringTable.GetString530();

            public static GUIStyle PreviewBackgroundStyle = StringTable.GetString531();
        }

        /// <summary>
        /// Thumbnail element reused across rows. A bound entry without an icon is polled for an
        /// asset preview through a scheduled task until the element is bound again.
        /// </summary>
        private class PreviewImage : Image
        {
            private ObjectEntry m_Item;
            private IVisualElementScheduledItem m_PreviewUpdater;
            private bool m_ForActiveBackground;

            public void Bind(ObjectEntry item, bool forActiveBackground)
            {
                // Stops polling for the previous row's entry before this recycled element shows
                // another.
                m_PreviewUpdater?.Pause();

                m_Item = item;
                m_ForActiveBackground = forActiveBackground;
                Texture2D smallPreview = item.Icon;
                if (smallPreview != null)
                {
                    SetPreview(smallPreview);
                }
                else if (item.InstanceId != 0)
                {
                    if (m_PreviewUpdater == null)
                    {
                        // Until(() => false) never ends the task, so it runs until the next Bind
                        // pauses it; later binds resume the same task.
                        m_PreviewUpdater = schedule.Execute(UpdatePreview).Until(() => false);
                    }
                    else
                    {
                        m_PreviewUpdater.Resume();
                    }
                }
                else
                {
                    // Entries with InstanceId 0, such as m_None, show no image.
                    SetPreview(null);
                }
            }

            private void SetPreview(Texture2D smallPreview)
            {
                // The active row swaps in the active-state variant of the icon when one exists and
                // otherwise keeps the original.
                if (smallPreview != null && m_ForActiveBackground)
                {
                    var overlay = EditorUtilityBridge.GetIconInActiveState(smallPreview) as Texture2D;
                    if (overlay)
                    {
                        smallPreview = overlay;
                    }
                }

                image = smallPreview;
            }

            private void UpdatePreview()
            {
                // The preview may not be ready yet, so each tick sets whatever is returned,
                // including null.
                var smallPreview = AssetPreviewBridge.GetAssetPreview(m_Item.InstanceId);
                SetPreview(smallPreview);
            }
        } 
    }
}
