// Stand-in for Unity's UnityEngine.InspectorNameAttribute: the display name of an enum value.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class InspectorNameAttribute : PropertyAttribute
    {
        public readonly string displayName;

        public InspectorNameAttribute(string displayName)
        {
            this.displayName = displayName;
        }
    }
}
