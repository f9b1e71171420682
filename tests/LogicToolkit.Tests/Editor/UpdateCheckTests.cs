using System.Collections.Generic;
using System.IO;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEngine;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// "Window/Logic Toolkit/Check for Update", as README's editor command runs it.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class UpdateCheckTests
    {
        /// <summary>
        /// The window asks for the release information and builds its page only when the request has
        /// finished. The request's address is a hidden string (a token, not a URL), so the request fails
        /// at once without leaving this machine; the failure is handled as "no newer version": the page
        /// shows the already-latest text with the store and package-manager buttons, and neither the
        /// new-version text nor the release-note button. Nothing is logged for the failure.
        /// </summary>
        [Fact]
        public void CheckForUpdateShowsTheAlreadyLatestPageWhenTheRequestFails()
        {
            var output = new StringWriter();
            var error = new StringWriter();
            var logged = new List<string>();
            Application.LogCallback onLog = (condition, _, type) =>
            {
                if (type == LogType.Error || type == LogType.Warning) logged.Add(condition);
            };
            EditorTestProject.Run(project =>
            {
                int exitCode = EditorStart.Run(new[] { "Window/Logic Toolkit/Check for Update" }, output, error, project);

                Assert.True(exitCode == 0, error.ToString());
                var screen = output.ToString();
                Assert.StartsWith("=== <Localization:462> (LogicToolkit.Editors.UpdateNotificationWindow)", screen);
                Assert.Contains("      Label .unity-text-element .unity-label \"<Localization:646>\"", screen);
                Assert.Contains("        Button .unity-text-element .unity-button \"<Localization:454>\"", screen);
                Assert.Contains("        Button .unity-text-element .unity-button \"<Localization:269>\"", screen);
                Assert.DoesNotContain("<Localization:643>", screen);
                Assert.DoesNotContain("<Localization:458>", screen);
                Assert.Empty(logged);
            }, onLog);
        }
    }
}
