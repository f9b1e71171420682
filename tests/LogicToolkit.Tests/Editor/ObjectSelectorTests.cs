using System;
using System.Collections.Generic;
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
    /// Issue 13 job 7: the object selector replacement (ObjectSelectorSearchEngine opening
    /// AdvancedObjectSelectorWindow) and the type search window, opened from their fields.
    /// </summary>
    [Collection(RuntimeCollection.Name)]
    public class ObjectSelectorTests
    {
        const string SelectorHeader = "=== <Localization:10>IGraphObject (LogicToolkit.Editors.AdvancedObjectSelectorWindow)";

        /// <summary>
        /// The Logic Editor's graph-object field opens the toolkit's selector through its search engine:
        /// the window, titled for IGraphObject, lists "None" (a hidden label) first. The asset roots are
        /// searched from a hidden path ("Assets" is StringTable 15), so no asset is listed, and the list
        /// starts filtered by a hidden text (StringTable 0); on the Scene tab, a search for "logic" lists the
        /// scene's Logic Behavior. Choosing it (double-click) sets the field to its LogicBehavior component,
        /// closes the selector and gives the previous search engine back. The Logic Editor's own change
        /// handler then fails (its layout stopped at a hidden property path, LogicEditorWindow.cs:1098):
        /// that exception is logged, as the editor logs one thrown by an input event.
        /// </summary>
        [Fact]
        public void ObjectSelectorListsTheCandidatesAndChoosingOneSetsTheField()
        {
            var project = AssetInspectorTests.CopyOfTheGameProject();
            var error = new StringWriter();
            var exceptions = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace);
            };
            try
            {
                EditorStart.Start(project);
                Application.logMessageReceived += onLog;
                Assert.True(EditorStart.Step("GameObject/Logic Toolkit/Logic Behavior", error), error.ToString());
                var behavior = Selection.activeGameObject.GetComponent<LogicBehavior>();
                Assert.NotNull(behavior);
                EditorStart.Step("Window/Logic Toolkit/Logic Editor", error);
                var logicEditor = EditorHost.Windows.Single(w => w.GetType().Name == "LogicEditorWindow");
                var field = logicEditor.rootVisualElement.Query<VisualElement>().Where(e => e.GetType().Name == "ObjectFieldElement").First();
                var picker = field.Query<VisualElement>().Where(e => e.GetType().Name == "ObjectFieldPickerButton").First();
                exceptions.Clear();

                MouseDown(picker);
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
                    AsTheEditorLoop(() =>
                    {
                        using (var down = PointerDownEvent.GetPooled(Vector2.zero, 0, clickCount)) { down.target = row; row.SendEvent(down); }
                    });
                EditorHost.Tick(EditorStart.TicksPerStep);

                Assert.Same(behavior, ((INotifyValueChanged<UnityEngine.Object>)field).value);
                Assert.DoesNotContain(selector, EditorHost.Windows);
                Assert.Equal("Default", ActiveEngineName());
                Assert.Contains("\"Logic Behavior (IGraphObject)\"", EditorStart.DescribeWindows());
                var exception = Assert.Single(exceptions);
                Assert.Contains("LogicEditorWindow.ShowGraphEditor", exception);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                EditorHost.Quit();
                Application.isEditor = false;
                Directory.Delete(project, true);
            }
        }

        /// <summary>The object selector's active search engine (the toolkit's is named by StringTable 9).</summary>
        static string ActiveEngineName()
        {
            var bridge = Type.GetType("LogicToolkit.UnityEditorBridge.SearchService.ObjectSelectorSearchBridge, LogicToolkit.Editor", true);
            var engine = (UnityEditor.SearchService.IObjectSelectorEngine)bridge.GetMethod("GetActiveSearchEngine").Invoke(null, null);
            return engine.name;
        }

        /// <summary>
        /// The SerializableType field of an asset's inspector opens the type search window (a tree pop-up)
        /// on a press: the window opens showing its loading label while the types' metadata is read. That
        /// read looks up an editor type by a hidden name (MetadataCache.Build.cs:154), so it fails, the
        /// failure is logged and the window stays on its loading label: no type can be listed or chosen.
        /// </summary>
        [Fact]
        public void TypeFieldOpensTheTypeSearchWindow()
        {
            var project = AssetInspectorTests.CopyOfTheGameProject();
            var error = new StringWriter();
            var exceptions = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace);
            };
            try
            {
                EditorStart.Start(project);
                Application.logMessageReceived += onLog;
                AssetDatabase.CreateAsset(ScriptableObject.CreateInstance<TypePickerHolder>(), "Assets/TypePicker.asset");
                Assert.True(EditorStart.Select("Assets/TypePicker.asset", error), error.ToString());
                Assert.True(EditorStart.Step("Window/General/Inspector", error), error.ToString());
                var inspector = EditorHost.Windows.Single(w => w.GetType().FullName == "UnityEditor.InspectorWindow");
                var field = inspector.rootVisualElement.Query<VisualElement>().Where(e => e.GetType().Name == "SerializableTypeField").First();
                Assert.Contains("TextElement .unity-text-element .unity-base-popup-field__text \"<Localization:13>\"", EditorStart.DescribeWindows());
                exceptions.Clear();

                using (var down = PointerDownEvent.GetPooled(Vector2.zero, 0)) { down.target = field; field.SendEvent(down); }
                EditorHost.Tick(EditorStart.TicksPerStep);

                var screen = EditorStart.DescribeWindows();
                Assert.Contains("=== TreeViewPopupWindow (LogicToolkit.Editors.TreeViewPopupWindow)", screen);
                Assert.Contains("Label .unity-text-element .unity-label \"<Localization:738>\"", screen);
                Assert.NotEmpty(exceptions);
                Assert.All(exceptions, e => Assert.Contains("MetadataCacheBuilder.FindPrecompiledAssemblies", e));
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                EditorHost.Quit();
                Application.isEditor = false;
                Directory.Delete(project, true);
            }
        }

        static string[] Rows(EditorWindow selector) =>
            selector.rootVisualElement.Q<ListView>().Query<Label>().ToList().Select(l => l.text).ToArray();

        /// <summary>A left press on the element, as the mouse sends it.</summary>
        static void MouseDown(VisualElement element)
        {
            using (var down = MouseDownEvent.GetPooled(element.worldBound.center, 0, 1, Vector2.zero)) { down.target = element; element.SendEvent(down); }
        }

        /// <summary>Sends input as the editor's loop does: an exception thrown while handling it is logged.</summary>
        static void AsTheEditorLoop(Action input)
        {
            try { input(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
