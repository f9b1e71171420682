using System.IO;
using System.Linq;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEditor;
using UnityEditor.StandIn;
using UnityEngine.UIElements;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// The project settings page and the user settings, kept across a restart of README's
    /// editor start on the same project.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class SettingsTests
    {
        /// <summary>
        /// On the settings page ("Edit/Project Settings..."), turning the debug-graph toggle off and typing
        /// 450 into the field-width slider's field change the user settings at once: the width is clamped
        /// to 300, and both are written to UserSettings/Logic Toolkit/UserSettings.asset. After a restart on
        /// the same project (the user settings read anew from that file) the page shows the toggle off and
        /// the slider at 300.
        /// </summary>
        [Fact]
        public void SettingsPageChangesAreKeptAcrossARestart()
        {
            var error = new StringWriter();
            EditorTestProject.Run(project =>
            {
                EditorStart.Start(project);
                Assert.True(EditorStart.Step("Edit/Project Settings...", error), error.ToString());
                var page = EditorHost.Windows.Single(w => w is SettingsWindow).rootVisualElement;
                page.Q<Toggle>().value = false;
                page.Q<SliderInt>().value = 450;
                Assert.Equal(300, page.Q<SliderInt>().value);
                EditorHost.Save();
                EditorHost.Quit();

                var userSettings = File.ReadAllText(Path.Combine(project, "UserSettings", "Logic Toolkit", "UserSettings.asset"));
                Assert.Contains("\"_DebugGraphOpen\": false", userSettings);
                Assert.Contains("\"_IMGUIFieldWidth\": 300", userSettings);

                var output = new StringWriter();
                int exitCode = EditorStart.Run(new[] { "Edit/Project Settings..." }, output, error, project);

                Assert.True(exitCode == 0, error.ToString());
                var screen = output.ToString();
                Assert.Matches(@"\n +Toggle \.unity-base-field[^\n]* = : False\r?\n(.*\r?\n){2} +Label [^\n]*""<Localization:322>""", screen);
                Assert.Contains("SliderInt .unity-base-field .unity-base-slider .unity-base-slider--horizontal .unity-slider-int = <Localization:325>: 300", screen);
            });
        }
    }
}
