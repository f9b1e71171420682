// Stand-in for Unity (the stand-in's own machinery, no Unity counterpart): finds a type by its full or short name among the loaded assemblies.
using System;

namespace UnityEngine.StandIn
{
    internal static class TypeLookup
    {
        public static Type FindType(string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var direct = Type.GetType(name, false);
            if (direct != null && baseType.IsAssignableFrom(direct)) return direct;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException exception)
                {
                    types = exception.Types;
                }
                foreach (var type in types)
                {
                    if (type == null || !baseType.IsAssignableFrom(type)) continue;
                    if (type.FullName == name || type.Name == name) return type;
                }
            }
            return null;
        }
    }
}
