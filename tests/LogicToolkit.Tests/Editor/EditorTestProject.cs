using System;
using System.Collections.Generic;
using System.IO;
using Game;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Tests.Editor
{
    /// <summary>
    /// What the editor tests share: a copy of the example's project for the editor start to run on, and
    /// input sent to the windows' elements as the mouse sends it.
    /// </summary>
    internal static class EditorTestProject
    {
        /// <summary>The example's Assets/ in a folder of its own, so that what the editor writes stays out of examples/Game.</summary>
        public static string Copy()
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

        /// <summary>
        /// Runs the test on a copy of the project (its folder given to the test), each message logged
        /// meanwhile given to onLog (when not null). After it the editor is quit, Application.isEditor is
        /// false again (so that the runtime tests that follow see a player) and the copy is deleted.
        /// </summary>
        public static void Run(Action<string> test, Application.LogCallback onLog = null)
        {
            var project = Copy();
            Application.logMessageReceived += onLog;
            try
            {
                test(project);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                EditorHost.Quit();
                Directory.Delete(project, true);
            }
        }

        /// <summary>As Run, with the copy as the current directory while the test runs (as the editor's is its project folder).</summary>
        public static void RunInProjectFolder(Action<string> test, Application.LogCallback onLog = null) => Run(project =>
        {
            var currentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(project);
            try
            {
                test(project);
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDirectory);
            }
        }, onLog);

        /// <summary>A log callback that adds each logged exception (its message and stack trace) to the list.</summary>
        public static Application.LogCallback Exceptions(List<string> exceptions) => (condition, stackTrace, type) =>
        {
            if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace);
        };

        /// <summary>A left-button press and release on the element, sent through its panel as the mouse would.</summary>
        public static void Click(VisualElement element)
        {
            var panel = (Panel)element.panel;
            var position = element.worldBound.center;
            using (var down = PointerDownEvent.GetPooled(position, 0)) { down.target = element; panel.SendEvent(down); }
            using (var up = PointerUpEvent.GetPooled(position, 0)) { up.target = element; panel.SendEvent(up); }
        }

        /// <summary>A left press (of the given click count) on the element, sent to it.</summary>
        public static void PointerDown(VisualElement element, int clickCount = 1)
        {
            using (var down = PointerDownEvent.GetPooled(Vector2.zero, 0, clickCount)) { down.target = element; element.SendEvent(down); }
        }

        /// <summary>A left mouse press on the element, as the mouse sends it.</summary>
        public static void MouseDown(VisualElement element)
        {
            using (var down = MouseDownEvent.GetPooled(element.worldBound.center, 0, 1, Vector2.zero)) { down.target = element; element.SendEvent(down); }
        }
    }
}
