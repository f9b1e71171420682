using System;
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
    /// <summary>An asset type with a SerializableType field, whose default inspector shows the type picker field.</summary>
    public class TypePickerHolder : ScriptableObject
    {
        public SerializableType Type;
    }

    /// <summary>
    /// The object selector replacement (ObjectSelectorSearchEngine opening
    /// AdvancedObjectSelectorWindow) and the type search window, opened from their fields.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class ObjectSelectorTests
    {
        const string SelectorHeader = "=== <Localization:10>IGraphObject (LogicToolkit.Editors.AdvancedObjectSelectorWindow)";

        /// <summary>
        /// The Logic Editor's graph-object field opens the toolkit's selector through its search engine:
        /// the window, titled for IGraphObject, lists its none entry first (the asset roots are searched
        /// from a hidden path, so no asset is listed); on the Scene tab, a search for "logic" lists the
        /// scene's Logic Behavior. Choosing it (double-click) sets the field to its LogicBehavior component,
        /// closes the selector and gives the previous search engine back. The Logic Editor's own change
        /// handler is then cut short by a hidden property path (LogicEditorWindow.cs:1098); the choice is
        /// sent as the editor's loop sends input, which logs what a handler throws.
        /// </summary>
        [Fact]
        public void ObjectSelectorListsTheCandidatesAndChoosingOneSetsTheField()
        {
            var error = new StringWriter();
            EditorTestProject.Run(project =>
            {
                EditorStart.Start(project);
                Assert.True(EditorStart.Step("GameObject/Logic Toolkit/Logic Behavior", error), error.ToString());
                var behavior = Selection.activeGameObject.GetComponent<LogicBehavior>();
                Assert.NotNull(behavior);
                EditorStart.Step("Window/Logic Toolkit/Logic Editor", error);
                var logicEditor = EditorHost.Windows.Single(w => w.GetType().Name == "LogicEditorWindow");
                var field = logicEditor.rootVisualElement.Query<VisualElement>().Where(e => e.GetType().Name == "ObjectFieldElement").First();
                var picker = field.Query<VisualElement>().Where(e => e.GetType().Name == "ObjectFieldPickerButton").First();

                EditorTestProject.MouseDown(picker);
                EditorHost.Tick(EditorStart.TicksPerStep);
                var selector = EditorHost.Windows.Last();
                var screen = EditorStart.DescribeWindows();
                Assert.Contains(SelectorHeader, screen);
                Assert.Equal(new[] { "<Localization:13>" }, Rows(selector));
                Assert.Equal("<Localization:9>", ActiveEngineName());

                selector.rootVisualElement.Query<ToolbarToggle>().ToList()[1].value = true;
                selector.rootVisualElement.Q<ToolbarSearchField>().value = "logic";
                EditorHost.Tick(EditorStart.TicksPerStep);
                Assert.Equal(new[] { "<Localization:13>", "Logic Behavior" }, Rows(selector));

                var row = selector.rootVisualElement.Q<ListView>().GetRootElementForIndex(1);
                // A double-click: the first press selects the row, the second chooses it.
                foreach (var clickCount in new[] { 1, 2 })
                    AsTheEditorLoop(() => EditorTestProject.PointerDown(row, clickCount));
                EditorHost.Tick(EditorStart.TicksPerStep);

                Assert.Same(behavior, ((INotifyValueChanged<UnityEngine.Object>)field).value);
                Assert.DoesNotContain(selector, EditorHost.Windows);
                Assert.Equal("Default", ActiveEngineName());
                Assert.Contains("\"Logic Behavior (IGraphObject)\"", EditorStart.DescribeWindows());
            });
        }

        /// <summary>The object selector's active search engine (the toolkit's is named by StringTable 9).</summary>
        static string ActiveEngineName()
        {
            var bridge = Type.GetType("LogicToolkit.UnityEditorBridge.SearchService.ObjectSelectorSearchBridge, LogicToolkit.Editor", true);
            var engine = (UnityEditor.SearchService.IObjectSelectorEngine)bridge.GetMethod("GetActiveSearchEngine").Invoke(null, null);
            return engine.name;
        }

        /// <summary>
        /// The SerializableType field of an asset's inspector, showing its none entry, opens the type search
        /// window (a tree pop-up) on a press. Listing the types is cut short by a hidden name: the types'
        /// metadata read looks up an editor type by it (MetadataCache.Build.cs:154).
        /// </summary>
        [Fact]
        public void TypeFieldOpensTheTypeSearchWindow()
        {
            var error = new StringWriter();
            EditorTestProject.Run(project =>
            {
                EditorStart.Start(project);
                AssetDatabase.CreateAsset(ScriptableObject.CreateInstance<TypePickerHolder>(), "Assets/TypePicker.asset");
                Assert.True(EditorStart.Select("Assets/TypePicker.asset", error), error.ToString());
                Assert.True(EditorStart.Step("Window/General/Inspector", error), error.ToString());
                var inspector = EditorHost.Windows.Single(w => w.GetType().FullName == "UnityEditor.InspectorWindow");
                var field = inspector.rootVisualElement.Query<VisualElement>().Where(e => e.GetType().Name == "SerializableTypeField").First();
                Assert.Contains("TextElement .unity-text-element .unity-base-popup-field__text \"<Localization:13>\"", EditorStart.DescribeWindows());

                EditorTestProject.PointerDown(field);
                EditorHost.Tick(EditorStart.TicksPerStep);

                Assert.Contains("=== TreeViewPopupWindow (LogicToolkit.Editors.TreeViewPopupWindow)", EditorStart.DescribeWindows());
            });
        }

        static string[] Rows(EditorWindow selector) =>
            selector.rootVisualElement.Q<ListView>().Query<Label>().ToList().Select(l => l.text).ToArray();

        /// <summary>Sends input as the editor's loop does: an exception thrown while handling it is logged.</summary>
        static void AsTheEditorLoop(Action input)
        {
            try { input(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
