using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.Editor
{
    /// <summary>
    /// What the Unity editor does for this example: starts the editor on examples/Game as its project
    /// folder, runs menu items and opens assets as the user would, prints each open window's element
    /// tree (its screen), then saves and quits. Program and the tests use it.
    /// </summary>
    public static class EditorStart
    {
        /// <summary>Editor ticks after each menu item or opened asset (delayed calls, scheduled UI work).</summary>
        public const int TicksPerStep = 3;

        public const string ListMenusOption = "--list-menus";

        /// <summary>"--select Assets/…" selects an asset without opening it (for the menu items that act on the selection).</summary>
        public const string SelectOption = "--select";

        /// <summary>The folder that holds Assets/: the current directory if it has one, else the game's project folder.</summary>
        public static string FindProjectFolder() => PlayerHost.FindProjectFolder();

        /// <summary>
        /// The assemblies the editor loads: the editor part, the game's own scripts (generated script
        /// nodes included) and this start; the stand-in adds what they reference.
        /// </summary>
        public static Assembly[] EditorAssemblies() => new[]
        {
            Assembly.Load("LogicToolkit.Editor"),
            typeof(PlayerHost).Assembly,
            typeof(EditorStart).Assembly,
        };

        /// <summary>The package the toolkit is installed as in a Unity project (its editor finds its EditorResources through it).</summary>
        public const string ToolkitPackageName = "logictoolkit";

        static HashSet<int> s_ObjectsBeforeStart = new HashSet<int>();

        /// <summary>
        /// Starts the editor on the project folder (the found one when null), with the toolkit's runtime
        /// and editor assemblies installed as the package "Packages/logictoolkit".
        /// </summary>
        public static void Start(string projectFolder = null)
        {
            s_ObjectsBeforeStart = new HashSet<int>(UnityEngine.StandIn.Engine.Objects.Select(o => o.GetInstanceID()));
            EditorHost.RegisterPackage(ToolkitPackageName, "Logic Toolkit", "1.0.0",
                typeof(LogicToolkit.LogicAsset).Assembly, Assembly.Load("LogicToolkit.Editor"));
            EditorHost.Start(projectFolder ?? FindProjectFolder(), EditorAssemblies());
        }

        /// <summary>Whether an argument names an asset ("Assets/…") rather than a menu item.</summary>
        public static bool IsAssetPath(string argument) => argument.StartsWith("Assets/", StringComparison.Ordinal);

        /// <summary>
        /// Runs the menu item, or else opens the asset ("Assets/…" that is no menu path), then ticks the
        /// editor; false (with the reason written) if it could not. An opened asset is selected first,
        /// as a double-click in the Project window selects it.
        /// </summary>
        public static bool Step(string argument, TextWriter error)
        {
            if (EditorHost.MenuItems.Contains(argument))
            {
                if (!EditorHost.ExecuteMenuItem(argument))
                {
                    error.WriteLine($"The menu item '{argument}' is not available now.");
                    return false;
                }
            }
            else if (IsAssetPath(argument))
            {
                if (!Select(argument, error)) return false;
                if (!EditorHost.OpenAsset(argument))
                {
                    error.WriteLine($"No [OnOpenAsset] handler opened '{argument}'.");
                    return false;
                }
            }
            else
            {
                error.WriteLine($"Unknown menu path '{argument}' (see {ListMenusOption}).");
                return false;
            }
            EditorHost.Tick(TicksPerStep);
            return true;
        }

        /// <summary>Selects the asset (what menu items such as "Assets/…" act on); false (with the reason written) if there is none.</summary>
        public static bool Select(string assetPath, TextWriter error)
        {
            var asset = UnityEditor.AssetDatabase.LoadMainAssetAtPath(assetPath);
            if (asset == null)
            {
                error.WriteLine($"There is no asset (nor menu item) at '{assetPath}' in {EditorHost.ProjectFolder}.");
                return false;
            }
            UnityEditor.Selection.activeObject = asset;
            return true;
        }

        /// <summary>Each open window's title and element tree.</summary>
        public static string DescribeWindows()
        {
            var text = new System.Text.StringBuilder();
            foreach (var window in EditorHost.Windows)
            {
                text.AppendLine($"=== {window.titleContent.text} ({window.GetType().FullName})");
                text.Append(UIElementsHost.Describe(window.rootVisualElement));
            }
            return text.ToString();
        }

        /// <summary>
        /// The scene's root GameObjects as the Hierarchy window lists them (hidden ones and those of prefab
        /// assets left out), each with its components, children indented under it; empty when there are none.
        /// The editor starts on an empty scene: what existed before it started (left by an earlier run in
        /// this process) is not in it.
        /// </summary>
        public static string DescribeScene()
        {
            var roots = UnityEngine.StandIn.Engine.Objects.OfType<GameObject>()
                .Where(g => g.transform.parent == null && (g.hideFlags & HideFlags.HideInHierarchy) == 0 && !UnityEditor.EditorUtility.IsPersistent(g)
                            && !s_ObjectsBeforeStart.Contains(g.GetInstanceID())).ToList();
            if (roots.Count == 0) return string.Empty;
            var text = new System.Text.StringBuilder();
            text.AppendLine("=== Scene");
            foreach (var root in roots) DescribeGameObject(root, 0, text);
            return text.ToString();
        }

        static void DescribeGameObject(GameObject gameObject, int depth, System.Text.StringBuilder text)
        {
            var components = gameObject.GetComponents<Component>().Select(c => c == null ? "(missing script)" : c.GetType().Name);
            text.Append(' ', depth * 2).Append("GameObject \"").Append(gameObject.name).Append('"')
                .Append(gameObject.activeSelf ? "" : " [inactive]").Append(": ").AppendLine(string.Join(", ", components));
            foreach (Transform child in gameObject.transform) DescribeGameObject(child.gameObject, depth + 1, text);
        }

        /// <summary>
        /// Starts the editor, takes the arguments in order (--list-menus, --select Assets/…, menu paths, Assets/ paths),
        /// prints the open windows and the scene, saves and quits. 0 when each step ran and none of them logged an
        /// exception, else 1 (what the start-up itself logs is printed but does not count).
        /// </summary>
        public static int Run(IReadOnlyList<string> args, TextWriter output, TextWriter error, string projectFolder = null)
        {
            Start(projectFolder);
            int exceptions = 0;
            Application.LogCallback onLog = (_, _, type) =>
            {
                if (type == LogType.Exception) exceptions++;
            };
            Application.logMessageReceived += onLog;
            try
            {
                bool ok = true;
                for (int i = 0; i < args.Count; i++)
                {
                    var argument = args[i];
                    if (argument == ListMenusOption)
                    {
                        foreach (var path in EditorHost.MenuItems) output.WriteLine(path);
                        continue;
                    }
                    if (argument == SelectOption)
                    {
                        if (i + 1 == args.Count) error.WriteLine($"{SelectOption} needs an asset path.");
                        else if (Select(args[++i], error)) continue;
                        ok = false;
                        break;
                    }
                    if (!Step(argument, error))
                    {
                        ok = false;
                        break;
                    }
                }
                output.Write(DescribeWindows());
                output.Write(DescribeScene());
                EditorHost.Save();
                if (exceptions > 0) error.WriteLine($"{exceptions} exception(s) logged by the steps.");
                return ok && exceptions == 0 ? 0 : 1;
            }
            finally
            {
                EditorHost.Quit();
                Application.logMessageReceived -= onLog;
            }
        }
    }
}
