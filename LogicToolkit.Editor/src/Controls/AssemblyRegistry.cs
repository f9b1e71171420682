using System.Collections.Generic;
using UnityEditor.Compilation;
using LogicToolkit.Editors;

namespace Controls
{
    using Assembly = UnityEditor.Compilation.Assembly;

    /// <summary>
    /// Provides an layered interface to search for all assemblies, excluding test assemblies.
    /// </summary>
    internal static class AssemblyRegistry
    {
        /// <summary>
        /// Filled on first use and kept for the rest of the domain's lifetime. It is never rebuilt
        /// after a recompile within that lifetime.
        /// </summary>
        private static List<Assembly> standardAssembliesCache;
        private static Dictionary<string, int> nameToAssemblyIndex;

        /// <summary>
        /// Collection of all the standard assemblies of your project. Does <b>NOT</b> include test assemblies.
        /// </summary>
        public static IEnumerable<Assembly> GetPlayerAssemblies()
        {
            if (standardAssembliesCache == null)
            {
                standardAssembliesCache = new List<Assembly>();
                var allAssemblies = CompilationPipeline.GetAssemblies(AssembliesType.PlayerWithoutTestAssemblies);
                foreach (var assembly in allAssemblies)
                {
                    // Only assemblies accepted by the filter are kept, so a true result from
                    // IsAssemblyFiltered means the assembly is included.
                    if (!BuildAssemblyFilter.IsAssemblyFiltered(assembly.outputPath))
                    {
                        continue;
                    }

                    standardAssembliesCache.Add(assembly);
                }
            }
            return standardAssembliesCache;
        }

        /// <summary>
        /// Returns the assembly with the given name.
        /// </summary>
        public static Assembly GetAssembly(string name)
        {
            int idx = GetAssemblyIndex(name);
            if (idx >= 0)
            {
                // The index is the position in standardAssembliesCache, which GetPlayerAssemblies
                // has filled by the time the map exists.
                return standardAssembliesCache[idx];
            }

            return null;
        }

        private static int GetAssemblyIndex(string assemblyName)
        {
            if (nameToAssemblyIndex == null)
            {
                nameToAssemblyIndex = new Dictionary<string, int>();
                int count = 0;
                foreach (var assembly in GetPlayerAssemblies())
                {
                    string name = assembly.name;
                    // When names repeat, the first assembly wins, while count still advances so
                    // later indices stay aligned with the list.
                    if (!nameToAssemblyIndex.ContainsKey(name))
                    {
                        nameToAssemblyIndex.Add(name, count);
                    }
                    count += 1;
                }
            }

            bool valid = nameToAssemblyIndex.TryGetValue(assemblyName, out int id);
            if (valid)
            {
                return id;
            }

            // -1 means the name is not among the filtered assemblies.
            return -1;
        }

        /// <summary>
        /// Checks if an assembly with the given name is among the standard assemblies.
        /// </summary>
        public static bool HasAssembly(string name)
        {
            return GetAssemblyIndex(name) != -1;
        }
    }
}
