/*
 * Base for the generator window's detail panes: it builds a header showing the item's icon, tint
 * and name, followed by a separate content area. Because contentContainer is overridden, Add calls
 * from subclasses land in that area, while the constructor uses hierarchy.Add to place the header
 * above it.
 */
using UnityEngine;
using UnityEngine.UIElements;
using LogicToolkit.Editors.Generator;

namespace Controls
{
    class DetailViewBase<T> : VisualElement where T : TreeItemModel
    {
        public readonly ScriptGeneratorWindow Window;
        /// <summary>
        /// The tree node this pane describes, shown in the header and used by subclasses.
        /// </summary>
        public readonly T Item;

        /// <summary>
        /// Class names follow a block__element pattern; for example, the icon class becomes
        /// detail-view__header-icon.
        /// </summary>
        public const string DetailViewClass = "detail-view";
        public const string DetailViewHeaderClass = DetailViewClass + "__header";
        public const string DetailViewHeaderTitleContainerClass = DetailViewHeaderClass + "__title-container";
        public const string DetailViewHeaderIconClass = DetailViewHeaderClass + "-icon";
        public const string DetailViewHeaderLabelClass = DetailViewHeaderClass + "-label";
        public const string DetailViewContentContainerClass = DetailViewClass + "__content-container";
        public const string DetailViewHelpBoxClass = DetailViewClass + "__help-box";

        public readonly VisualElement HeaderContainer;
        public override VisualElement contentContainer { get; }

        public DetailViewBase(ScriptGeneratorWindow window, T data)
        {
            Window = window;
            Item = data;

            AddToClassList(DetailViewClass);

            HeaderContainer = new VisualElement();
            HeaderContainer.AddToClassList(DetailViewHeaderClass);
            hierarchy.Add(HeaderContainer);

            var titleContainer = new VisualElement();
            titleContainer.AddToClassList(DetailViewHeaderTitleContainerClass);
            HeaderContainer.Add(titleContainer);

            var icon = new Image()
            {
                scaleMode = ScaleMode.ScaleToFit,
                image = data.Icon,
                tintColor = data.Tint
            };

            icon.AddToClassList(DetailViewHeaderIconClass);
            titleContainer.Add(icon);

            var label = new Label(data.Name);

            label.AddToClassList(DetailViewHeaderLabelClass);
            titleContainer.Add(label);

            // Add content after header
            contentContainer = new VisualElement();
            contentContainer.AddToClassList(DetailViewContentContainerClass);
            hierarchy.Add(contentContainer);
        }
    }
}
