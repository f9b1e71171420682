using System.Collections.Generic;
using System.IO;
using Game;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEditor;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// What the editor changed in a graph asset is written to its file when the editor
    /// saves, and the player start plays the saved file as it played the original.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class LogicEditorSaveTests
    {
        /// <summary>
        /// Hello.asset is opened in the Logic Editor, its node "Set Message" is renamed through a
        /// SerializedObject of the asset; the file changes only when the editor saves, and then holds the
        /// new name (and no longer the old one); the saved copy, played by the player start in its
        /// folder, sets the variable and logs "Hello from the graph!" as the original does.
        /// The window's own rename goes through NodeRecord.TitleKey(), a hidden string (a token path that
        /// finds nothing), so the node's name property is found by its value here.
        /// </summary>
        [Fact]
        public void RenamedNodeIsSavedAndTheSavedAssetPlaysTheSame()
        {
            const string assetPath = "Assets/Graphs/Hello.asset";
            var error = new StringWriter();
            EditorTestProject.RunInProjectFolder(project =>
            {
                var file = Path.Combine(project, "Assets", "Graphs", "Hello.asset");
                EditorStart.Start(project);
                EditorStart.Step(assetPath, error);
                Assert.Contains(EditorHost.Windows, w => w.GetType().FullName == "LogicToolkit.Editors.LogicEditorWindow");

                var serializedObject = new SerializedObject(AssetDatabase.LoadMainAssetAtPath(assetPath));
                var name = FindString(serializedObject, "Set Message");
                Assert.NotNull(name);
                name.stringValue = "Set Greeting";
                Assert.True(serializedObject.ApplyModifiedProperties());
                EditorHost.Tick(EditorStart.TicksPerStep);
                Assert.Contains("\"Set Message\"", File.ReadAllText(file));
                EditorHost.Save();
                EditorHost.Quit();

                var saved = File.ReadAllText(file);
                Assert.Contains("\"Set Greeting\"", saved);
                Assert.DoesNotContain("\"Set Message\"", saved);

                var logs = new List<string>();
                PlayerRun.Run(logs, () =>
                {
                    var player = PlayerHost.Play(assetPath, 5);
                    Assert.Equal(Path.GetFullPath(project), Path.GetFullPath(AssetFiles.ProjectFolder));
                    Assert.Equal(PlayState.Playing, player.PlayState);
                    Assert.True(player.LogicController.Blackboard.TryGetVariable("Message", out var message));
                    Assert.Equal("Hello from the graph!", ((IValueGetter)message).GetValueObject());
                    Assert.Equal(new[] { "Hello from the graph!" }, logs);
                });
            });
        }

        /// <summary>The first string property (managed references entered) holding the value.</summary>
        static SerializedProperty FindString(SerializedObject serializedObject, string value)
        {
            var property = serializedObject.GetIterator();
            while (property.Next(true))
            {
                if (property.propertyType == SerializedPropertyType.String && property.stringValue == value)
                    return property.Copy();
            }
            return null;
        }
    }
}
