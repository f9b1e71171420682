/*
 * Shows a hierarchical menu popup with a search field on a toolbar and a container holding two
 * list columns. m_ActiveRoot is the level on screen, shown in m_OldPage. Moving to a child or to
 * the parent fills m_NewPage, inserts it in front of m_OldPage and animates the container's x
 * offset before swapping the pending level into m_OldPage and detaching m_NewPage again. Typing in
 * the search field asks the MenuSearcher for a flat result level and shows it at once, with no
 * animation. Choosing an enabled leaf raises ItemSelected, and choosing a branch navigates into
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Controls;
using Localization;
using LogicToolkit.Editors;
using LogicToolkit.UnityEditorBridge;
using Metadata;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using System.Linq;

namespace App.Blackboard.Data
{
    class MenuPopupView : VisualElement
    {
        /// <summary>
        /// A non-null SelectedItem on the searcher means a search result is shown. OnKeyDown and
        /// OnValueChanged both read it.
        /// </summary>
        internal MenuSearcher searcher;

        /// <summary>
        /// The level on screen. Its Children are the visible rows, and its Order is the highlighted
        /// row index used by keyboard navigation.
        /// </summary>
        AdvancedMenuItem m_ActiveRoot;
        FocusableSearchField m_SearchField;
        VisualElement m_Container;
        /// <summary>
        /// m_OldPage stays attached and shows m_ActiveRoot. m_NewPage is in the container only
        /// while a slide runs and holds the neighbouring level.
        /// </summary>
        MenuColumn m_NewPage;
        MenuColumn m_OldPage;
        /// <summary>
        /// Created on the first slide. It is then resumed rather than recreated, and
        /// Until(IsSlideDone) stops it once m_SlideRatio reaches 1.
        /// </summary>
        IVisualElementScheduledItem m_Slide;
        AdvancedMenuItem m_PendingRoot;
        /// <summary>
        /// Container offsets the slide interpolates between. An offset of 0 shows the column at
        /// index 0, and minus the container width shows the second column.
        /// </summary>
        Vector3 m_BeginPosition;
        Vector3 m_EndPosition;

        /// <summary>
        /// True while search results are shown. It is passed along on every SetItem call.
        /// </summary>
        bool m_IsFiltered;

        /// <summary>
        /// Raised for an enabled item without children, chosen by click, Enter or Right arrow.
        /// </summary>
        public System.Action<AdvancedMenuItem> ItemSelected;

        Toolbar m_Toolbar;

        public Toolbar ToolbarElement => m_Toolbar;

        public bool IsSearchFocused => m_SearchField.GetIsFocusTracking();

        public void SetSearchFocused(bool value) => m_SearchField.SetIsFocusTracking(value);

        /// <summary>
        /// Builds toolbar, search field and container, then shows the root in m_OldPage. m_NewPage
        /// starts out of the container and the offset at zero, which is the idle state every slide
        /// starts from and returns to.
        /// </summary>
        public MenuPopupView(MenuSearcher menuSearcher)
        {
            searcher = menuSearcher;
            m_ActiveRoot = menuSearcher.RootItem;
            StyleSheetLoader.ApplyStyleSheet(this, StringTable.GetString5());
            AddToClassList(StringTable.GetString6());

            m_Toolbar = new Toolbar();
            Add(m_Toolbar);

            m_SearchField = new FocusableSearchField();
            m_SearchField.AddToClassList(StringTable.GetString7());
            m_Toolbar.Add(m_SearchField);
            m_SearchField.RegisterValueChangedCallback(OnValueChanged);

            m_Container = new VisualElement();
            m_Container.AddToClassList(StringTable.GetString8());
            Add(m_Container);

            m_NewPage = new MenuColumn(this);
            m_OldPage = new MenuColumn(this);

            m_Container.Add(m_OldPage);
            m_OldPage.SetItem(m_ActiveRoot, m_IsFiltered);
            m_NewPage.RemoveFromHierarchy();
            m_Container.transform.position = Vector3.zero;

            // TrickleDown makes this handler run before the focused search field or list gets the
            // key, and StopPropagation in OnKeyDown keeps handled keys from reaching them.
            RegisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
        }

        /// <summary>
        /// Slide progress from 0 to 1, where exactly 1 means idle. OnItemSelected ignores requests
        /// while it is below 1, so only one slide runs at a time.
        /// </summary>
        float m_SlideRatio = 1f;
        /// <summary>
        /// For a move to the current level's parent, the new page shows that parent on the left and
        /// the container moves from minus the width to 0. Otherwise the old page is switched to
        /// menuItem, the new page takes menuItem.Parent on the left, and the container moves from 0
        /// to minus the width. With a 300 px wide container, entering a submenu moves x from 0 to
        /// -300.
        /// </summary>
        void OnItemSelected(AdvancedMenuItem menuItem)
        {
            if (m_SlideRatio != 1f)
                return;
            m_PendingRoot = menuItem;

            bool dir = m_ActiveRoot.Parent == menuItem;
            if (dir)
            {
                m_NewPage.SetItem(m_ActiveRoot.Parent, m_IsFiltered);
                m_BeginPosition = new Vector3(-m_Container.contentRect.width, 0, 0);
                m_EndPosition = Vector3.zero;
            }
            else
            {
                m_OldPage.SetItem(menuItem, m_IsFiltered);
                m_NewPage.SetItem(menuItem.Parent, m_IsFiltered);
                m_BeginPosition = Vector3.zero;
                m_EndPosition = new Vector3(-m_Container.contentRect.width, 0, 0);
            }

            // Index 0 places the new page to the left of the old one, which both position ranges
            // above rely on.
            m_Container.Insert(0, m_NewPage);
            // Setting the ratio to 0 makes IsSlideDone false again, so an existing scheduled item
            // can simply be resumed.
            m_SlideRatio = 0f;
            if (m_Slide == null)
                m_Slide = m_Container.schedule.Execute(SlideNextStep).Until(IsSlideDone);
            else
                m_Slide.Resume();
        }

        /// <summary>
        /// ts.deltaTime is in milliseconds. Advancing by seconds times 4 makes a full slide last
        /// about a quarter second; at a 16 ms tick the ratio grows by 0.064. On completion,
        /// m_OldPage takes the pending level, the new page is detached and the offset is reset, so
        /// what is on screen does not change at the swap.
        /// </summary>
        void SlideNextStep(TimerState ts)
        {
            var deltaTime = ts.deltaTime / 1000f;
            m_SlideRatio = Mathf.MoveTowards(m_SlideRatio, 1f, deltaTime * 4f);
            if (m_SlideRatio >= 1f)
            {
                m_SlideRatio = 1f;
                m_ActiveRoot = m_PendingRoot;
                m_OldPage.SetItem(m_ActiveRoot, m_IsFiltered);
                m_NewPage.RemoveFromHierarchy();
                m_Container.transform.position = Vector3.zero;
            }
            else
            {
                // SmoothStep eases the start and end of the motion; the ratio itself advances
                // linearly.
                var animState = Mathf.SmoothStep(0, 1, m_SlideRatio);
                m_Container.transform.position = Vector3.Lerp(m_BeginPosition, m_EndPosition, animState);
            }
        }

        /// <summary>
        /// Does nothing at the root, where Parent is null.
        /// </summary>
        void OnGoParent()
        {
            if (m_ActiveRoot.Parent != null)
                OnItemSelected(m_ActiveRoot.Parent);
        }

        /// <summary>
        /// True only while the ItemSelected callback runs.
        /// </summary>
        public bool IsSelecting { get; private set; }

        /// <summary>
        /// Disabled items are ignored. Items with children are navigated into instead of being
        /// reported.
        /// </summary>
        void OnSelected(AdvancedMenuItem item)
        {
            if(!item.IsEnabled)
                return;
            if (!item.HasChildren)
            {
                IsSelecting = true;
                ItemSelected(item);
                IsSelecting = false;
            }
            else
            {
                OnItemSelected(item);
            }
        }


        /// <summary>
        /// Up and Down wrap around and store the new index in m_ActiveRoot.Order, so the highlight
        /// is kept per level when the user leaves and comes back. Enter picks the highlighted row.
        /// </summary>
        void OnKeyDown(KeyDownEvent e)
        {
            int i;
            switch (e.keyCode)
            {
                case KeyCode.DownArrow:
                {
                    // With 5 children and Order 4, Down gives 5, which wraps to 0; Up from 0 wraps
                    // to 4. On an empty level, Up leaves Order at -1.
                    i = m_ActiveRoot.Order + 1;
                    if (i >= m_ActiveRoot.Children.Count)
                        i = 0;
                    m_ActiveRoot.Order = i;
                    m_OldPage.SetSelectedIndex(m_ActiveRoot.Order, true);
                    e.StopPropagation();
                    break;
                }
                case KeyCode.UpArrow:
                {
                    i = m_ActiveRoot.Order - 1;
                    if (i < 0)
                        i = m_ActiveRoot.Children.Count - 1;
                    m_ActiveRoot.Order = i;
                    m_OldPage.SetSelectedIndex(m_ActiveRoot.Order, true);
                    e.StopPropagation();
                    break;
                }
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                {
                    // The range check covers empty levels and an Order of -1, where Enter does
                    // nothing.
                    if (m_ActiveRoot.Order >= 0 && m_ActiveRoot.Order < m_ActiveRoot.Children.Count)
                        OnSelected(m_ActiveRoot.Children[m_ActiveRoot.Order]);
                    e.StopPropagation();
                    break;
                }

                default:
                {
                    // While a search result is shown, Escape, Right, Left and Backspace are not
                    // handled here and go on to the search field.
                    if(searcher.SelectedItem != null)
                        return;

                    switch (e.keyCode)
                    {
                        case KeyCode.Escape:
                            OnCancel(e);
                            break;
                        case KeyCode.RightArrow:
                        {
                            if (m_ActiveRoot.Order >= 0 && m_ActiveRoot.Order < m_ActiveRoot.Children.Count)
                                OnSelected(m_ActiveRoot.Children[m_ActiveRoot.Order]);

                            e.StopPropagation();
                            break;
                        }
                        case KeyCode.Backspace:
                        case KeyCode.LeftArrow:
                            OnGoParent();
                            e.StopPropagation();
                            break;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Re-dispatches Escape with this view as the target, so handlers on the view and its
        /// ancestors receive it. When the re-sent event comes back through OnKeyDown, the target
        /// check stops it from being sent a second time.
        /// </summary>
        void OnCancel(KeyDownEvent e)
        {
            if (e.target == this)
                return;
            // The pooled event is released when the using scope ends, after SendEvent.
            using var ne = KeyDownEvent.GetPooled(e.imguiEvent);
            ne.target = this;
            SendEvent(ne);
        }

        /// <summary>
        /// Each edit reruns the search and shows the result level directly, or the root when the
        /// filter is empty. Any running slide is paused and marked finished, and the new page is
        /// detached with the offset reset, so the slide state stays in its idle form.
        /// </summary>
        void OnValueChanged(ChangeEvent<string> e)
        {
            searcher.Search(e.newValue);
            m_IsFiltered = searcher.SelectedItem != null;
            m_ActiveRoot = searcher.SelectedItem ?? searcher.RootItem;
            m_SlideRatio = 1f;
            if(m_Slide != null)
                m_Slide.Pause();
            m_OldPage.SetItem(m_ActiveRoot, m_IsFiltered);
            m_OldPage.SetSelectedIndex(m_ActiveRoot.Order, false);
            m_NewPage.RemoveFromHierarchy();
            m_Container.transform.position = Vector3.zero;
        }

        bool IsSlideDone()
        {
            return m_SlideRatio >= 1f;
        }

        /// <summary>
        /// One column of the slide: a header button showing the level's Path, above a
        /// dynamic-height ListView over the level's Children. Scroll offset and highlighted index
        /// are stored on the AdvancedMenuItem itself, so both come back whenever that level is
        /// shown again, in either column.
        /// </summary>
        sealed class MenuColumn : VisualElement
        {
            readonly MenuPopupView m_Frame;
            AdvancedMenuItem menuItem;
            bool isFilter;
            Button m_GoParent;
            VisualElement m_Arrow;
            ListView m_List;
            ScrollView m_ScrollView;
            /// <summary>
            /// Replaced by the bound item's own Children list in SetPage, which the ListView then
            /// reads directly.
            /// </summary>
            List<AdvancedMenuItem> m_RawData = new List<AdvancedMenuItem>();

            public MenuColumn(MenuPopupView parentFrame)
            {
                name = PanelClass;
                AddToClassList(PanelClass);
                this.m_Frame = parentFrame;
                m_GoParent = new Button(ParentButtonAction);
                // Removing Button's default USS class drops the stock button look, so only the
                // class added next styles it.
                m_GoParent.RemoveFromClassList(Button.ussClassName);
                m_GoParent.AddToClassList(StringTable.GetString519());
                Add(m_GoParent);

                m_Arrow = new VisualElement();
                m_Arrow.AddToClassList(StringTable.GetString520());
                m_List = new ListView(m_RawData, 20, MakeItem, BindItem)
                {
                    virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
                    name = ListClass,
                    unbindItem = UnbindItem
                };
                m_List.AddToClassList(ListClass);
                Add(m_List);
                m_ScrollView = m_List.Q<ScrollView>();
                // Every scroll, by the user or by RestoreScrollValue, writes the offset back to
                // the bound menu item.
                m_ScrollView.horizontalScroller.valueChanged += ScrollChange;
                m_ScrollView.verticalScroller.valueChanged += ScrollChange;
            }

            void ScrollChange(float obj)
            {
                SaveScrollValue();
            }

            void SaveScrollValue()
            {
                if (menuItem != null)
                {
                    menuItem.ScrollPosition = m_ScrollView.scrollOffset;
                }
            }

            void RestoreScrollValue()
            {
                if (menuItem != null)
                {
                    m_ScrollView.scrollOffset = menuItem.ScrollPosition;
                }
            }

            /// <summary>
            /// Stores the clicked row as the level's Order before the frame acts, so arrow keys
            /// continue from that row.
            /// </summary>
            void ItemSelected(AdvancedMenuItem obj)
            {
                menuItem.Order = m_RawData.IndexOf(obj);
                m_Frame.OnSelected(obj);
            }

            /// <summary>
            /// Reacts on mouse down. currentTarget is the row that MakeItem registered the callback
            /// on, and rows with no bound item are ignored.
            /// </summary>
            void ClickItem(MouseDownEvent e)
            {
                var raw = (e.currentTarget as MenuItemRow).BoundItem;
                if (raw != null)
                {
                    ItemSelected(raw);
                    e.StopPropagation();
                }
            }

            /// <summary>
            /// Rebuild is needed because the items source becomes a different list instance. The
            /// scroll offset is restored first, and the selection is reapplied without autoscroll
            /// so the saved offset stands.
            /// </summary>
            void SetPage()
            {
                m_List.itemsSource = (m_RawData = menuItem.Children);
                m_List.Rebuild();
                RestoreScrollValue();
                SetSelectedIndex(menuItem.Order, false);
            }

            /// <summary>
            /// Deferred form of SetPage for a column not yet in a panel. It unregisters itself, so
            /// each deferral runs once.
            /// </summary>
            void OnAttachToPanel(AttachToPanelEvent evt)
            {
                SetPage();
                UnregisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            }

            /// <summary>
            /// The list is filled at once when the column's ScrollView is in a panel, and otherwise
            /// on the next attach. This matters for m_NewPage, which is detached between slides.
            /// </summary>
            public void SetItem(AdvancedMenuItem item, bool isFiltered)
            {
                menuItem = item;
                isFilter = isFiltered;
                m_GoParent.text = menuItem.Path;
                // The arrow is attached only when the header can navigate back, matching the
                // Parent check in ParentButtonAction.
                if (menuItem.Parent != null)
                    m_GoParent.Add(m_Arrow);
                else
                    m_Arrow.RemoveFromHierarchy();

                if (m_ScrollView.panel != null)
                    SetPage();
                else
                    RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            }

            /// <summary>
            /// An index at or past the item count becomes -1, while a negative index passes through
            /// unchanged. The one-element static buffer is shared by all columns to avoid an array
            /// per call.
            /// </summary>
            public void SetSelectedIndex(int index, bool autoScroll = true)
            {
                // clamp the selection to ensure we always scroll to the item
                if (m_List.itemsSource.Count <= index)
                    index = -1;

                s_SelectionBuffer[0] = index;
                m_List.SetSelectionWithoutNotify(s_SelectionBuffer);
                if (autoScroll)
                    m_List.ScrollToItem(index);
            }

            VisualElement MakeItem()
            {
                var result = new MenuItemRow();
                result.RegisterCallback<MouseDownEvent>(ClickItem);
                return result;
            }

            /// <summary>
            /// The search field's current text is passed so the row can highlight matches.
            /// </summary>
            void BindItem(VisualElement element, int index)
            {
                var item = m_RawData[index];
                var te = element as MenuItemRow;
                te.Bind(item, m_Frame.m_SearchField.value);
            }

            void UnbindItem(VisualElement element, int index)
            {
                var item = element as MenuItemRow;
                item.Unbind();
            }

            void ParentButtonAction()
            {
                if (menuItem.Parent != null)
                    m_Frame.OnGoParent();
            }

            /// <summary>
            /// USS class names built by appending StringTable suffixes to PanelClass. The rows use
            /// them both as element names and as classes.
            /// </summary>
            public static readonly string PanelClass = StringTable.GetString521();
            public static readonly string RowClass = PanelClass + StringTable.GetString23();
            public static readonly string RowContentClass = RowClass + StringTable.GetString326();
            public static readonly string IconClass = PanelClass + StringTable.GetString24();
            public static readonly string LabelClass = PanelClass + StringTable.GetString25();
            public static readonly string TypeLabelClass = PanelClass + StringTable.GetString522();
            public static readonly string PathLabelClass = PanelClass + StringTable.GetString523();
            public static readonly string SubmenuIconClass = PanelClass + StringTable.GetString524();
            public static readonly string HelpButtonClass = PanelClass + StringTable.GetString525();
            static readonly string ListClass = PanelClass + StringTable.GetString526();
            static int[] s_SelectionBuffer = new int[1];

            /// <summary>
            /// A row built once and reused by the ListView. Bind therefore sets visibility and text
            /// of every part for each item. Its parts sit in a content strip, with a second line
            /// below for the search path prefix.
            /// </summary>
            internal class MenuItemRow : VisualElement
            {
                readonly Image logoImage;
                readonly TextElement buttonText;
                readonly TextElement m_TypeText;
                readonly TextElement localizationText;
                readonly VisualElement foldout;
                readonly VisualElement m_HelpButton;
                readonly VisualElement m_Content;

                public AdvancedMenuItem BoundItem { get; private set; }
                /// <summary>
                /// Children added to a row through Add land in m_Content, which is where the bound
                /// item places its own elements.
                /// </summary>
                public override VisualElement contentContainer => m_Content;
                /// <summary>
                /// Records the classes Bind put on the type label, so Unbind can remove exactly
                /// those before the row is reused.
                /// </summary>
                List<string> m_StyleNames = new List<string>();

                public MenuItemRow()
                {
                    // ReSharper disable once VirtualMemberCallInConstructor
                    name = RowClass;
                    // ReSharper disable once VirtualMemberCallInConstructor
                    AddToClassList(RowClass);

                    var moduleButtonContainer = new VisualElement();
                    moduleButtonContainer.AddToClassList(RowContentClass);
                    // hierarchy.Add bypasses contentContainer; a plain Add here would nest the
                    // strip into m_Content.
                    hierarchy.Add(moduleButtonContainer);

                    logoImage = new Image { name = IconClass, scaleMode = ScaleMode.ScaleToFit };
                    logoImage.AddToClassList(IconClass);
                    moduleButtonContainer.Add(logoImage);

                    buttonText = new TextElement { name = LabelClass };
                    buttonText.AddToClassList(LabelClass);
                    moduleButtonContainer.Add(buttonText);

                    m_TypeText = new TextElement { name = TypeLabelClass, style = { display = DisplayStyle.None } };
                    m_TypeText.AddToClassList(TypeLabelClass);


                    moduleButtonContainer.Add(m_TypeText);

                    m_HelpButton = new Button(HelpButtonOnClick)
                    {
                        name = HelpButtonClass,
                        style =
                        {
                            display = DisplayStyle.None
                        },
                        tooltip = StringTable.GetString687()
                    };
                    m_HelpButton.RemoveFromClassList(Button.ussClassName);
                    m_HelpButton.AddToClassList(StringTable.GetString342());
                    m_HelpButton.AddToClassList(HelpButtonClass);
                    moduleButtonContainer.Add(m_HelpButton);

                    var icon = new Image { image = MemberIcons.ScriptIcon };
                    m_HelpButton.Add(icon);

                    m_Content = new VisualElement { style = { flexDirection = FlexDirection.Row } };
                    moduleButtonContainer.Add(m_Content);

                    foldout = new VisualElement { name = SubmenuIconClass, style = { display = DisplayStyle.None } };
                    foldout.AddToClassList(StringTable.GetString570());
                    foldout.AddToClassList(SubmenuIconClass);
                    moduleButtonContainer.Add(foldout);

                    localizationText = new TextElement { name = PathLabelClass, style = { display = DisplayStyle.None } };
                    localizationText.AddToClassList(PathLabelClass);
                    hierarchy.Add(localizationText);
                }

                public void Bind(AdvancedMenuItem menuItem, string filter)
                {
                    BoundItem = menuItem;
                    tooltip = menuItem.Tooltip;
                    logoImage.image = menuItem.Icon;
                    
                    logoImage.tintColor = menuItem.Tint;
                    logoImage.tooltip = menuItem.Subtitle;

                    // The filter is trimmed and split on spaces, so each word is highlighted
                    // separately.
                    var hasFilter = !string.IsNullOrEmpty(filter);
                    if (hasFilter)
                        buttonText.text = SearchUtility.HighlightMatches(menuItem.Path, filter.Trim().Split(' '), true, StringTable.GetString2());
                    else
                        buttonText.text = menuItem.Path;
                    // Disabled items are shown as disabled but still receive clicks; OnSelected
                    // ignores them.
                    buttonText.SetEnabled(menuItem.IsEnabled);

                    if (hasFilter)
                    {
                        // DisplayName is the localized parent prefix followed by Path (see
                        // AdvancedMenu.AddItem), so cutting Path's length off the end leaves the
                        // prefix. With a 12-character DisplayName and a 3-character Path, the
                        // first 9 characters remain, and they are shown only if not empty.
                        var suffix = menuItem.DisplayName;
                        suffix = suffix.Substring(0, suffix.Length - menuItem.Path.Length);
                        if (!string.IsNullOrEmpty(suffix))
                        {
                            localizationText.style.display = DisplayStyle.Flex;
                            localizationText.text = SearchUtility.HighlightMatches(suffix, filter.Trim().Split(' '), false, StringTable.GetString2());
                        }
                        else
                        {
                            localizationText.style.display = DisplayStyle.None;
                        }
                    }
                    else
                    {
                        localizationText.style.display = DisplayStyle.None;
                    }

                    var typeName = menuItem.TypeName;
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        // Each added class is recorded so Unbind can take it off again, keeping
                        // classes from one item from sticking to the next item bound to this row.
                        if (menuItem.TypeStyleNames != null)
                        {
                            foreach (var styleName in menuItem.TypeStyleNames)
                            {
                                m_StyleNames.Add(styleName); 
                                m_TypeText.AddToClassList(styleName);
                            }
                        }
                        m_TypeText.text = typeName;
                        m_TypeText.style.display = DisplayStyle.Flex;
                    }
                    else
                    {
                        m_TypeText.style.display = DisplayStyle.None;
                    }

                    if (menuItem.HasChildren)
                    {
                        foldout.style.display = DisplayStyle.Flex;
                    }
                    else
                    {
                        foldout.style.display = DisplayStyle.None;
                    }

                    if (!string.IsNullOrEmpty(menuItem.HelpUrl))
                    {
                        m_HelpButton.style.display = DisplayStyle.Flex;
                    }
                    else
                    {
                        m_HelpButton.style.display = DisplayStyle.None;
                    }

                    // The item may add its own elements to m_Content; Unbind passes the same
                    // container to OnUnbindItem.
                    menuItem.OnBindItem(m_Content);
                }

                public void Unbind()
                {
                    foreach (var t in m_StyleNames)
                    {
                        m_TypeText.RemoveFromClassList(t);
                    }

                    m_StyleNames.Clear();
                    if (BoundItem != null)
                        BoundItem.OnUnbindItem(m_Content);
                }

                /// <summary>
                /// The button is made visible in Bind only when the bound item has a HelpUrl.
                /// </summary>
                void HelpButtonOnClick()
                {
                    Help.BrowseURL(BoundItem.HelpUrl);
                }
            }
        }
    }
}
