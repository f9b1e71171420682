using System.IO;
using System.Linq;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEditor.StandIn;
using UnityEngine.UIElements;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// The asset inspectors, shown by the Inspector window ("Window/General/Inspector") for
    /// the selection, as README's editor command runs it.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class AssetInspectorTests
    {
        const string InspectorHeader = "=== Inspector (UnityEditor.InspectorWindow)";

        /// <summary>
        /// The Inspector shows the selected asset through its [CustomEditor]: a function graph asset
        /// (FunctionGraphAssetEditor) with its disabled script field and its "Open GraphObject" button, and a
        /// new VariableOverrideAsset (VariableOverrideAssetEditor) with its Target field and the override
        /// list hidden while no target is set; each inspector framed by its title and its footer.
        /// </summary>
        [Theory]
        [InlineData("--select", "Assets/Functions/Wait.asset", "Wait (Task Graph Asset)", "Script: TaskGraphAsset (MonoScript)", "Button .unity-text-element .unity-button \"Open GraphObject\"")]
        [InlineData("Assets/Create/Logic Toolkit/Variable Override Asset", null, "New VariableOverrideAsset (Variable Override Asset)", "Target: None (LogicAsset)", "VariableOverrideList #unity-list-view__add-button [hidden]")]
        public void InspectorShowsTheSelectedAssetThroughItsEditor(string step, string? asset, string title, string field, string part)
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var steps = asset == null ? new[] { step, "Window/General/Inspector" } : new[] { step, asset, "Window/General/Inspector" };
            EditorTestProject.Run(project =>
            {
                int exitCode = EditorStart.Run(steps, output, error, project);

                Assert.True(exitCode == 0, error.ToString());
                var screen = output.ToString();
                Assert.StartsWith(InspectorHeader, screen);
                Assert.Contains($"Label #{title}Header .unity-text-element .unity-label \"{title}\"", screen);
                Assert.Contains("InspectorElement .unity-inspector-element .unity-inspector-element--uie-custom", screen);
                Assert.Contains(field, screen);
                Assert.Contains(part, screen);
                Assert.Contains($"IMGUIContainer #{title}--footer .unity-imgui-container", screen);
            });
        }

        /// <summary>
        /// A prefab's GameObject is shown with one inspector per component; its LogicPlayer through
        /// LogicPlayerEditor: the generic fields (Auto Play Mode, Debug Settings), the Asset field (read from
        /// the serialized "_Asset"), the virtuals foldout hidden while no asset is set, and the override
        /// assets list. Turning "Enable Break" on through its toggle changes the prefab, which the editor
        /// writes to its file when it saves.
        /// </summary>
        [Fact]
        public void LogicPlayerInspectorOnAPrefabChangesThePrefab()
        {
            var error = new StringWriter();
            EditorTestProject.Run(project =>
            {
                var file = Path.Combine(project, "Assets", "PlayControl", "Idle.prefab");
                File.WriteAllText(file, IdlePrefab);
                EditorStart.Start(project);
                Assert.True(EditorStart.Select("Assets/PlayControl/Idle.prefab", error), error.ToString());
                Assert.True(EditorStart.Step("Window/General/Inspector", error), error.ToString());

                var screen = EditorStart.DescribeWindows();
                Assert.StartsWith(InspectorHeader, screen);
                Assert.Contains("Label #gameobject-header .unity-text-element .unity-label \"Idle\"", screen);
                Assert.Contains("Label #TransformHeader .unity-text-element .unity-label \"Transform\"", screen);
                Assert.Contains("Label #Logic PlayerHeader .unity-text-element .unity-label \"Logic Player\"", screen);
                Assert.Contains("ObjectField .unity-base-field .unity-object-field .unity-disabled .unity-property-field__input [disabled] = Script: LogicPlayer (MonoScript)", screen);
                Assert.Contains("= Auto Play Mode: PlayOnAwake", screen);
                Assert.Contains("Label .unity-text-element .unity-label .unity-toggle__text \"Debug Settings\"", screen);
                Assert.Contains("ObjectField .unity-base-field .unity-object-field .unity-base-field__aligned = Asset: None (LogicAsset)", screen);
                Assert.Contains("Label .unity-text-element .unity-label .unity-toggle__text \"Gate Virtuals (on this instance)\"", screen);
                Assert.Contains("Label .unity-text-element .unity-label .unity-toggle__text \"Variable Override Assets\"", screen);

                var inspector = EditorHost.Windows.Single(w => w.GetType().FullName == "UnityEditor.InspectorWindow");
                var enableBreak = inspector.rootVisualElement.Query<Toggle>().Where(t => t.label == "Enable Break").First();
                Assert.False(enableBreak.value);
                enableBreak.value = true;
                EditorHost.Tick(EditorStart.TicksPerStep);
                Assert.Contains("\"EnableBreak\": false", File.ReadAllText(file));
                EditorHost.Save();

                var saved = File.ReadAllText(file);
                Assert.Contains("\"EnableBreak\": true", saved);
                Assert.Contains("\"EnableLogging\": true", saved);
            });
        }

        /// <summary>A prefab of a GameObject with a LogicPlayer that plays no asset yet.</summary>
        const string IdlePrefab = @"{
  ""guid"": ""0d3f1f3c5b8a4e0b9a51c2f0a7e6d411"",
  ""objects"": [
    {
      ""fileID"": 1,
      ""type"": ""UnityEngine.GameObject, UnityEngine"",
      ""name"": ""Idle"",
      ""hideFlags"": 0,
      ""active"": true,
      ""data"": {}
    },
    {
      ""fileID"": 2,
      ""type"": ""LogicToolkit.LogicPlayer, LogicToolkit"",
      ""name"": ""Idle"",
      ""hideFlags"": 0,
      ""gameObject"": 1,
      ""enabled"": true,
      ""data"": {
        ""_AutoPlayMode"": 0,
        ""_DebugSettings"": {
          ""MaxLoopCount"": 10000,
          ""EnableLogging"": true,
          ""EnableBreak"": false
        },
        ""_Asset"": null,
        ""_VariableOverrides"": {
          ""_List"": []
        },
        ""_VariableOverrideAssets"": []
      }
    }
  ]
}
";
    }
}
