/*
 * Abstract base for value interpolators. RequireDerived keeps subclasses through code stripping,
 * which matters because InterpolatorRegistry finds them by type lookup and creates them with
 * Activator.
 */
namespace LogicToolkit
{
    [IgnoreGenerator]
    [UnityEngine.Scripting.RequireDerived]
    public abstract class Interpolator<T>
    {
        public abstract T Interpolate(T from, T to, float t);
    }
}
