/*
 * Builds the two pickers the node editor shows for choosing what a node does: a menu of concrete
 * NodeComponent types, and a tree of script members grouped by namespace and declaring type.
 * ShowTypeSelector gives SelectScriptWindow two callbacks, GetModifierOptions for the menu and
 * ResolveNodeInfoContext for the tree, so the window decides when each one is built. Both paths
 * filter candidates through the shared NodeEditor and Validator fields, which are declared null!
 * and must be assigned before ShowTypeSelector runs. When the assignor is an output data port,
 * members that extend the port's data type are gathered apart and placed at the top of the tree:
 * base chain first, then declared interfaces, then any remaining groups.
 */
#nullable enable
#pragma warning disable IL2070

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using App.Blackboard.Data;
using Connectors;
using Controls;
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using LogicToolkit.Editors.Generator;
using LogicToolkit.ScriptGenerator.Core;
using PropertyDrawers;
using Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using FieldBinding = Reflection.FieldBinding;
using AssemblyInfo = Controls.AssemblyInfo;

namespace Metadata
{
    internal class NodeTypeMenuBuilder
    {
        /// <summary>
        /// Supplies the node type that TypeRestriction checks against, and the GraphEditor handed
        /// to component menu creators.
        /// </summary>
        public NodeEditor NodeEditor = null!;
        /// <summary>
        /// Second filter after TypeRestriction, used by both overloads of ModifierAvailableForNode.
        /// </summary>
        public FieldBinding Validator = null!;

        /// <summary>
        /// Menu-side filter: a type passes only if its TypeRestriction accepts the current node
        /// type and the validator supports it.
        /// </summary>
        private bool ModifierAvailableForNode(Type type)
        {
            TypeRestriction meta = TypeRestriction.GetFor(type);
            if (!meta.IsSupported(NodeEditor.NodeType))
            {
                return false;
            }

            return Validator.IsSupported(type);
        }

        /// <summary>
        /// Tree-side filter; the flag goes through to IsTypeAllowed, and the caller passes each
        /// script key's IsFallback value as that flag.
        /// </summary>
        private bool ModifierAvailableForNode(Type targetType, bool isInitiallyVisible)
        {
            TypeRestriction meta = TypeRestriction.GetFor(targetType);
            if (!meta.IsSupported(NodeEditor.NodeType))
            {
                return false;
            }

            return Validator.IsTypeAllowed(targetType, isInitiallyVisible);
        }

        public void ShowTypeSelector(Rect rect, bool useTreeView,
            Action<AdvancedMenuItem>? onTreeViewBuilded, Action<AssemblyInfo, ScriptTypeItem, SelectScriptWindow>? onSelectScript,
            FieldAssignor? fieldAssignor = null, MenuNameType menuNameType = MenuNameType.Ajustment, Action? cancel = null)
        {
            // The menu callback ignores its cancellation token, while the tree callback forwards
            // its token so ResolveNodeInfoContext can stop between script keys.
            SelectScriptWindow.Show(rect, useTreeView,
                onGenerateAndAssignContextCancellationToken => GetModifierOptions(fieldAssignor, menuNameType),
                async (scriptTypesOrMethods, onResolveNodeInfoContextCancellationToken) =>
                    await ResolveNodeInfoContext(scriptTypesOrMethods, fieldAssignor, onResolveNodeInfoContextCancellationToken),
                onTreeViewBuilded, onSelectScript, cancel, Array.Empty<string>());
        }

        /// <summary>
        /// Walks every NodeComponent subclass known to TypeCache and adds one menu item per type
        /// that passes the filters and ends up with a non-empty menu name, then wraps the menu root
        /// in a searcher.
        /// </summary>
        private async Task<MenuSearcher> GetModifierOptions(FieldAssignor? assignor, MenuNameType menuNameType)
        {
            var advancedMenu = new NodeTypeMenu();
            advancedMenu.SetRootName(L10n.Tr(StringTable.GetString586()));
            advancedMenu.MenuNameType = menuNameType;

            GraphEditor graphEditor = NodeEditor.GraphEditor;
            foreach (Type type in TypeCache.GetTypesDerivedFrom<NodeComponent>())
            {
                // Abstract types and ExtendedComponent subclasses never get a default entry here.
                if (type.IsAbstract || typeof(ExtendedComponent).IsAssignableFrom(type))
                {
                    continue;
                }

                if (!ModifierAvailableForNode(type))
                {
                    continue;
                }

                Type? targetType = Validator.FindComponentType(type);
                bool isInitiallyVisible = true;
                // With no assignor every type starts visible; with one, a type is hidden only when
                // neither it nor its component target type has an assignable field.
                if (assignor != null && !assignor.HasAssignableField(type, null))
                {
                    if (targetType == null || !assignor.HasAssignableField(targetType, null))
                    {
                        isInitiallyVisible = false;
                    }
                }

                TypeMenuCreator? typeMenuCreator = TypeMenuCreator.GetOrCreate(type);
                // A creator that rejects the assignor is dropped, so the type falls through to the
                // default entry path below.
                if (typeMenuCreator != null && !typeMenuCreator.IsAcceptableAssignor(assignor))
                {
                    typeMenuCreator = null;
                }

                if (typeMenuCreator is ComponentMenuCreator componentMenuCreator)
                {
                    // Runs even for types hidden above, so a creator can still add entries of its
                    // own; a true result means it has handled the type and no default entry is
                    // added.
                    bool shouldSkip = await componentMenuCreator.BuildMenuAsync(graphEditor, advancedMenu, type, assignor,
                        isInitiallyVisible);
                    if (shouldSkip != false)
                    {
                        continue;
                    }
                }

                // Hidden types that no creator handled are left out of the menu.
                if (!isInitiallyVisible)
                {
                    continue;
                }

                var menuInfo = TypeMenuInfo.Get(type);
                string? menuName = null;

                // Any MenuNameType not listed leaves menuName null, so the type is skipped at the
                // null check below.
                switch (menuNameType)
                {
                    case MenuNameType.DisplayName: menuName = menuInfo.DisplayName; break;
                    case MenuNameType.Ajustment:
                        menuName = menuInfo.MenuNameRaw;
                        // Names starting with '/' are kept as written; other names are placed
                        // under a group, for example a raw name "Move" with group "Physics"
                        // becomes MenuPathUtility.Combine("Physics", "Move").
                        if (!string.IsNullOrEmpty(menuName) && !menuName.StartsWith('/'))
                        {
                            // Prefer the group of the target type, then the group of the component itself
                            Internal.GroupNameAttribute? groupProperty = null;
                            if (targetType != null)
                            {
                                groupProperty = Core.AttributeCache.GetAttribute<Internal.GroupNameAttribute>(targetType);
                            }

                            groupProperty ??= Core.AttributeCache.GetAttribute<Internal.GroupNameAttribute>(type);

                            string? groupName = groupProperty?.GroupName;

                            if (!string.IsNullOrEmpty(groupName))
                            {
                                menuName = MenuPathUtility.Combine(groupName, menuName);
                            }
                        }
                        break;
                    case MenuNameType.Unprocessed: menuName = menuInfo.MenuNameRaw; break;
                }

                // Types without a usable menu name are skipped, not added at the root.
                if (string.IsNullOrEmpty(menuName))
                {
                    continue;
                }

                MenuBuilder.AddTypeItem(advancedMenu, type, in menuInfo, menuName);
            }

            return new MenuSearcher(advancedMenu.RootItem);
        }

        /// <summary>
        /// Turns the window's script keys into tree rows: namespace nodes, then declaring-type
        /// nodes, then one leaf per member, along with the filter flags the search field offers.
        /// </summary>
        private async Task<TreeViewDataSource> ResolveNodeInfoContext(ScriptKey[] nodeInfoContexts,
            FieldAssignor? assignor, CancellationToken cancellationToken)
        {
            // Everything after this runs on a background thread, including the per-key loop.
            await Awaitable.BackgroundThreadAsync();

            var source = new List<TreeViewItemData<TreeItemModel>>();

            TypeFilters totalFilterFlags = TypeFilters.None;
            AssemblySources usedAssemblyFlags = AssemblySources.None;
            ScriptTypeFilters availableScriptTypeFilters = ScriptTypeFilters.None;
            int index = 0;

            var handler = assignor as IGraphEditorHandler;
            ReflectedType? portType = null;
            var portAssignor = handler as PortFieldAssignor;
            // A port type is looked for only when the assignor is an output port whose connector
            // carries data; it is found in the metadata cache by full name and assembly name.
            if (portAssignor is { PortType: PortType.Output } && portAssignor.PortConnector is IDataPortConnector dataPort)
            {
                MetadataCache metadataCache = await MetadataCache.LoadAsync();
                // Switches back to a background thread after loading the cache, so the rest of the
                // method keeps running off the main thread.
                await Awaitable.BackgroundThreadAsync();
                Type dataType = dataPort.DataType;
                portType = metadataCache.FindTypeInAssembly(dataType.FullName!, dataType.Assembly.GetName().Name!);
            }

            // items and nsItems make sure each declaring type and each namespace gets exactly one
            // tree node; interfaceItems collects the members held back for extension groups.
            var items = new Dictionary<TypeIdentifier, TreeItemModel>();
            var nsItems = new Dictionary<string, TreeItemModel>();
            var interfaceItems = new Dictionary<ReflectedType, List<ScriptKey>>();

            ScriptKey[] srcs = nodeInfoContexts;
            for (int i = 0; i < srcs.Length; i++)
            {
                ScriptKey context = srcs[i];
                // Checked once per key, so a cancelled window throws OperationCanceledException
                // here instead of finishing the tree.
                cancellationToken.ThrowIfCancellationRequested();

                if (handler != null && !handler.CanHandle(context))
                {
                    continue;
                }

                MemberInfoBase member = context.Target;
                Type type = context.ResolvedType;
                bool isFallback = context.IsFallback;

                if (!ModifierAvailableForNode(type, isFallback))
                {
                    continue;
                }

                ReflectedType parent = member.GetDeclaringType();

                bool isElementOf = false;
                // A static extension method with at least one parameter is filed under its first
                // parameter's type, the type it extends, not under the class that declares it.
                if (member is PropertyAccessor extensionMember && extensionMember.IsStatic()
                    && extensionMember.HasCustomAttribute(typeof(ExtensionAttribute), false)
                    && extensionMember.GetParameters().Count >= 1)
                {
                    parent = extensionMember.GetParameters()[0].ParameterType;
                    isElementOf = true;
                }

                // Held back for extension groups only when a port type exists, the member is an
                // extension or an instance member, it is not a MemberRecord, and its parent type
                // accepts the port type; everything else goes into the namespace tree.
                if (portType != null && (isElementOf || !member.IsStatic()) &&
                    member is not MemberRecord && parent.IsAssignableFrom(portType))
                {
                    // Entries are keyed by the parent type, so later they can be looked up by
                    // walking the port type's base chain and interfaces, then any others.
                    if (!interfaceItems.TryGetValue(parent, out List<ScriptKey>? parentScripts))
                    {
                        parentScripts = new List<ScriptKey>();
                        interfaceItems.Add(parent, parentScripts);
                    }
                    parentScripts.Add(context);
                }
                else
                {
                    // The namespace node is created on first use and added to source; the type
                    // node is created once per TypeIdentifier and attached under it.
                    TypeIdentifier typeIdentifier = GeneratorHelper.ToTypeIdentifier(parent);
                    if (!items.TryGetValue(typeIdentifier, out TreeItemModel? parentTreeViewItemData))
                    {
                        string nameSpace = GeneratorUtility.GetDisplayNamespace(parent.Namespace());
                        if (!nsItems.TryGetValue(nameSpace, out TreeItemModel? namespaceItem))
                        {
                            namespaceItem = new DefaultIconItem(nameSpace);

                            // Every row takes the next value of index, which is also passed by ref
                            // to CreateExtensionGroup, so ids stay unique across the whole tree.
                            var nsTreeViewItemData = new TreeViewItemData<TreeItemModel>(index++, namespaceItem, namespaceItem.children);
                            nsItems.Add(nameSpace, namespaceItem);
                            source.Add(nsTreeViewItemData);
                        }

                        parentTreeViewItemData = new MemberScriptItem(TypeDisplayUtility.GetTypeName(parent, false))
                        {
                            DeclaredType = typeIdentifier,
                            ReflectedType = parent,
                        };
                        var parentData = new TreeViewItemData<TreeItemModel>(index++, parentTreeViewItemData, parentTreeViewItemData.children);

                        items.Add(typeIdentifier, parentTreeViewItemData);
                        namespaceItem.AddChild(parentData);
                    }

                    string displayName = GeneratorHelper.GetScriptSignature(member, context.ScriptKind);
                    var nodeInfoItemData = new ScriptTypeItem(displayName, context.ScriptKind)
                    {
                        sourceNode = parent,
                        targetType = member
                    };
                    nodeInfoItemData.Path = GeneratorHelper.GetDisplayTypeName(parent);
                    var memberItemData = new TreeViewItemData<TreeItemModel>(index++, nodeInfoItemData, nodeInfoItemData.children);
                    parentTreeViewItemData.AddChild(memberItemData);
                }

                // Only affects search
                totalFilterFlags |= TypeEntry.GetFilterKind(parent);
                usedAssemblyFlags |= parent.Assembly().GetSources();
                // Each ScriptKind sets its own bit; for example, kind 2 adds 1 << 2 = 4.
                availableScriptTypeFilters |= (ScriptTypeFilters)(1 << (int)context.ScriptKind);
            }

            // Members that extend the port's data type are listed first
            var extensionGroups = new List<TreeViewItemData<TreeItemModel>>();
            if (portType != null)
            {
                for (ReflectedType? baseType = portType; baseType != null; baseType = baseType.BaseType())
                {
                    // Remove ensures a parent type already added on the base chain is not added
                    // again in the later passes.
                    if (interfaceItems.Remove(baseType, out List<ScriptKey>? outputSources))
                    {
                        extensionGroups.Add(CreateExtensionGroup(baseType, outputSources, ref index));
                    }
                }

                // After the base chain, groups for the interfaces the port type declares are added
                // in the order Interfaces returns them.
                IReadOnlyList<ReflectedType> interfaces = portType.Interfaces();
                for (int i = 0; i < interfaces.Count; i++)
                {
                    ReflectedType interfaceType = interfaces[i];
                    if (interfaceItems.Remove(interfaceType, out List<ScriptKey>? outputSources))
                    {
                        extensionGroups.Add(CreateExtensionGroup(interfaceType, outputSources, ref index));
                    }
                }

                // Remaining groups, such as interfaces that a base type implements, follow.
                foreach (KeyValuePair<ReflectedType, List<ScriptKey>> remaining in interfaceItems)
                {
                    extensionGroups.Add(CreateExtensionGroup(remaining.Key, remaining.Value, ref index));
                }
            }

            // Only the namespace tree is sorted; the extension groups are inserted at the front
            // afterwards, so they keep the order in which they were built.
            TreeItemSorter.SortTreeItems(source);
            source.InsertRange(0, extensionGroups);

            var filterField = new ScriptTypeFilterField(totalFilterFlags, usedAssemblyFlags, availableScriptTypeFilters);

            return new TreeViewDataSource(source, filterField, -1)
            {
                SearchOptions = StringTable.GetString298()
            };
        }

        /// <summary>
        /// Builds one top-level node for a type the port's data type can be assigned to, with one
        /// child per held-back member, and advances the shared index once per row.
        /// </summary>
        private static TreeViewItemData<TreeItemModel> CreateExtensionGroup(ReflectedType groupType, List<ScriptKey> outputSources, ref int index)
        {
            TypeIdentifier typeIdentifier = GeneratorHelper.ToTypeIdentifier(groupType);
            var parentTreeViewItemData = new MemberScriptItem(TypeDisplayUtility.GetTypeName(groupType, false))
            {
                DeclaredType = typeIdentifier,
                ReflectedType = groupType,
            };
            var parentData = new TreeViewItemData<TreeItemModel>(index++, parentTreeViewItemData, parentTreeViewItemData.children);

            // All children in the group get the same Path, the group type's display name.
            string displayName = GeneratorHelper.GetDisplayTypeName(groupType);
            foreach (ScriptKey context in outputSources)
            {
                MemberInfoBase member = context.Target;
                string signature = GeneratorHelper.GetScriptSignature(member, context.ScriptKind);
                var nodeInfoItemData = new ScriptTypeItem(signature, context.ScriptKind)
                {
                    sourceNode = groupType,
                    targetType = member
                };
                nodeInfoItemData.Path = displayName;
                var memberItemData = new TreeViewItemData<TreeItemModel>(index++, nodeInfoItemData, nodeInfoItemData.children);
                parentTreeViewItemData.AddChild(memberItemData);
            }

            // Children are sorted within the group, but the group's own position stays where the
            // caller put it.
            TreeItemSorter.SortTreeItems(parentTreeViewItemData.children);
            return parentData;
        }

        /// <summary>
        /// Menu that remembers the naming mode so creators that call CreateItem without a mode get
        /// the one chosen in GetModifierOptions.
        /// </summary>
        internal class NodeTypeMenu : AdvancedMenu, INodeMenuNameSource
        {
            public MenuNameType MenuNameType { get; set; }

            public AdvancedMenuItem CreateItem(string path, Type type, ITypeMenuContext context)
            {
                return CreateItem(path, type, context, MenuNameType);
            }

            public AdvancedMenuItem CreateItem(string path, Type type, ITypeMenuContext context, MenuNameType menuNameType)
            {
                TypeMenuInfo menuInfo = TypeMenuInfo.Get(type);
                // In DisplayName mode the incoming path is discarded and the item is placed under
                // the type's display name.
                if (menuNameType == MenuNameType.DisplayName)
                {
                    path = menuInfo.DisplayName;
                }

                // The item is registered under the final path and then filled from the type's menu
                // info, with its icon derived from the type.
                ItemBindingAdapter item = AddItem<ItemBindingAdapter>(path, type);
                item.ItemType = type;
                item.HelpUrl = menuInfo.HelpUrl;
                item.Tooltip = menuInfo.Description;
                item.Icon = MemberIcons.IconForMember(type);
                item.Subtitle = menuInfo.DisplayName;
                item.MenuContext = context;
                return item;
            }
        }
    }
}
