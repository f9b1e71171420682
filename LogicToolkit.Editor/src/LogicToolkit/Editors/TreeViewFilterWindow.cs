/*
 * Shows a single drop-down window whose only content is the view that the data source's Filter
 * builds, and keeps the window's height matched to that content. ShowWindow reuses one static
 * instance, stores the data source on it, and then shows it; CreateGUI reads that stored source
 * when it builds the view.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace LogicToolkit.Editors
{
    class TreeViewFilterWindow : SubWindow
    {
        static TreeViewFilterWindow instance;

        Controls.TreeViewDataSource builder;

        void CreateGUI()
        {
            Controls.StyleSheetLoader.ApplyStyleSheets(rootVisualElement);
            rootVisualElement.AddToClassList(Localization.StringTable.GetString629());

            var scrollView = new ScrollView();
            rootVisualElement.Add(scrollView);
            var navBar = builder.Filter.CreateView(builder);
            scrollView.Add(navBar);

            scrollView.contentContainer.RegisterCallback<GeometryChangedEvent>(HandleGeometryChangedEvent);
        }

        void ShowDropDownFor(Rect activatorRect, Controls.TreeViewDataSource builder)
        {
            // Stored before showing because CreateGUI reads builder.Filter.
            this.builder = builder;
            ShowAsDropDown(activatorRect, new Vector3(300, 320));
            // Lowers the minimum height so the geometry handler can shrink the window to short
            // content.
            minSize = new Vector2(minSize.x, 25);
        }

        void HandleGeometryChangedEvent(GeometryChangedEvent evt)
        {
            // Fits the window to its content plus one standard spacing, clamped to the size
            // limits; for example, content of 10 is raised to the minimum of 25.
            float height = Mathf.Clamp(evt.newRect.height + EditorGUIUtility.standardVerticalSpacing, minSize.y, maxSize.y);

            Rect screenPos = GUIUtility.GUIToScreenRect(rootVisualElement.worldBound);
            screenPos.height = height;
            position = screenPos;
        }

        public static void ShowWindow(Rect activatorRect, Controls.TreeViewDataSource builder)
        {
            if (instance == null)
                instance = CreateInstance<TreeViewFilterWindow>();
            instance.ShowDropDownFor(activatorRect, builder);
        }
    }
}
