/*
 * A node of a tree view. Each model holds a display name, a path, a description, a tint and an
 * icon, plus its child entries wrapped as TreeViewItemData. AddChild keeps each child's parent
 * link in step with the parent's list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    /// <summary>Here is the most basic data item for the TreeView. It is a position in the element tree, with a name and an icon.</summary>
    class TreeItemModel : IComparable<TreeItemModel>
    {
        internal TreeItemModel parent;
        string path;
        public string Description;
        internal bool HasChildren => children.Count > 0;
        public readonly string Name;
        public Color Tint = Color.white;
        public List<TreeViewItemData<TreeItemModel>> children = new List<TreeViewItemData<TreeItemModel>>();

        public string Path
        {
            get => path;
            set => path = value;
        }

        public virtual Texture2D Icon { get; set; }

        public virtual bool IsSearchable => true;

        public TreeItemModel(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Orders by Name alone, using culture-sensitive string comparison; a null other throws.
        /// </summary>
        public int CompareTo(TreeItemModel other) => Name.CompareTo(other.Name);

        public void AddChild(TreeViewItemData<TreeItemModel> item)
        {
            // Detaches the item from its previous parent first, so moving a node with this method
            // doesn't leave it listed under two parents.
            if (item.data.parent != null)
            {
                item.data.parent.children.Remove(item);
                item.data.parent = null;
            }

            children.Add(item);
            item.data.parent = this;
        }
    }
}
