using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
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
    /// "Window/Logic Toolkit/Logic Script Generator" from the editor start, driven through its own
    /// elements as a user would. How far each step gets is set by the hidden strings: the member
    /// catalog and the script list need the metadata cache, whose build reflects on an editor type
    /// named by a hidden string; the generator's assemblies are found by an analyzer file name, and
    /// its file opened by an extension, both hidden.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class ScriptGeneratorWindowTests
    {
        const string MenuPath = "Window/Logic Toolkit/Logic Script Generator";

        /// <summary>
        /// Step 1 as far as it goes: the window opens beside its panes with no generator assembly (the
        /// analyzer is recognised by a hidden file name), so it offers to create one; the create popup
        /// checks the name (none, invalid characters, an assembly that exists) and, for a new name,
        /// selects the new assembly in the window's dropdown and shows the script pane. Rebuilding its
        /// script list then stops at the metadata cache (a hidden reflected name), which is logged, and
        /// the list and its buttons stay disabled.
        /// </summary>
        [Fact]
        public void WindowCreatesANewScriptAssemblyAndStopsAtTheMetadataCache()
        {
            var project = CopyOfTheGameProject();
            var exceptions = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace);
            };
            try
            {
                EditorStart.Start(project);
                Application.logMessageReceived += onLog;
                Assert.True(EditorStart.Step(MenuPath, Console.Error));

                var window = EditorHost.Windows.Single(w => w.GetType().Name == "ScriptGeneratorWindow");
                var root = window.rootVisualElement;
                Assert.Equal("<Localization:501>", window.titleContent.text);
                var assemblyMenu = root.Q<ToolbarMenu>();
                Assert.Equal("<Localization:343><Localization:499><Localization:500>", assemblyMenu.text);
                Assert.Equal(new[] { "<Localization:497>" }, ActionNames(assemblyMenu.menu));
                Assert.False(root.Query<VisualElement>().Where(e => e.GetType().Name == "SearchableTreeView`1").First().enabledSelf);
                Assert.False(ButtonWithText(root, "<Localization:504>").enabledSelf);
                Assert.False(ButtonWithText(root, "<Localization:505>").enabledSelf);
                Assert.NotNull(root.Query<Label>().Where(l => l.text == "<Localization:506>").First());

                // The no-source pane's create button opens the popup that names the new assembly.
                Click(ButtonWithText(root, "<Localization:497>"));
                EditorHost.Tick(EditorStart.TicksPerStep);
                var popup = EditorHost.Windows.Single(w => w.GetType().Name == "CreateAssemblyPopupWindow");
                var nameField = popup.rootVisualElement.Q<TextField>();
                var helpBox = popup.rootVisualElement.Q<HelpBox>();
                var createButton = ButtonWithText(popup.rootVisualElement, "<Localization:113>");
                Assert.Equal("<Localization:651>", helpBox.text);
                Assert.False(createButton.enabledSelf);
                nameField.value = "My.Nodes";
                Assert.Equal("<Localization:652>", helpBox.text);
                nameField.value = "Game";
                Assert.Equal("<Localization:654>", helpBox.text);
                Assert.False(createButton.enabledSelf);
                nameField.value = " MyNodes ";
                Assert.True(createButton.enabledSelf);
                Assert.Equal(DisplayStyle.None, helpBox.style.display.value);
                Assert.Empty(exceptions);

                Click(createButton);
                EditorHost.Tick(EditorStart.TicksPerStep);

                Assert.DoesNotContain(EditorHost.Windows, w => w.GetType().Name == "CreateAssemblyPopupWindow");
                Assert.Equal("<Localization:0><Localization:498>MyNodes", assemblyMenu.text);
                Assert.Equal(new[] { "<Localization:0><Localization:498>MyNodes", "<Localization:497>" }, ActionNames(assemblyMenu.menu));
                // The right pane now holds the script view instead of the no-source pane.
                var rightPane = root.Q<TwoPaneSplitView>().Children().ElementAt(1);
                Assert.IsType<ScrollView>(Assert.Single(rightPane.Children()));
                Assert.False(ButtonWithText(root, "<Localization:504>").enabledSelf);
                var exception = Assert.Single(exceptions);
                Assert.StartsWith("System.NullReferenceException", exception);
                Assert.Contains("MetadataCacheBuilder.FindPrecompiledAssemblies", exception);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                EditorHost.Quit();
                Application.isEditor = false;
                Directory.Delete(project, true);
            }
        }

        /// <summary>
        /// Step 4's way in: opening the example's generator file from the editor start reaches the
        /// window's [OnOpenAsset] handler, which compares the file's extension with a hidden string and
        /// so declines it; no window opens.
        /// </summary>
        [Fact]
        public void OpeningTheGeneratorFileIsDeclinedByItsHiddenExtension()
        {
            var project = CopyOfTheGameProject();
            var output = new StringWriter();
            var error = new StringWriter();
            try
            {
                int exitCode = EditorStart.Run(new[] { "Assets/Scripts/Game.LogicToolkit_ScriptGenerator.additionalfile" }, output, error, project);

                Assert.Equal(1, exitCode);
                Assert.Contains("No [OnOpenAsset] handler opened 'Assets/Scripts/Game.LogicToolkit_ScriptGenerator.additionalfile'.", error.ToString());
                Assert.DoesNotContain("ScriptGeneratorWindow", output.ToString());
            }
            finally
            {
                EditorHost.Quit();
                Application.isEditor = false;
                Directory.Delete(project, true);
            }
        }

        static string[] ActionNames(DropdownMenu menu) =>
            menu.MenuItems().OfType<DropdownMenuAction>().Select(a => a.name).ToArray();

        static Button ButtonWithText(VisualElement root, string text) =>
            root.Query<Button>().Where(b => b.text == text).First();

        /// <summary>A left-button press and release on the element, sent through its panel as the mouse would.</summary>
        static void Click(VisualElement element)
        {
            var panel = (Panel)element.panel;
            var position = element.worldBound.center;
            using (var down = PointerDownEvent.GetPooled(position, 0)) { down.target = element; panel.SendEvent(down); }
            using (var up = PointerUpEvent.GetPooled(position, 0)) { up.target = element; panel.SendEvent(up); }
        }

        /// <summary>The example's Assets/ in a folder of its own, so that what the editor writes stays out of examples/Game.</summary>
        static string CopyOfTheGameProject()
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
