using System;
using System.Collections.Generic;
using System.Linq;
using Game.Editor;
using LogicToolkit.Tests.Runtime;
using UnityEditor.StandIn;
using UnityEditor.UIElements;
using UnityEngine.UIElements;
using Xunit;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// "Window/Logic Toolkit/Logic Script Generator" from the editor start, driven through its own
    /// elements as a user would. How far it gets is set by hidden strings: the script list needs the
    /// metadata cache, whose build reflects on an editor type named by a hidden string, and the
    /// generator's assemblies are found by a hidden analyzer file name.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class ScriptGeneratorWindowTests
    {
        const string MenuPath = "Window/Logic Toolkit/Logic Script Generator";

        /// <summary>
        /// As far as it goes: the window opens beside its panes with no generator assembly (the
        /// analyzer is recognised by a hidden file name), so it offers to create one; the create popup
        /// checks the name (none, invalid characters, an assembly that exists) and, for a new name,
        /// selects the new assembly in the window's dropdown and shows the script pane. Rebuilding its
        /// script list is then cut short by the metadata cache (a hidden reflected name).
        /// </summary>
        [Fact]
        public void WindowCreatesANewScriptAssembly()
        {
            var exceptions = new List<string>();
            EditorTestProject.Run(project =>
            {
                EditorStart.Start(project);
                exceptions.Clear();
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
                EditorTestProject.Click(ButtonWithText(root, "<Localization:497>"));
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

                EditorTestProject.Click(createButton);
                EditorHost.Tick(EditorStart.TicksPerStep);

                Assert.DoesNotContain(EditorHost.Windows, w => w.GetType().Name == "CreateAssemblyPopupWindow");
                Assert.Equal("<Localization:0><Localization:498>MyNodes", assemblyMenu.text);
                Assert.Equal(new[] { "<Localization:0><Localization:498>MyNodes", "<Localization:497>" }, ActionNames(assemblyMenu.menu));
                // The right pane now holds the script view instead of the no-source pane.
                var rightPane = root.Q<TwoPaneSplitView>().Children().ElementAt(1);
                Assert.IsType<ScrollView>(Assert.Single(rightPane.Children()));
            }, EditorTestProject.Exceptions(exceptions));
        }

        static string[] ActionNames(DropdownMenu menu) =>
            menu.MenuItems().OfType<DropdownMenuAction>().Select(a => a.name).ToArray();

        static Button ButtonWithText(VisualElement root, string text) =>
            root.Query<Button>().Where(b => b.text == text).First();
    }
}
