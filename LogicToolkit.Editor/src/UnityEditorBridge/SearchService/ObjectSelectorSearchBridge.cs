using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor.SearchService;

namespace LogicToolkit.UnityEditorBridge.SearchService
{
    /// <summary>
    /// The object selector's search engines: the editor's default engine and every
    /// [ObjectSelectorEngine] class, of which one is active.
    /// </summary>
    public static class ObjectSelectorSearchBridge
    {
        static List<IObjectSelectorEngine> s_Engines;
        static IObjectSelectorEngine s_ActiveEngine;

        static List<IObjectSelectorEngine> Engines
        {
            get
            {
                // Engines are found on first use and cached. Engines in assemblies loaded after
                // that are not added.
                if (s_Engines == null)
                    s_Engines = FindEngines();
                return s_Engines;
            }
        }

        public static IObjectSelectorEngine GetActiveSearchEngine()
        {
            // Index 0 is always the default engine, so this works before any engine has been made
            // active.
            return s_ActiveEngine ?? Engines[0];
        }

        /// <summary>
        /// Makes the engine of that name active; a name no engine has leaves the active one.
        /// </summary>
        public static void SetActiveSearchEngine(string searchEngineName)
        {
            foreach (var engine in Engines)
            {
                // The first exact name match wins, so a later engine named "Default" can never be
                // selected.
                if (engine.name == searchEngineName)
                {
                    s_ActiveEngine = engine;
                    return;
                }
            }
        }

        internal static IObjectSelectorEngine DefaultEngine => Engines[0];

        static List<IObjectSelectorEngine> FindEngines()
        {
            var engines = new List<IObjectSelectorEngine> { new DefaultObjectSelectorEngine() };
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // On a partial load, e.Types holds null entries for types that failed to load;
                    // they are skipped below.
                    types = e.Types;
                }

                foreach (var type in types)
                {
                    if (type == null || type.IsAbstract || !typeof(IObjectSelectorEngine).IsAssignableFrom(type)
                        || !type.IsDefined(typeof(ObjectSelectorEngineAttribute), false))
                        continue;
                    // Passing true allows non-public parameterless constructors. A type without
                    // any parameterless constructor throws here.
                    engines.Add((IObjectSelectorEngine)Activator.CreateInstance(type, true));
                }
            }
            return engines;
        }
    }
}
