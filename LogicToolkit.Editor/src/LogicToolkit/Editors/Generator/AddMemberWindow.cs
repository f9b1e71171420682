/*
 * Shows a drop-down window that lists members from the generator's member catalog, leaving out
 * those the caller already has, as a searchable tree of namespace, type and member nodes, and
 * hands the checked members back through a callback. Show reuses one static window and stores the
 * exclusion set and callback before opening it. CreateGUI then shows a loading label, builds the
 * tree on a background thread, and swaps the label for the tree and an add button. While building,
 * it also collects which type kinds, assembly sources and script kinds occur, so the filter view
 * offers only those. Destroying the window cancels a build that is still running.
 */
#nullable enable
using Connectors;
using Controls;
using Localization;
using Metadata;
using LogicToolkit.ScriptGenerator.Core;
using LogicToolkit.UnityEditorBridge;
using Reflection;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors.Generator
{
    internal sealed class AddMemberWindow : DropDownNonAuxWindow
    {
        #region CreateGUI

        /// <summary>
        /// Shared across calls to Show and created only when null; Unity's overloaded == also
        /// reports a destroyed window as null, so a new one is made then.
        /// </summary>
        private static AddMemberWindow instance = null!;
        private SearchableTreeView<ScriptItemRowView> treeView = null!;
        private HashSet<ScriptKey> existingMembers = null!;
        private Action<List<ScriptKey>>? onAddMembers;
        /// <summary>
        /// Non-null only while the tree is being built: CreateGUI clears it in its finally block,
        /// and OnDestroy cancels through it.
        /// </summary>
        private CancellationTokenSource? cancellationSource;

        public static void Show(Rect rect, HashSet<ScriptKey> hashSet, Action<List<ScriptKey>>? action)
        {
            if (instance == null)
            {
                instance = CreateInstance<AddMemberWindow>();
            }

            // Both are replaced on every call, so the set and callback from an earlier Show are
            // not kept.
            instance.existingMembers = hashSet;
            instance.onAddMembers = action;
            instance.ShowDropDown(
                rect,
                new Vector2(300, 320),
                null);
        }

        /// <summary>
        /// Unity calls this without awaiting it, so the loading label stays visible until the
        /// awaited build finishes; only cancellation is caught here.
        /// </summary>
        private async void CreateGUI()
        {
            StyleSheetLoader.ApplyStyleSheets(rootVisualElement);
            rootVisualElement.AddToClassList(StringTable.GetString629());

            var label = new Label(L10n.Tr(StringTable.GetString738()))
            {
                style =
                {
                    unityTextAlign = TextAnchor.MiddleCenter,
                },
            };
            label.StretchToParentSize();
            rootVisualElement.Add(label);

            cancellationSource = new();
            // A local copy lets finally dispose exactly this source and clear the field only if it
            // still holds this source.
            var source = cancellationSource;
            var token = source.Token;

            try
            {
                var data = await Task(token);
                // Checked again after the await, because the window may have been destroyed while
                // the build was finishing.
                token.ThrowIfCancellationRequested();

                label.RemoveFromHierarchy();
                treeView = new SearchableTreeView<ScriptItemRowView>(data, null)
                {
                    style =
                    {
                        flexGrow = 1,
                    },
                };

                treeView.SearchActive = true;
                rootVisualElement.Add(treeView);
            }
            catch (OperationCanceledException)
            {
                // Returning here skips the toolbar, so a cancelled load never adds the add button.
                return;
            }
            finally
            {
                source.Dispose();
                if (cancellationSource == source)
                {
                    cancellationSource = null;
                }
            }

            var toolbar = new Toolbar();
            toolbar.Add(new ToolbarSpacer() { flex = true });
            toolbar.Add(new ToolbarButton(Add) { text = L10n.Tr(StringTable.GetString739()) });
            rootVisualElement.Add(toolbar);
        }

        private void OnDestroy()
        {
            if (cancellationSource != null)
            {
                cancellationSource.Cancel();
                cancellationSource = null;
            }
        }

        /// <summary>
        /// Collects every enabled member in the whole tree, passes the list (possibly empty) to the
        /// callback, then closes the window.
        /// </summary>
        private void Add()
        {
            var selectedMembers = new List<ScriptKey>();
            Add(selectedMembers, treeView.DataSource.RootItems);
            onAddMembers?.Invoke(selectedMembers);
            Close();
        }

        /// <summary>
        /// Walks depth-first, visiting each item's children whether or not the item is a member, so
        /// members under namespace and type nodes are reached.
        /// </summary>
        private void Add(List<ScriptKey> selectedMembers, IList<TreeViewItemData<TreeItemModel>> tree)
        {
            for (var i = 0; i < tree.Count; i++)
            {
                var item = tree[i];
                if (item.data is MemberDropdownItem element)
                {
                    // Member items start disabled in their constructor, so only those enabled
                    // afterwards are collected.
                    if (element.IsEnabled)
                    {
                        selectedMembers.Add(new ScriptKey(element.Member, element.scriptType));
                    }
                }

                Add(selectedMembers, item.data.children);
            }
        }

        #endregion

        #region Task

        private class MemberFilterView : TypeFilterSearchField
        {
            /// <summary>
            /// Starts with all bits set, so every script kind is shown until the user narrows it.
            /// </summary>
            public ScriptTypeFilters SelectedScriptFilters { get; private set; } = (ScriptTypeFilters)(-1);

            /// <summary>
            /// True when the base filters narrow or any allowed script kind is deselected; selected
            /// bits outside the allowed set do not count.
            /// </summary>
            public override bool IsNarrowed => base.IsNarrowed || (SelectedScriptFilters & allowedScriptFilters) != allowedScriptFilters;

            public readonly ScriptTypeFilters allowedScriptFilters = (ScriptTypeFilters)(-1);

            public MemberFilterView(TypeFilters typeFilters, AssemblySources assemblySources, ScriptTypeFilters typeFilter)
                : base(typeFilters, assemblySources)
            {
                allowedScriptFilters = typeFilter;
            }

            /// <inheritdoc />
            protected override void AddExtraControls(VisualElement root, TreeViewDataSource handler)
            {
                // With zero or one allowed script kind there is nothing to choose, so no toggle
                // field is added.
                if (Core.EnumHelper.CountFlags<ScriptTypeFilters>(allowedScriptFilters) <= 1)
                {
                    return;
                }

                var typeFilter = new FlagToggleField<ScriptTypeFilters>(L10n.Tr(StringTable.GetString701()), allowedScriptFilters);
                typeFilter.RegisterValueChangedCallback(async evt =>
                {
                    // Each change stores the new flags and re-runs the search so Matches uses
                    // them.
                    SelectedScriptFilters = evt.newValue;
                    await handler.RefreshAsync();
                });
                typeFilter.SetValueWithoutNotify(SelectedScriptFilters);
                root.Add(typeFilter);
            }

            /// <inheritdoc />
            public override bool Matches(TreeItemModel element)
            {
                if (element is MemberDropdownItem memberElement)
                {
                    var ownerType = memberElement.OwnerType;
                    // A member passes only if all three masks intersect; the script kind is tested
                    // as bit 1 << kind, so a kind with value 3 checks bit 8.
                    return (ownerType.Assembly().GetSources() & Sources) != 0 && (TypeEntry.GetFilterKind(ownerType) & Filters) != 0 && ((1 << (int)memberElement.scriptType) & (int)SelectedScriptFilters) != 0;
                }

                // Namespace and type nodes always match.
                return true;
            }
        }

        private class MemberDropdownItem : ScriptItem
        {
            public readonly ScriptType scriptType;

            public override Texture2D? Icon
            {
                get
                {
                // Resolved once and cached in base.Icon; obsolete members get the obsolete icon
                // instead of their script-kind icon.
                if (base.Icon == null)
                {
                    if (Member.HasCustomAttribute(typeof(ObsoleteAttribute), false))
                    {
                        base.Icon = MemberIcons.ObsoleteIcon;
                    }
                    else
                    {
                        base.Icon = GeneratorHelper.GetScriptIcon(Member, scriptType);
                    }
                }

                return base.Icon;
                }
                set => base.Icon = value;
            }

            public MemberDropdownItem(string name, ScriptType scriptType)
                : base(name)
            {
                this.scriptType = scriptType;
                IsEnabled = false;
            }
        }

        /// <summary>
        /// Awaits the member catalog, then runs the synchronous build, which checks the token once
        /// per handle.
        /// </summary>
        private async Task<TreeViewDataSource> Task(CancellationToken token)
        {
            var handles = await GeneratorHelper.GetMemberCatalogAsync();

            // Switch to a background thread to evaluate the tree node.
            await Awaitable.BackgroundThreadAsync();
            return Task(handles, token);
        }

        private TreeViewDataSource Task(ScriptKey[] memberHandles, CancellationToken token)
        {
            var tree = new List<TreeViewItemData<TreeItemModel>>();
            var typeFilter = TypeFilters.None;
            var assemblySource = AssemblySources.None;
            var filter = ScriptTypeFilters.None;
            // One counter gives every node, whether namespace, type or member, a distinct id in
            // creation order.
            var id = 0;
            // These dictionaries keep a single node per namespace and per type, however many
            // members share it.
            var namespaceItems = new Dictionary<string, TreeViewItemData<TreeItemModel>>();
            var typeItems = new Dictionary<TypeIdentifier, TreeViewItemData<TreeItemModel>>();

            foreach (var handle in memberHandles)
            {
                token.ThrowIfCancellationRequested();
                // Members the caller already has are left out of the tree and out of the collected
                // filter flags.
                if (existingMembers.Contains(handle))
                {
                    continue;
                }

                var me = handle.Target.GetDeclaringType();
                // A static property accessor marked as an extension with at least one parameter is
                // filed under its first parameter's type, the type it extends, rather than under
                // its declaring type.
                if (handle.Target is PropertyAccessor mh && mh.IsStatic() && mh.HasCustomAttribute(typeof(ExtensionAttribute), false) && mh.GetParameters().Count >= 1)
                {
                    me = mh.GetParameters()[0].ParameterType;
                }

                var tid = GeneratorHelper.ToTypeIdentifier(me);
                if (!typeItems.TryGetValue(tid, out var typeItem))
                {
                    var containerNamespace = GeneratorUtility.GetDisplayNamespace(me.Namespace());

                    if (!namespaceItems.TryGetValue(containerNamespace, out var namespaceItem))
                    {
                        var namespaceElement = new DefaultIconItem(containerNamespace);
                        // The node wraps the element's children list, so children added to the
                        // element later appear under this node.
                        namespaceItem = new TreeViewItemData<TreeItemModel>(id++, namespaceElement, namespaceElement.children);
                        namespaceItems.Add(containerNamespace, namespaceItem);
                        tree.Add(namespaceItem);
                    }

                    var name = TypeDisplayUtility.GetTypeName(me, false);
                    var typeElement = new MemberScriptItem(name) { DeclaredType = tid, ReflectedType = me };
                    typeItem = new TreeViewItemData<TreeItemModel>(id++, typeElement, typeElement.children);
                    typeItems.Add(tid, typeItem);
                    namespaceItem.data.AddChild(typeItem);
                }

                var memberName = handle.Key;
                var element = new MemberDropdownItem(memberName, handle.ScriptKind)
                {
                    OwnerType = me,
                    Member = handle.Target,
                };
                element.Path = GeneratorHelper.GetDisplayTypeName(me);
                var memberItem = new TreeViewItemData<TreeItemModel>(id++, element, element.children);
                typeItem.data.AddChild(memberItem);

                // These unions record only what occurs; the filter view uses them as its allowed
                // sets, so, for example, kinds 0 and 2 alone give script flags 0b101.
                typeFilter |= TypeEntry.GetFilterKind(me);
                assemblySource |= me.Assembly().GetSources();
                filter |= (ScriptTypeFilters)(1 << (int)handle.ScriptKind);
            }

            Sort(tree);
            var searchFilter = new MemberFilterView(typeFilter, assemblySource, filter);

            return new TreeViewDataSource(tree, searchFilter, -1)
            {
                SearchOptions = StringTable.GetString298(),
            };
        }

        /// <summary>
        /// Sorts each node's children first and then the list itself, by Name using
        /// string.CompareTo, which is culture-sensitive.
        /// </summary>
        private void Sort(List<TreeViewItemData<TreeItemModel>> list)
        {
            foreach (var element in list)
            {
                Sort(element.data.children);
            }

            list.Sort((a, b) => a.data.Name.CompareTo(b.data.Name));
        }

        #endregion
    }
}
