using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEditor;
using UnityEditor.StandIn;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// The "Window/Logic Toolkit/Logic Data Link" viewer (BlackboardDataLinkViewer) over the
    /// blackboard data links of a graph that plays in the editor's play mode.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class DataLinkViewerTests
    {
        const string ViewerHeader = "=== Logic Data Link (LogicToolkit.Editors.BlackboardDataLinkViewer)";

        /// <summary>
        /// The viewer lists the registry's linked blackboard instances and follows it while it is open:
        /// in play mode, a player of Blackboards.asset links Shared.asset three times (Global, Scene and
        /// reference-counted), so three instances (clones of Shared) join the list. The search field filters
        /// the list by name. Selecting a row shows its share type and source asset, disabled (the variable
        /// list below them stops at a hidden name). Leaving play mode destroys the player: the
        /// reference-counted link is released and the Scene one goes with the scene, the Global one stays.
        /// (Instances left by earlier runs in this process are listed too: the registry is static.)
        /// </summary>
        [Fact]
        public void ViewerListsTheLinkedInstancesOfAPlayingGraph()
        {
            var error = new StringWriter();
            var exceptions = new List<string>();
            EditorTestProject.Run(project =>
            {
                EditorStart.Start(project);
                Assert.True(EditorStart.Step("Window/Logic Toolkit/Logic Data Link", error), error.ToString());
                var viewer = EditorHost.Windows.Single(w => w.GetType().Name == "BlackboardDataLinkViewer");
                Assert.Contains(ViewerHeader, EditorStart.DescribeWindows());
                var list = viewer.rootVisualElement.Q<ListView>();
                var before = list.itemsSource.Cast<object>().ToList();

                // Play mode, a scene and a player of the asset, as a game script starts one.
                EditorApplication.isPlaying = true;
                UnityEngine.StandIn.Engine.LoadScene("Main");
                var player = new GameObject("Blackboards").AddComponent<LogicPlayer>();
                player.Asset = AssetDatabase.LoadAssetAtPath<LogicAsset>("Assets/Blackboards/Blackboards.asset");
                player.Play();
                EditorHost.Tick(EditorStart.TicksPerStep);

                var added = list.itemsSource.Cast<object>().Except(before).ToList();
                Assert.Equal(3, added.Count);
                Assert.Equal(before.Count + 3, Rows(list).Length);
                Assert.All(Rows(list).Skip(before.Count), name => Assert.Equal("Shared(Clone)", name));

                var search = viewer.rootVisualElement.Q<ToolbarSearchField>();
                search.value = "nothing like it";
                EditorHost.Tick(EditorStart.TicksPerStep);
                Assert.Empty(Rows(list));
                search.value = "shared";
                EditorHost.Tick(EditorStart.TicksPerStep);
                Assert.Equal(before.Count + 3, Rows(list).Length);
                search.value = "";
                EditorHost.Tick(EditorStart.TicksPerStep);

                var shareTypes = new List<string>();
                foreach (var item in added)
                {
                    var row = list.GetRootElementForIndex(list.itemsSource.IndexOf(item));
                    AsTheEditorLoop(() => EditorTestProject.PointerDown(row));
                    EditorHost.Tick(EditorStart.TicksPerStep);
                    var details = viewer.rootVisualElement.Q<TwoPaneSplitView>(null, "unity-two-pane-split-view--vertical");
                    var shareType = details.Q<EnumField>();
                    Assert.False(shareType.enabledSelf);
                    shareTypes.Add(shareType.text);
                    Assert.Equal("Shared", details.Q<ObjectField>().value.name);
                }
                Assert.Equal(new[] { "Global", "Reference Counter", "Scene" }, shareTypes.OrderBy(s => s));

                EditorApplication.isPlaying = false;
                EditorHost.Tick(EditorStart.TicksPerStep);
                Assert.True(player == null);
                var left = Assert.Single(list.itemsSource.Cast<object>().Except(before));
                Assert.Same(added[shareTypes.IndexOf("Global")], left);
            }, EditorTestProject.Exceptions(exceptions));
        }

        static string[] Rows(ListView list) => list.Query<Label>().ToList().Select(l => l.text).ToArray();

        /// <summary>Sends input as the editor's loop does: an exception thrown while handling it is logged.</summary>
        static void AsTheEditorLoop(Action input)
        {
            try { input(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
