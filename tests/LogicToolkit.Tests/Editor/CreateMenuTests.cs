using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Game;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// Issue 13 job 4: creating things from the menus, as README's editor command runs them.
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
        /// start node and plays from the player start. The C# script templates are looked for in the
        /// package's EditorResources/ScriptTemplates under a hidden file name, and no template file is
        /// there: each logs that its template can't be found and writes no script.
        /// "GameObject/Logic Toolkit/Logic Player" makes a GameObject with a LogicPlayer in the scene and
        /// selects it, so "…/Logic Behavior" puts its object under it (the menu's context is the selection).
        /// "Assets/Logic Toolkit/Force Reserialize" on the selected asset rewrites its file in the current
        /// format (a compact copy of Hello.asset comes back indented).
        /// </summary>
        [Fact]
        public void MenusCreateAssetsScriptsAndGameObjectsAndReserialize()
        {
            var project = CopyOfTheGameProject();
            var hello = Path.Combine(project, "Assets", "Graphs", "Hello.asset");
            File.WriteAllText(hello, JsonNode.Parse(File.ReadAllText(hello))!.ToJsonString());
            var arguments = new List<string>();
            for (int i = 0; i < CreatedAssets.Length; i += 2) arguments.Add("Assets/Create/Logic Toolkit/" + CreatedAssets[i]);
            arguments.Add("Assets/Create/Logic Toolkit/Scripts/Action Component C# Script");
            arguments.Add("Assets/Create/Logic Toolkit/Scripts/Decorator/Loop Check Decorator C# Script");
            arguments.AddRange(new[] { "GameObject/Logic Toolkit/Logic Player", "GameObject/Logic Toolkit/Logic Behavior" });
            arguments.AddRange(new[] { "--select", "Assets/Graphs/Hello.asset", "Assets/Logic Toolkit/Force Reserialize" });
            var output = new StringWriter();
            var error = new StringWriter();
            var errors = new List<string>();
            Application.LogCallback onLog = (condition, _, type) =>
            {
                if (type == LogType.Error) errors.Add(condition);
            };
            var currentDirectory = Directory.GetCurrentDirectory();
            Application.logMessageReceived += onLog;
            try
            {
                // The editor's current directory is its project folder (Force Reserialize reads files by asset path).
                Directory.SetCurrentDirectory(project);
                int exitCode = EditorStart.Run(arguments, output, error, project);
                Application.logMessageReceived -= onLog;
                Application.isEditor = false;

                Assert.True(exitCode == 0, error.ToString());
                for (int i = 1; i < CreatedAssets.Length; i += 2)
                    Assert.True(File.Exists(Path.Combine(project, "Assets", CreatedAssets[i])), CreatedAssets[i]);
                Assert.Contains("\"type\": \"LogicToolkit.StartNode, LogicToolkit\"", File.ReadAllText(Path.Combine(project, "Assets", "New LogicAsset.asset")));

                Assert.Contains("The template file \"Packages/logictoolkit/EditorResources/ScriptTemplates/<Localization:82>\" could not be found.", errors);
                Assert.Contains("The template file \"Packages/logictoolkit/EditorResources/ScriptTemplates/<Localization:94>\" could not be found.", errors);
                Assert.Empty(Directory.GetFiles(Path.Combine(project, "Assets"), "*.cs"));

                var screen = output.ToString();
                Assert.Contains("=== Scene" + Environment.NewLine
                                + "GameObject \"Logic Player\": Transform, LogicPlayer" + Environment.NewLine
                                + "  GameObject \"Logic Behavior\": Transform, LogicBehavior" + Environment.NewLine, screen);

                DestroySceneObjects("Logic Player");

                Assert.StartsWith("{" + Environment.NewLine + "  \"guid\": ", File.ReadAllText(hello));

                var player = PlayerHost.Play("Assets/New LogicAsset.asset", 5);
                Assert.Equal(PlayState.Playing, player.PlayState);
                Assert.Equal(1, player.LogicController.MainGraph.NodeCount);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                Engine.Quit();
                Directory.SetCurrentDirectory(currentDirectory);
                EditorHost.Quit();
                Application.isEditor = false;
                DestroySceneObjects("Logic Player");
                Directory.Delete(project, true);
            }
        }

        /// <summary>What the editor made in its scene is gone when it quits, as it is when Unity's editor closes.</summary>
        static void DestroySceneObjects(string name)
        {
            foreach (var gameObject in Engine.Objects.OfType<GameObject>().Where(g => g.name == name && g.transform.parent == null).ToList())
                UnityEngine.Object.DestroyImmediate(gameObject);
        }

        /// <summary>The example's Assets/ in a folder of its own, so that what the editor writes stays out of examples/Game.</summary>
        internal static string CopyOfTheGameProject()
        {
            var source = Path.Combine(PlayerHost.FindProjectFolder(), "Assets");
            var project = Path.Combine(Path.GetTempPath(), "LogicToolkit.Tests.Editor." + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(project, "Assets", Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target);
            }
            return project;
        }
    }
}
