// Stand-in for Unity namespaces that the project names only in `using` directives and from which it
// uses no type; each holds one internal placeholder so that the namespace exists.
namespace Unity.Profiling
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Profiling
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Rendering
{
    internal static class NamespacePlaceholder
    {
    }
}

// Runtime files of the project name UnityEditor in a `using` (Unity's engine assembly declares types
// in that namespace); the editor stand-in declares the rest of it.
namespace UnityEditor
{
    internal static class EngineNamespacePlaceholder
    {
    }
}
