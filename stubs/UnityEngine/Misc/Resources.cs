// Stand-in for Unity's UnityEngine.Resources: FindObjectsOfTypeAll lists every live object of a type,
// assets and hidden objects included.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var obj in Object.GetLiveObjects())
            {
                if (obj is T typed) result.Add(typed);
            }
            return result.ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var result = new List<Object>();
            foreach (var obj in Object.GetLiveObjects())
            {
                if (type.IsInstanceOfType(obj)) result.Add(obj);
            }
            return result.ToArray();
        }
    }
}
