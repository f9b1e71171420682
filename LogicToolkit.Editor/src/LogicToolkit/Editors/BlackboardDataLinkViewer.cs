/*
 * An editor window that lists the registry's blackboard link instances on the left, filtered by a
 * search field, and shows the selected instance's details and referencing sources on the right.
 * Registry updates and search edits both go through SetupItemList, which refills m_Items in place,
 * rebuilds the list and reselects the previous item when it is still present. Selecting an item
 * runs ItemSelected, which releases the previous serialized object scope and change handler before
 * it builds read-only fields and a list view for the new item. That item's change handler then
 * keeps the references list current until another item is chosen or the window is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Blackboard.Data;
using Controls;
using Localization;
using Metadata;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    internal class BlackboardDataLinkViewer : EditorWindow
    {
        public const string DataLinkTitle = "Logic Data Link";
        public static readonly string LocalizedTitle = L10n.Tr("Logic Data Link");
        private const float MinLeftPanelWidth = 200f;
        /// <summary>
        /// Used as the minimum height of the references pane at the bottom right, both as its style
        /// and as the floor for the saved height.
        /// </summary>
        private const float MinLeftPanelHeight = 200f;

        private ToolbarSearchField m_SearchField;
        private ListView m_LeftListView;
        private VisualElement m_RightPanel;
        private ListView m_RightListView;
        /// <summary>
        /// m_Items and m_References are the item sources of the two list views and are only changed
        /// in place, so each list view keeps the same list object and needs Rebuild after a change.
        /// </summary>
        private List<Internal.BlackboardLinkInstance> m_Items = new List<Internal.BlackboardLinkInstance>();
        /// <summary>
        /// The instance shown on the right. Its change handler is registered only while its asset
        /// exists.
        /// </summary>
        private Internal.BlackboardLinkInstance m_Selected;
        private List<BlackboardDataLinkReference> m_References = new List<BlackboardDataLinkReference>();
        /// <summary>
        /// Disposed before a new scope is acquired and when the window is destroyed.
        /// </summary>
        private SerializedObjectScope m_SerializedObjectScope;
        /// <summary>
        /// The last search text, kept so that a registry update refilters with the same query.
        /// </summary>
        private string m_SearchString;

        [MenuItem("Window/Logic Toolkit/Logic Data Link")]
        internal static void ShowWindow()
        {
            // GetWindow reuses an open window of this type or creates one, and prefers to dock it
            // beside a LogicEditorWindow.
            var window =
                GetWindow<BlackboardDataLinkViewer>(new Type[] { typeof(LogicEditorWindow) });
            window.Show();
        }

        private void OnEnable()
        {
            titleContent = new GUIContent(LocalizedTitle, MemberIcons.NumberIcon);
            // The handler is added here and removed in OnDisable, so the list refreshes on
            // registry changes only while the window is enabled.
            Internal.BlackboardRegistry.AddRegistryHandler(OnBlackboardLinkListUpdated);
        }

        private void OnDisable()
        {
            Internal.BlackboardRegistry.RemoveRegistryHandler(OnBlackboardLinkListUpdated);
        }

        private void OnDestroy()
        {
            ClearSerializedObjectScope();
            ClearSelection();
        }

        private void CreateGUI()
        {
            // If the style sheets fail to load, the error is logged and no controls are built.
            if (!StyleSheetLoader.ApplyStyleSheets(rootVisualElement))
            {
                Debug.LogError(string.Format(L10n.Tr("Unable to load default UI styles for {0}"), LocalizedTitle));
                return;
            }

            CreateControls();
        }

        private void CreateControls()
        {
            var splitView = new TwoPaneSplitView();
            rootVisualElement.Add(splitView);
            var leftPanel = new VisualElement()
            {
                style =
                {
                    minWidth = MinLeftPanelWidth
                }
            };

            // Each layout change of the left panel saves its width, which the next CreateControls
            // reads back.
            leftPanel.RegisterCallback<GeometryChangedEvent>(evt =>
            {
                UserSettings.instance.SetDataLinkViewerSidePanelWidth(evt.newRect.width);
            });
            splitView.Add(leftPanel);

            var rightPanelSplitView = new TwoPaneSplitView()
                { orientation = TwoPaneSplitViewOrientation.Vertical, fixedPaneIndex = 1, style = { minWidth = 150 } };
            splitView.Add(rightPanelSplitView);

            // The saved width is floored at the minimum, so a saved width of 120 opens at 200.
            splitView.fixedPaneInitialDimension = Mathf.Max(UserSettings.instance.GetDataLinkViewerSidePanelWidth(), MinLeftPanelWidth);

            var searchToolbar = new Toolbar();
            leftPanel.Add(searchToolbar);

            m_SearchField = new ToolbarSearchField();
            m_SearchField.AddToClassList(StringTable.GetString7());
            m_SearchField.RegisterValueChangedCallback(OnSearchFieldChanged);
            searchToolbar.Add(m_SearchField);

            m_LeftListView = new ListView
            {
                itemsSource = m_Items,
                reorderable = false,
                showAddRemoveFooter = false,
                makeItem = MakeSourceItem,
                bindItem = BindSourceItem,
                selectionType = SelectionType.Single,
                style =
                {
                    flexGrow = 1f
                }
            };
            // Selection on the left drives the right panel. On the right, itemsChosen rather than
            // selection pings the source.
            m_LeftListView.selectionChanged += OnItemSelected;
            leftPanel.Add(m_LeftListView);
            m_RightPanel = new VisualElement() { style = { minHeight = 150 } };
            rightPanelSplitView.Add(m_RightPanel);

            var referencesPane = new TitledPane(L10n.Tr(StringTable.GetString38())) { style = { minHeight = MinLeftPanelHeight } };
            referencesPane.RegisterCallback<GeometryChangedEvent>(evt =>
            {
                UserSettings.instance.SetDataLinkViewerReferencedSourcesHeight(evt.newRect.height);
            });
            rightPanelSplitView.Add(referencesPane);

            m_RightListView = new ListView
            {
                itemsSource = m_References,
                reorderable = false,
                showAddRemoveFooter = false,
                makeItem = MakeReferenceItem,
                bindItem = BindReferenceItem,
                selectionType = SelectionType.Single,
                style =
                {
                    flexGrow = 1f
                }
            };
            m_RightListView.itemsChosen += OnReferenceItemChosen;
            referencesPane.Add(m_RightListView);

            // The saved references height gets the same floor, so a saved height of 150 opens at
            // 200.
            rightPanelSplitView.fixedPaneInitialDimension = Mathf.Max(UserSettings.instance.GetDataLinkViewerReferencedSourcesHeight(), MinLeftPanelHeight);

            SetupItemList(m_SearchString);
        }

        private void SetupItemList(string searchString)
        {
            m_SearchString = searchString;
            // With search text, all instances are collected into a temporary list, and
            // SearchUtility writes the name matches into m_Items ordered with CompareByName.
            // Without search text, m_Items gets every instance in the order the registry yields
            // them.
            if (!string.IsNullOrEmpty(searchString))
            {
                var unsortedItems = new List<Internal.BlackboardLinkInstance>();
                Internal.BlackboardRegistry.CollectInstances(unsortedItems);

                m_Items.Clear();
                SearchUtility.FilterAndSort<Internal.BlackboardLinkInstance>(unsortedItems, searchString, m_Items,
                    AsMatchInfo, CompareByName, null, default, true, StringTable.GetString2());
            }
            else
            {
                m_Items.Clear();
                Internal.BlackboardRegistry.CollectInstances(m_Items);
            }

            m_LeftListView.Rebuild();
            // After the rebuild, the previously selected instance is looked up again by reference
            // in the new list.
            RestoreSelectedItem();
            return;

            static MatchInfo AsMatchInfo(Internal.BlackboardLinkInstance x)
            {
                // Matching and sorting both go by the asset's name; a link with no asset has an
                // empty name.
                return new MatchInfo(GetName(x), null, null, null);
            }

            static int CompareByName(Internal.BlackboardLinkInstance a, Internal.BlackboardLinkInstance b)
            {
                // string.CompareTo is culture-sensitive, so the order follows the current culture.
                // Instances with missing assets sort first because their names are empty.
                return GetName(a).CompareTo(GetName(b));
            }

            static string GetName(Internal.BlackboardLinkInstance x)
            {
                return x.GetInstanceAsset() != null ? x.GetInstanceAsset().name : string.Empty;
            }
        }

        private void SetupReferences()
        {
            // References come from the selected instance's links even when its asset is missing.
            // With nothing selected, the list is emptied.
            m_References.Clear();

            if (m_Selected != null)
            {
                m_References.AddRange(m_Selected.links);
            }
            
            m_RightListView.Rebuild();
        }

        private VisualElement MakeReferenceItem()
        {
            var visualElement = new ReferenceLabel();
            return visualElement;
        }

        private void BindReferenceItem(VisualElement element, int i)
        {
            var item = m_References[i];
            var visualElement = element as ReferenceLabel;
            visualElement.BindReferenceLabel(item);
        }

        private void OnBlackboardLinkListUpdated()
        {
            SetupItemList(m_SearchString);
        }

        private VisualElement MakeSourceItem()
        {
            var visualElement = new DataItemLabel();
            return visualElement;
        }

        private void BindSourceItem(VisualElement element, int i)
        {
            var item = m_Items[i];
            var visualElement = element as DataItemLabel;
            visualElement.BindDataItemLabel(item);
        }

        private void RestoreSelectedItem()
        {
            if (m_Selected != null)
            {
                // When the instance is not in the refreshed or filtered list, the list view's
                // selection is cleared.
                var i = m_Items.IndexOf(m_Selected);

                if (i >= 0)
                {
                    m_LeftListView.SetSelection(i);
                }
                else
                {
                    m_LeftListView.ClearSelection();
                }
            }
        }

        private void OnItemSelected(IEnumerable<object> items)
        {
            // Selection is single, so the last item is the only one. An empty selection gives
            // null, which empties the right panel.
            var item = items.LastOrDefault() as Internal.BlackboardLinkInstance;
            ItemSelected(item);
        }

        private void OnReferenceItemChosen(IEnumerable<object> objects)
        {
            var lastOrDefault = objects.LastOrDefault() as BlackboardDataLinkReference;

            // itemsChosen fires on double-click or Enter. References without a bound object are
            // ignored.
            if (lastOrDefault != null && lastOrDefault.GetBoundObject() != null)
            {
                EditorGUIUtility.PingObject(lastOrDefault.GetBoundObject());
            }
        }

        private static string CreateLabel(string value)
        {
            // Turns a field name into spaced words, so shareType becomes Share Type, and then
            // localizes the result.
            return L10n.Tr(ObjectNames.NicifyVariableName(value));
        }

        private void ClearSelection()
        {
            if (m_Selected != null)
            {
                // The handler is removed before the reference is dropped, so a later change can't
                // refresh the references for an item that is no longer shown.
                m_Selected.RemoveChangeHandler(SetupReferences);
                m_Selected = null;
            }
        }

        private void ItemSelected(Internal.BlackboardLinkInstance item)
        {
            // Reselecting the same instance, for example when RestoreSelectedItem sets the
            // selection after a refresh, keeps the current panel instead of rebuilding it.
            if (m_Selected == item) return;

            ClearSerializedObjectScope();
            ClearSelection();

            m_RightPanel.Clear();
            m_References.Clear();

            m_Selected = item;

            // The key fields, source asset and variables are shown only while the instance's asset
            // exists, and every field is disabled. A missing asset leaves the panel empty and
            // registers no change handler, but the references below are still listed.
            if (m_Selected != null && m_Selected.GetInstanceAsset() != null)
            {
                var enumField = new EnumField(CreateLabel(BlackboardDataLinkReference.GetShareTypeLabel()),
                    m_Selected.GetKey().ShareType);
                enumField.SetEnabled(false);

                m_RightPanel.Add(enumField);

                var scriptField = new TextField(CreateLabel(BlackboardDataLinkReference.GetTagLabel()))
                {
                    value = m_Selected.GetKey().Tag
                };
                scriptField.SetEnabled(false);
                m_RightPanel.Add(scriptField);

                var objectField = new ObjectField(CreateLabel(BlackboardDataLinkReference.GetAssetLabel()))
                {
                    value = m_Selected.GetSourceAsset(),
                    objectType = typeof(BlackboardAsset)
                };
                objectField.SetEnabled(false);
                m_RightPanel.Add(objectField);

                // The scope comes from SerializedObjectCache for the instance asset and is held
                // until the next selection or OnDestroy disposes it.
                m_SerializedObjectScope = SerializedObjectCache.Acquire(m_Selected.GetInstanceAsset());
                var blackboardProp = m_SerializedObjectScope.SerializedObject.FindProperty(BlackboardAsset.BlackboardPropertyName());
                var foldout = new BlackboardVariableListView
                (
                    blackboardProp,
                    true,
                    "Blackboard",
                    true
                )
                {
                    style =
                    {
                        flexGrow = 1f
                    }
                };

                m_RightPanel.Add(foldout);

                // Registered last, after the panel is built. ClearSelection removes it.
                m_Selected.AddChangeHandler(SetupReferences);
            }

            // Runs for every new selection, including null, so the references list never keeps the
            // previous item's links.
            SetupReferences();
        }

        private void ClearSerializedObjectScope()
        {
            if (m_SerializedObjectScope != null)
            {
                m_SerializedObjectScope.Dispose();
                m_SerializedObjectScope = null;
            }
        }

        private void OnSearchFieldChanged(ChangeEvent<string> evt)
        {
            SetupItemList(evt.newValue);
        }

        private sealed class ReferenceLabel : LabelBase
        {
            public ReferenceLabel()
            {
            }
            
            public void BindReferenceLabel(BlackboardDataLinkReference item)
            {
                if (item.GetBoundObject() != null)
                {
                    // A reference without a bound object is labeled as a runtime graph.
                    Text = item.GetBoundObject().name;
                }
                else
                {
                    Text = L10n.Tr("Runtime Graph");
                }
            }
        }

        private sealed class DataItemLabel : LabelBase
        {
            public DataItemLabel()
            {
            }

            public void BindDataItemLabel(Internal.BlackboardLinkInstance item)
            {
                // An instance whose asset is gone still appears in the list, labeled as a missing
                // reference.
                if (item.GetInstanceAsset() != null)
                {
                    Text = item.GetInstanceAsset().name;
                }
                else
                {
                    Text = L10n.Tr("Missing Blackboard Reference");
                }
            }
        }
    }
}
