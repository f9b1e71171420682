// Stand-in for the Unity editor's message dispatch: methods such as OnEnable or CreateGUI are
// found by name on the object's class or its bases (private ones too) and called, as Unity does.
// Also the list of assemblies that the editor scans for its attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEditor.StandIn
{
    internal static class Messages
    {
        const BindingFlags k_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static MethodInfo Find(Type type, string name, int parameterCount)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var method in t.GetMethods(k_Flags))
                    if (method.Name == name && method.GetParameters().Length == parameterCount)
                        return method;
            }
            return null;
        }

        /// <summary>Calls the message if the object has it; an exception in it is logged, as Unity does.</summary>
        public static bool Send(object target, string name, params object[] args)
        {
            if (target == null) return false;
            var method = Find(target.GetType(), name, args?.Length ?? 0);
            if (method == null) return false;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                UnityEngine.Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }
    }

    /// <summary>The assemblies the editor scans for [InitializeOnLoad], [MenuItem], editors, drawers …</summary>
    public static class EditorAssemblies
    {
        static readonly HashSet<string> s_Loaded = new HashSet<string>();

        /// <summary>Loads the assemblies referenced (transitively) from the entry assembly and those given.</summary>
        public static void LoadReferenced(params Assembly[] roots)
        {
            var queue = new Queue<Assembly>();
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            foreach (var root in roots ?? Array.Empty<Assembly>()) if (root != null) queue.Enqueue(root);
            foreach (var loaded in AppDomain.CurrentDomain.GetAssemblies()) queue.Enqueue(loaded);
            while (queue.Count > 0)
            {
                var assembly = queue.Dequeue();
                if (!s_Loaded.Add(assembly.FullName)) continue;
                if (IsSystem(assembly)) continue;
                foreach (var name in assembly.GetReferencedAssemblies())
                {
                    if (s_Loaded.Contains(name.FullName)) continue;
                    try { queue.Enqueue(Assembly.Load(name)); }
                    catch (Exception) { }
                }
            }
        }

        static bool IsSystem(Assembly assembly)
        {
            var name = assembly.GetName().Name ?? string.Empty;
            return name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal)
                || name.StartsWith("Microsoft", StringComparison.Ordinal);
        }

        /// <summary>The loaded assemblies that can hold editor code (those that see UnityEngine or UnityEditor).</summary>
        public static IReadOnlyList<Assembly> All
        {
            get
            {
                var engine = typeof(UnityEngine.Object).Assembly.GetName().Name;
                var editor = typeof(EditorAssemblies).Assembly.GetName().Name;
                return AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic && !IsSystem(a))
                    .Where(a => a.GetName().Name == engine || a.GetName().Name == editor
                                || a.GetReferencedAssemblies().Any(r => r.Name == engine || r.Name == editor))
                    .ToList();
            }
        }

        public static IEnumerable<Type> Types
        {
            get
            {
                foreach (var assembly in All)
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types) yield return type;
                }
            }
        }

        public static IEnumerable<MethodInfo> MethodsWith<TAttribute>() where TAttribute : Attribute
        {
            foreach (var type in Types)
            {
                MethodInfo[] methods;
                try { methods = type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); }
                catch (Exception) { continue; }
                foreach (var method in methods)
                    if (method.IsDefined(typeof(TAttribute), false))
                        yield return method;
            }
        }
    }
}
