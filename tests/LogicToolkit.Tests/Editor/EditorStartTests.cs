using System.IO;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// The editor start, as README's editor command runs it. The editor and engine stand-ins keep
    /// static state, so this test shares the runtime tests' collection and leaves a player behind it.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class EditorStartTests
    {
        /// <summary>
        /// "Edit/Project Settings..." opens the Project Settings window on the project's settings page:
        /// its header, the debug-graph toggle with its help box, and the field-width slider at 200.
        /// </summary>
        [Fact]
        public void ProjectSettingsMenuShowsTheLogicToolkitSettingsPage()
        {
            var output = new StringWriter();
            var error = new StringWriter();
            EditorTestProject.Run(project =>
            {
                int exitCode = EditorStart.Run(new[] { "Edit/Project Settings..." }, output, error, project);

                Assert.True(exitCode == 0, error.ToString());
                var screen = output.ToString();
                Assert.StartsWith("=== Project Settings (UnityEditor.SettingsWindow)", screen);
                Assert.Contains("  VisualElement #<Localization:320>", screen);
                Assert.Contains("Label .unity-text-element .unity-label \"<Localization:30>\"", screen);
                Assert.Contains("Toggle .unity-base-field", screen);
                Assert.Contains("HelpBox .unity-help-box", screen);
                Assert.Contains("SliderInt .unity-base-field .unity-base-slider .unity-base-slider--horizontal .unity-slider-int = <Localization:325>: 200", screen);
            });
        }
    }
}
