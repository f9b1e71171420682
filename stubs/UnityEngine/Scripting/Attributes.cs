// Stand-in for Unity's attributes in UnityEngine.Scripting and UnityEngine.Scripting.APIUpdating:
// markers for the code stripper and the API updater. Nothing strips or updates code here.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public class RequireDerivedAttribute : Attribute
    {
    }
}

namespace UnityEngine.Scripting.APIUpdating
{
    /// <summary>Records where a type was declared before (namespace, assembly, class name).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class MovedFromAttribute : Attribute
    {
        public MovedFromAttribute()
        {
        }

        public MovedFromAttribute(bool autoUpdateAPI, string sourceNamespace = null, string sourceAssembly = null, string sourceClassName = null)
        {
            AutoUpdateAPI = autoUpdateAPI;
            SourceNamespace = sourceNamespace;
            SourceAssembly = sourceAssembly;
            SourceClassName = sourceClassName;
        }

        public MovedFromAttribute(string sourceNamespace) : this(false, sourceNamespace)
        {
        }

        public bool AutoUpdateAPI { get; }
        public string SourceNamespace { get; }
        public string SourceAssembly { get; }
        public string SourceClassName { get; }
    }
}
