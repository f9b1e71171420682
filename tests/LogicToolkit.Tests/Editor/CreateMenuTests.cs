using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Game;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// Creating things from the menus, as README's editor command runs them.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class CreateMenuTests
    {
        static readonly string[] CreatedAssets =
        {
            "Logic Asset", "New LogicAsset.asset",
            "Blackboard", "New BlackboardAsset.asset",
            "Event Interface Asset", "New EventInterfaceAsset.asset",
            "Variable Override Asset", "New VariableOverrideAsset.asset",
            "Functions/Task Graph Asset", "New TaskGraphAsset.asset",
            "Functions/Evaluate Graph Asset", "New EvaluateGraphAsset.asset",
        };

        /// <summary>
        /// Each "Assets/Create/Logic Toolkit/…" asset is written under Assets/ (the folder of the selection,
        /// the asset created before it) and loads back: the new Logic Asset holds its main graph with a
        /// start node and plays from the player start. The C# script items run too (their template files
        /// are named by hidden strings, so that step is cut short).
        /// "GameObject/Logic Toolkit/Logic Player" makes a GameObject with a LogicPlayer in the scene and
        /// selects it, so "…/Logic Behavior" puts its object under it (the menu's context is the selection).
        /// "Assets/Logic Toolkit/Force Reserialize" on the selected asset rewrites its file in the current
        /// format (a compact copy of Hello.asset comes back indented).
        /// </summary>
        [Fact]
        public void MenusCreateAssetsScriptsAndGameObjectsAndReserialize()
        {
            var arguments = new List<string>();
            for (int i = 0; i < CreatedAssets.Length; i += 2) arguments.Add("Assets/Create/Logic Toolkit/" + CreatedAssets[i]);
            arguments.Add("Assets/Create/Logic Toolkit/Scripts/Action Component C# Script");
            arguments.Add("Assets/Create/Logic Toolkit/Scripts/Decorator/Loop Check Decorator C# Script");
            arguments.AddRange(new[] { "GameObject/Logic Toolkit/Logic Player", "GameObject/Logic Toolkit/Logic Behavior" });
            arguments.AddRange(new[] { "--select", "Assets/Graphs/Hello.asset", "Assets/Logic Toolkit/Force Reserialize" });
            var output = new StringWriter();
            var error = new StringWriter();
            // The editor's current directory is its project folder (Force Reserialize reads files by asset path).
            EditorTestProject.RunInProjectFolder(project =>
            {
                var hello = Path.Combine(project, "Assets", "Graphs", "Hello.asset");
                File.WriteAllText(hello, JsonNode.Parse(File.ReadAllText(hello))!.ToJsonString());
                try
                {
                    int exitCode = EditorStart.Run(arguments, output, error, project);

                    Assert.True(exitCode == 0, error.ToString());
                    for (int i = 1; i < CreatedAssets.Length; i += 2)
                        Assert.True(File.Exists(Path.Combine(project, "Assets", CreatedAssets[i])), CreatedAssets[i]);
                    Assert.Contains("\"type\": \"LogicToolkit.StartNode, LogicToolkit\"", File.ReadAllText(Path.Combine(project, "Assets", "New LogicAsset.asset")));

                    var screen = output.ToString();
                    Assert.Contains("=== Scene" + Environment.NewLine
                                    + "GameObject \"Logic Player\": Transform, LogicPlayer" + Environment.NewLine
                                    + "  GameObject \"Logic Behavior\": Transform, LogicBehavior" + Environment.NewLine, screen);

                    DestroySceneObjects("Logic Player");

                    Assert.StartsWith("{" + Environment.NewLine + "  \"guid\": ", File.ReadAllText(hello));

                    PlayerRun.Run(() =>
                    {
                        var player = PlayerHost.Play("Assets/New LogicAsset.asset", 5);
                        Assert.Equal(PlayState.Playing, player.PlayState);
                        Assert.Equal(1, player.LogicController.MainGraph.NodeCount);
                    });
                }
                finally
                {
                    DestroySceneObjects("Logic Player");
                }
            });
        }

        /// <summary>What the editor made in its scene is gone when it quits, as it is when Unity's editor closes.</summary>
        static void DestroySceneObjects(string name)
        {
            foreach (var gameObject in Engine.Objects.OfType<GameObject>().Where(g => g.name == name && g.transform.parent == null).ToList())
                UnityEngine.Object.DestroyImmediate(gameObject);
        }
    }
}
