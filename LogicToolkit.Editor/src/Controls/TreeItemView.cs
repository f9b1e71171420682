/*
 * Displays one entry of a searchable tree as an icon, a title and an optional subtitle. The
 * constructor builds the element hierarchy once and tags each part with a USS class name derived
 * from the tree's class name, so stylesheets can target the parts. Bind then fills those parts
 * from a TreeItemModel. For a WrapperItem it shows the inner entry and uses the wrapper's detail
 * text as the subtitle.
 */
using Localization;
using Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class TreeItemView : VisualElement
    {
        #region Classes

        /// <summary>
        /// Every part class name extends this base name with a suffix taken from the string table.
        /// </summary>
        public static readonly string BaseClassName = SearchableTreeView<TreeItemView>.TreeClassName + StringTable.GetString23();
        public static readonly string ContainerClassName = BaseClassName + StringTable.GetString326();
        public static readonly string IconClassName = BaseClassName + StringTable.GetString327();
        public static readonly string LabelClassName = BaseClassName + StringTable.GetString328();
        public static readonly string SubtitleClassName = BaseClassName + StringTable.GetString329();
        
        #endregion

        #region Fields
        private readonly Image _icon; 
        private readonly TextElement _title;
        private readonly TextElement _description;
        /// <summary>
        /// Owning code sets this through the internal setter; nothing in this class reads it.
        /// </summary>
        private TreeView _treeView;
        public readonly VisualElement Container;
        #endregion

        #region Properties

        public TreeView GetTreeView() => _treeView;
        internal void SetTreeView(TreeView value) => _treeView = value;
        #endregion

        #region Constructors

        public TreeItemView()
        {
            AddToClassList(BaseClassName);

            Container = new VisualElement();
            Container.AddToClassList(ContainerClassName);
            Add(Container);

            _icon = new Image
            {
                    scaleMode = ScaleMode.ScaleToFit
            };
            _icon.AddToClassList(IconClassName);
            Container.Add(_icon);
            
            _title = new TextElement();
            _title.AddToClassList(LabelClassName);
            Container.Add(_title);
            
            _description = new TextElement();
            _description.AddToClassList(SubtitleClassName);
            // The subtitle is a direct child of this element, outside Container, while the icon
            // and title sit inside Container.
            Add(_description);
        }

        #endregion

        #region Methods

        public virtual void Bind(TreeItemModel entry)
        {
            string title;
            string description = null;

            // A wrapper supplies only the subtitle; name, icon, tint and tooltip all come from its
            // inner entry. For a plain entry, description stays null and the subtitle is hidden.
            if (entry is WrapperItem typeEntry)
            {
                entry = typeEntry.Inner;
                description = typeEntry.Detail;
            }
            
            title = entry.Name;

            _icon.image = entry.Icon;
            _icon.tintColor = entry.Tint;
            _icon.tooltip = entry.Description;
            
            _title.text = title;

            if (string.IsNullOrEmpty(description))
            {
                _description.style.display = DisplayStyle.None;
            }
            else
            {
                // Display is set back to Flex explicitly because an earlier Bind on the same view
                // may have hidden the subtitle.
                _description.style.display = DisplayStyle.Flex;
                _description.text = description;
            }
        }

        #endregion
    }
}
