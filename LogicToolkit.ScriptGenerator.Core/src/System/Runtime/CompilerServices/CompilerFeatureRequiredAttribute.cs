namespace System.Runtime.CompilerServices;

//
// Summary:
//     Reserved to be used by the compiler: names a compiler feature (for example
//     required members) that a consumer must understand to use the marked member.
//     netstandard2.0 does not declare it.
[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
internal sealed class CompilerFeatureRequiredAttribute : Attribute
{
    public CompilerFeatureRequiredAttribute(string featureName)
    {
        FeatureName = featureName;
    }

    public string FeatureName { get; }
}
