/*
 * Defines the tree node models shown by the trees in this toolkit: assemblies, named categories,
 * an empty placeholder, and a wrapper that shows another node under a different label while
 * keeping that node's Path.
 */
using Controls;
using Localization;
using LogicToolkit.Editors;
using Metadata;
using UnityEditor;

namespace Reflection
{
    internal class AssemblyItem : TreeItemModel
    {
        public readonly AssemblyInfo Source;
        /// <summary>
        /// Assembly nodes are containers and are left out of search results.
        /// </summary>
        public override bool IsSearchable => false;

        public AssemblyItem(AssemblyInfo source) : base(source.GetName())
        {
            Source = source;
            // Player takes priority over Package when choosing the icon, so an assembly flagged as
            // both gets EventIcon; one with neither flag gets ConstructorIcon.
            Icon = (source.GetSources() & AssemblySources.Player) != 0
                ? MemberIcons.EventIcon
                : (source.GetSources() & AssemblySources.Package) != 0
                    ? MemberIcons.FieldIcon
                    : MemberIcons.ConstructorIcon;
        }
    }

    internal class CategoryItem : TreeItemModel
    {
        /// <summary>
        /// Categories only group other nodes and are excluded from search.
        /// </summary>
        public override bool IsSearchable => false;
        
        public CategoryItem(string name) : base(name)
        {
            Description = StringTable.GetString628() + name;
            Icon = MemberIcons.GetterIcon;
        }
    }

    internal class PlaceholderItem : TreeItemModel
    {
        public PlaceholderItem() : base(NoneLabel)
        {
            Icon = MemberIcons.NullMemberIcon;
        }

        /// <summary>
        /// Translated once, when the type is initialized, before the first PlaceholderItem
        /// constructor reads it.
        /// </summary>
        public static string NoneLabel = L10n.Tr(StringTable.GetString13());
    }

    internal class WrapperItem : TreeItemModel
    {
        public readonly TreeItemModel Inner;
        public readonly string Detail;

        public WrapperItem(TreeItemModel inner, string displayName, string detail = null) : base(displayName)
        {
            while (inner is WrapperItem wrapper) inner = wrapper.Inner;
            Inner = inner;
            // The wrapper takes the inner node's Path, so it carries the same path as the node it
            // displays.
            Path = inner.Path;
            Detail = detail;
        }
    }
}
