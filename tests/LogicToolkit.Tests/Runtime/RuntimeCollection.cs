using Xunit;

namespace LogicToolkit.Tests.Runtime
{
    /// <summary>
    /// The engine stand-in keeps static state (objects, scenes, clocks), so the runtime tests run one
    /// after another, never beside each other.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class RuntimeCollection
    {
        public const string Name = "Runtime";
    }
}
