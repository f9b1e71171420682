/*
 * Holds a full item tree and derives two narrower views from it: a filtered tree, built by walking
 * the full tree with Filter, and a flat list of search matches ranked from the searchable nodes of
 * the current tree. Both are computed on a background thread and share one cancellation source, so
 * starting a refresh or a search cancels whichever of them is still pending. RefreshAsync rebuilds
 * the filtered tree, then the match list, then re-runs the last search. VisibleItems picks the
 * narrowest result that exists, and Refreshed tells listeners to redraw.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LogicToolkit.Editors;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    class TreeViewDataSource
    {
        List<TreeViewItemData<TreeItemModel>> groupSortedAssetCreators = new();
        /// <summary>
        /// Null until a refresh succeeds, and reset to null when Filter is null, so views fall back
        /// to the full tree.
        /// </summary>
        List<TreeViewItemData<TreeItemModel>> assetCreatorsFiltered;
        /// <summary>
        /// Null when the last search text was empty; otherwise a flat list of wrapped matches whose
        /// ids start at 0.
        /// </summary>
        List<TreeViewItemData<TreeItemModel>> filteredSearchReference;
        /// <summary>
        /// Flattened searchable nodes of the current tree; search runs over this list rather than
        /// over the tree itself.
        /// </summary>
        List<TreeItemModel> references = new();
        public string SearchOptions = Localization.StringTable.GetString2();
        /// <summary>
        /// The single pending operation, shared by search and refresh; replacing it cancels the
        /// earlier one.
        /// </summary>
        CancellationTokenSource currentDebouncedFilterCTS = null;

        public readonly FilterFieldBase Filter;
        public int SelectedIndex;
        string currentSearch;
        public event Action Refreshed;

        public IList<TreeViewItemData<TreeItemModel>> RootItems => groupSortedAssetCreators;
        public IList<TreeViewItemData<TreeItemModel>> FilteredItems => assetCreatorsFiltered;
        public IList<TreeViewItemData<TreeItemModel>> SearchItems => filteredSearchReference;
        /// <summary>
        /// Search results win over filter results, which win over the full tree. With both a filter
        /// and a search active, only the search list shows.
        /// </summary>
        public IList<TreeViewItemData<TreeItemModel>> VisibleItems => filteredSearchReference ?? assetCreatorsFiltered ?? groupSortedAssetCreators;

        public TreeViewDataSource(List<TreeViewItemData<TreeItemModel>> treeStructure, FilterFieldBase treeItemBuilder, int selectedItemIndex = -1)
        {
            this.Filter = treeItemBuilder;
            SelectedIndex = selectedItemIndex;
            groupSortedAssetCreators = treeStructure;
            // Nothing has been filtered yet, so this indexes the full tree for search.
            RebuildMatches();
        }

        /// <summary>
        /// Gives each item the next id from itemId, in the given order, and reuses the item's own
        /// children list as its child entries. SelectedIndex changes only when itemToSelect is
        /// among the items.
        /// </summary>
        void AddSortedSubNodesRecursive(IEnumerable<TreeItemModel> items, TreeItemModel itemToSelect, List<TreeViewItemData<TreeItemModel>> assetCreatorItems, ref int itemId)
        {
            foreach (TreeItemModel item in items)
            {
                int id = itemId++;
                TreeViewItemData<TreeItemModel> treeViewItemData = new TreeViewItemData<TreeItemModel>(id, item, item.children);
                assetCreatorItems.Add(treeViewItemData);

                if (itemToSelect != null && itemToSelect == item)
                {
                    SelectedIndex = id;
                }
            }
        }

        /// <summary>
        /// Cancels and forgets the current source; any running operation still owns it and disposes
        /// it in its own finally block.
        /// </summary>
        void DisposeCurrentFilterCts()
        {
            if (currentDebouncedFilterCTS != null)
            {
                currentDebouncedFilterCTS.Cancel();
                currentDebouncedFilterCTS = null;
            }
        }

        CancellationTokenSource RefreshCurrentFilterCts()
        {
            DisposeCurrentFilterCts();
            currentDebouncedFilterCTS = new CancellationTokenSource();
            return currentDebouncedFilterCTS;
        }

        /// <summary>
        /// Clears the shared field only while it still points at this source, so a newer
        /// operation's source isn't lost.
        /// </summary>
        void TryDisposeCts(CancellationTokenSource cts)
        {
            if (cts != null)
            {
                cts.Dispose();
                if (currentDebouncedFilterCTS == cts)
                {
                    currentDebouncedFilterCTS = null;
                }
            }
        }

        async Task<List<TreeViewItemData<TreeItemModel>>> Recompute(string newSearch, CancellationToken cancellationToken)
        {
            // Moves the filtering and ranking work off the calling thread.
            await Awaitable.BackgroundThreadAsync();
            return FilterTreeViewContent(newSearch, cancellationToken);
        }

        /// <summary>
        /// Runs a search over the indexed nodes and publishes the result. The text is stored before
        /// the work starts, so a later refresh can repeat it. An empty text yields a null result,
        /// which drops VisibleItems back to the filtered or full tree.
        /// </summary>
        public async Task ApplySearchAsync(string newSearch)
        {
            CancellationTokenSource cts = RefreshCurrentFilterCts();
            CancellationToken token = cts.Token;

            currentSearch = newSearch;
            try
            {
                List<TreeViewItemData<TreeItemModel>> searchResult = await Recompute(newSearch, token);
                // A newer search or refresh has taken over; discard this stale result without
                // raising Refreshed.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                filteredSearchReference = searchResult;
                Refreshed?.Invoke();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                TryDisposeCts(cts);
            }
        }

        /// <summary>
        /// Rebuilds the filtered tree from Filter, re-indexes it for search and then re-applies the
        /// current search, so the search results reflect the new filter. Refreshed fires once,
        /// either here or inside ApplySearchAsync.
        /// </summary>
        public async Task RefreshAsync()
        {
            CancellationTokenSource cts = RefreshCurrentFilterCts();
            CancellationToken token = cts.Token;

            try
            {
                List<TreeViewItemData<TreeItemModel>> filterResult = await BuildFilteredTreeAsync(token);
                if (token.IsCancellationRequested)
                {
                    return;
                }

                assetCreatorsFiltered = filterResult;
            }
            catch (OperationCanceledException)
            {
                // A cancelled refresh leaves the previous filtered tree and index in place.
                return;
            }
            finally
            {
                TryDisposeCts(cts);
            }

            RebuildMatches();
            if (!string.IsNullOrEmpty(currentSearch))
            {
                await ApplySearchAsync(currentSearch);
            }
            else
            {
                Refreshed?.Invoke();
            }
        }

        /// <summary>
        /// Call after the tree or the filter result changes, or searches run over stale nodes.
        /// </summary>
        public void RebuildMatches()
        {
            references.Clear();
            PopulateReferenceTree(assetCreatorsFiltered ?? groupSortedAssetCreators);
        }

        void PopulateReferenceTree(List<TreeViewItemData<TreeItemModel>> items)
        {
            foreach (TreeViewItemData<TreeItemModel> item in items)
            {
                TreeItemModel i = item.data;
                TreeItemModel creator = i;
                // Filtered trees hold wrapped items; searchability is judged on the wrapped inner
                // item, but the wrapper itself is indexed.
                if (i is Reflection.WrapperItem boundDivision)
                {
                    creator = boundDivision.Inner;
                }

                if (creator.IsSearchable)
                {
                    references.Add(item.data);
                }

                // Recurses depth-first, so children follow their parent in the index whatever the
                // parent's own searchability.
                PopulateReferenceTree(i.children);
            }
        }

        static MatchInfo CreateMatchInfo(TreeItemModel item)
        {
            // Only the name is altered, by replacing one fixed string with another; the path goes
            // through unchanged.
            return new MatchInfo(item.Name.Replace(Localization.StringTable.GetString3(), Localization.StringTable.GetString0()), item.Path, null, null);
        }

        private List<TreeViewItemData<TreeItemModel>> FilterTreeViewContent(string searchText, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                return null;
            }

            List<TreeItemModel> items = new();
            // Fills items with the matching references in ranked order; MakePath turns each match
            // into a wrapper whose text carries the highlighted parts.
            SearchUtility.FilterAndSort<TreeItemModel>(references, searchText, items, CreateMatchInfo, null, (a, b) => MakePath(a, b), cancellationToken, false, SearchOptions);

            List<TreeViewItemData<TreeItemModel>> treeViewItemData = new List<TreeViewItemData<TreeItemModel>>();
            // Ids restart at 0 for every search, independent of the ids in the tree.
            int itemId = 0;
            AddSortedSubNodesRecursive(items, null, treeViewItemData, ref itemId);
            return treeViewItemData;
        }

        async Task<List<TreeViewItemData<TreeItemModel>>> BuildFilteredTreeAsync(CancellationToken cancellationToken)
        {
            await Awaitable.BackgroundThreadAsync();
            return BuildFilteredTree(cancellationToken);
        }

        List<TreeViewItemData<TreeItemModel>> BuildFilteredTree(CancellationToken cancellationToken)
        {
            BuildTreeContext ctx;
            ctx.token = cancellationToken;
            ctx.owner = this;

            // No filter means no filtered tree; VisibleItems then falls back to the full tree.
            if (Filter == null)
            {
                return null;
            }

            return FilterItems(RootItems, ref ctx);
        }

        TreeItemModel MakePath(TreeItemModel item, string[] results)
        {
            string categoryPath = SearchUtility.HighlightMatches(item.Name, results, true, SearchOptions);
            string aliasesPath = SearchUtility.HighlightMatches(item.Path, results, false, SearchOptions);
            return new Reflection.WrapperItem(item, categoryPath, aliasesPath);
        }

        /// <summary>
        /// Returns a new tree of wrappers, leaving the source items and their parent links
        /// untouched. A leaf is kept when it matches Filter. A parent is kept only when it matches
        /// and at least one of its children survives; for example, a matching group whose three
        /// children all fail is dropped. Ids are copied from the source entries.
        /// </summary>
        List<TreeViewItemData<TreeItemModel>> FilterItems(IList<TreeViewItemData<TreeItemModel>> refs, ref BuildTreeContext ctx)
        {
            List<TreeViewItemData<TreeItemModel>> filteredSearchReference = new();
            for (var i = 0; i < refs.Count; i++)
            {
                // Checked once per item at every level, so a cancelled refresh stops partway
                // through the walk.
                ctx.token.ThrowIfCancellationRequested();

                TreeViewItemData<TreeItemModel> itemData = refs[i];
                var item = itemData.data;
                if(!Filter.Matches(item))
                {continue;}

                if (itemData.hasChildren)
                {
                    var filteredChildren = FilterItems(item.children, ref ctx);
                    if (filteredChildren != null && filteredChildren.Count > 0)
                    {
                        Reflection.WrapperItem newItem = new Reflection.WrapperItem(item, item.Name, null);
                        foreach (TreeViewItemData<TreeItemModel> child in filteredChildren)
                        {
                            // Each child is already a fresh wrapper, so AddChild re-parents the
                            // wrapper, not the source item.
                            newItem.AddChild(child);
                        }
                        filteredSearchReference.Add(new TreeViewItemData<TreeItemModel>(itemData.id, newItem, newItem.children));
                    }
                }
                else
                {
                    Reflection.WrapperItem newItem = new Reflection.WrapperItem(item, item.Name, null);
                    filteredSearchReference.Add(new TreeViewItemData<TreeItemModel>(itemData.id, newItem, newItem.children));
                }
            }

            return filteredSearchReference;
        }

        /// <summary>
        /// Passed by ref so every level of the recursion shares one token without copying the
        /// struct.
        /// </summary>
        struct BuildTreeContext
        {
            public CancellationToken token;
            public TreeViewDataSource owner;
        }
    }
}
