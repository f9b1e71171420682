// Stand-in for the Unity editor's main menu: the [MenuItem] methods of the loaded assemblies, run by
// their path, each checked first by its validate function if it has one; and "Assets/Create/…" for each
// ScriptableObject class with [CreateAssetMenu], creating the asset in the active folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEditor.StandIn
{
    public static class Menus
    {
        sealed class Entry
        {
            public string Path;
            public int Priority;
            public MethodInfo Command;
            public MethodInfo Validate;
            public Action Create;
        }

        static Dictionary<string, Entry> s_Entries;

        static Dictionary<string, Entry> Entries
        {
            get
            {
                if (s_Entries == null) Rebuild();
                return s_Entries;
            }
        }

        /// <summary>Reads the [MenuItem] methods of the loaded assemblies again.</summary>
        public static void Rebuild()
        {
            var entries = new Dictionary<string, Entry>(StringComparer.Ordinal);
            foreach (var method in EditorAssemblies.MethodsWith<MenuItem>())
            {
                if (!method.IsStatic) continue;
                foreach (var attribute in method.GetCustomAttributes<MenuItem>(false))
                {
                    var path = StripShortcut(attribute.menuItem);
                    if (!entries.TryGetValue(path, out var entry))
                        entries[path] = entry = new Entry { Path = path };
                    if (attribute.validate) entry.Validate = method;
                    else
                    {
                        entry.Command = method;
                        entry.Priority = attribute.priority;
                    }
                }
            }
            foreach (var type in EditorAssemblies.Types)
            {
                var attribute = type.GetCustomAttribute<UnityEngine.CreateAssetMenuAttribute>(false);
                if (attribute == null || type.IsAbstract || !typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type)) continue;
                var path = "Assets/Create/" + (attribute.menuName ?? type.Name);
                var fileName = attribute.fileName ?? "New " + type.Name + ".asset";
                entries[path] = new Entry
                {
                    Path = path,
                    Priority = attribute.order,
                    Create = () => ProjectWindowUtil.CreateAsset(UnityEngine.ScriptableObject.CreateInstance(type), fileName),
                };
            }
            s_Entries = entries;
        }

        /// <summary>Unity lets a path end with a hotkey (" %g", " #&k", " _F5"); it is not part of the name.</summary>
        static string StripShortcut(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            var space = path.LastIndexOf(' ');
            if (space > 0 && space < path.Length - 1)
            {
                var tail = path.Substring(space + 1);
                if (tail[0] == '%' || tail[0] == '#' || tail[0] == '&' || tail[0] == '_')
                    return path.Substring(0, space);
            }
            return path;
        }

        /// <summary>Every menu path that has a command, in priority then path order.</summary>
        public static IReadOnlyList<string> Paths =>
            Entries.Values.Where(e => e.Command != null || e.Create != null).OrderBy(e => e.Priority).ThenBy(e => e.Path, StringComparer.Ordinal).Select(e => e.Path).ToList();

        /// <summary>Whether the item exists and its validate function (if any) allows it now.</summary>
        public static bool IsEnabled(string path)
        {
            if (!Entries.TryGetValue(StripShortcut(path ?? string.Empty), out var entry) || entry.Command == null && entry.Create == null) return false;
            return entry.Validate == null || Call(entry.Validate) is bool ok && ok;
        }

        /// <summary>Runs the menu item; false if it does not exist or its validate function says no.</summary>
        public static bool Execute(string path)
        {
            if (!Entries.TryGetValue(StripShortcut(path ?? string.Empty), out var entry) || entry.Command == null && entry.Create == null)
            {
                UnityEngine.Debug.LogError("ExecuteMenuItem failed because there is no menu named '" + path + "'");
                return false;
            }
            if (entry.Validate != null && !(Call(entry.Validate) is bool ok && ok)) return false;
            if (entry.Create != null) entry.Create();
            else Call(entry.Command);
            return true;
        }

        static object Call(MethodInfo method)
        {
            var parameters = method.GetParameters();
            var args = parameters.Length == 1 && parameters[0].ParameterType == typeof(MenuCommand)
                ? new object[] { new MenuCommand(Selection.activeObject) }
                : new object[parameters.Length];
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                UnityEngine.Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static string[] Submenus(string prefix)
        {
            var start = prefix.TrimEnd('/') + "/";
            return Paths.Where(p => p.StartsWith(start, StringComparison.Ordinal)).ToArray();
        }
    }
}
