// Stand-in for Unity (the stand-in's own machinery, no Unity counterpart): Unity's messages (Awake, OnEnable, Update, ...) found by name through
// reflection, private methods included, and called on a target; exceptions are logged, as Unity does.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Cache = new();

        /// <summary>The parameterless instance method of this name, looked up from the most derived type down.</summary>
        public static MethodInfo Find(Type type, string methodName)
        {
            return s_Cache.GetOrAdd((type, methodName), key =>
            {
                for (var current = key.Item1; current != null && current != typeof(object); current = current.BaseType)
                {
                    foreach (var method in current.GetMethods(Flags))
                    {
                        if (method.Name == key.Item2 && method.GetParameters().Length == 0 && !method.ContainsGenericParameters) return method;
                    }
                }
                return null;
            });
        }

        public static bool Has(Type type, string methodName) => Find(type, methodName) != null;

        /// <summary>Calls the message if the target declares it; returns whether it was found.</summary>
        public static bool Send(object target, string methodName)
        {
            if (target == null) return false;
            var method = Find(target.GetType(), methodName);
            if (method == null) return false;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception, target as Object);
            }
            return true;
        }
    }
}
