// Stand-in for Unity's build settings as the editor reads them: the active build target (the
// standalone player of the machine), the scripting defines of the editor, and the API level.
using System;
using UnityEditor.Build;

namespace UnityEditor
{
    public enum BuildTarget
    {
        NoTarget = -2,
        StandaloneOSX = 2,
        StandaloneWindows = 5,
        iOS = 9,
        Android = 13,
        StandaloneWindows64 = 19,
        WebGL = 20,
        WSAPlayer = 21,
        StandaloneLinux64 = 24,
        PS4 = 31,
        XboxOne = 33,
        tvOS = 37,
        Switch = 38,
        PS5 = 44,
    }

    public enum BuildTargetGroup
    {
        Unknown = 0,
        Standalone = 1,
        iOS = 4,
        Android = 7,
        WebGL = 13,
        WSA = 14,
        PS4 = 19,
        XboxOne = 21,
        tvOS = 25,
        Switch = 27,
        PS5 = 33,
    }

    [Flags]
    public enum BuildOptions
    {
        None = 0,
        Development = 1,
        AutoRunPlayer = 4,
        ShowBuiltPlayer = 8,
        BuildAdditionalStreamedScenes = 16,
        AcceptExternalModificationsToPlayer = 32,
        ConnectWithProfiler = 256,
        AllowDebugging = 512,
        SymlinkSources = 1024,
        UncompressedAssetBundle = 2048,
        ConnectToHost = 4096,
        CustomConnectionID = 8192,
        BuildScriptsOnly = 32768,
        PatchPackage = 65536,
        Il2CPP = 0,
        ForceEnableAssertions = 131072,
        CompressWithLz4 = 262144,
        CompressWithLz4HC = 524288,
        ComputeCRC = 1048576,
        StrictMode = 2097152,
        IncludeTestAssemblies = 4194304,
        NoUniqueIdentifier = 8388608,
        WaitForPlayerConnection = 33554432,
        EnableCodeCoverage = 67108864,
        EnableDeepProfilingSupport = 268435456,
        DetailedBuildReport = 536870912,
        ShaderLivelinkSupport = 1073741824,
    }

    public enum ApiCompatibilityLevel
    {
        NET_2_0 = 1,
        NET_2_0_Subset = 2,
        NET_4_6 = 3,
        NET_Web = 4,
        NET_Micro = 5,
        NET_Standard_2_0 = 6,
        NET_Standard = 6,
        NET_Unity_4_8 = 3,
    }

    public class BuildPipeline
    {
        public static BuildTargetGroup GetBuildTargetGroup(BuildTarget platform)
        {
            switch (platform)
            {
                case BuildTarget.StandaloneOSX:
                case BuildTarget.StandaloneWindows:
                case BuildTarget.StandaloneWindows64:
                case BuildTarget.StandaloneLinux64: return BuildTargetGroup.Standalone;
                case BuildTarget.iOS: return BuildTargetGroup.iOS;
                case BuildTarget.Android: return BuildTargetGroup.Android;
                case BuildTarget.WebGL: return BuildTargetGroup.WebGL;
                case BuildTarget.WSAPlayer: return BuildTargetGroup.WSA;
                case BuildTarget.PS4: return BuildTargetGroup.PS4;
                case BuildTarget.XboxOne: return BuildTargetGroup.XboxOne;
                case BuildTarget.tvOS: return BuildTargetGroup.tvOS;
                case BuildTarget.Switch: return BuildTargetGroup.Switch;
                case BuildTarget.PS5: return BuildTargetGroup.PS5;
            }
            return BuildTargetGroup.Unknown;
        }
    }

    public class EditorUserBuildSettings : UnityEngine.Object
    {
        public static BuildTarget activeBuildTarget
        {
            get
            {
                // Fixed by the host operating system here, whereas Unity's value is the target
                // chosen in the build settings.
                if (OperatingSystem.IsWindows()) return BuildTarget.StandaloneWindows64;
                if (OperatingSystem.IsMacOS()) return BuildTarget.StandaloneOSX;
                return BuildTarget.StandaloneLinux64;
            }
        }

        /// <summary>
        /// Always Standalone here, whereas Unity's value follows the build settings.
        /// </summary>
        public static BuildTargetGroup selectedBuildTargetGroup => BuildTargetGroup.Standalone;

        /// <summary>The scripting defines the editor compiles with.</summary>
        public static string[] activeScriptCompilationDefines => new[]
        {
            "UNITY_EDITOR", "UNITY_6000_0_OR_NEWER", "UNITY_2023_1_OR_NEWER", "UNITY_2022_3_OR_NEWER", "UNITY_2021_3_OR_NEWER",
            "UNITY_STANDALONE", "ENABLE_MONO", "NET_STANDARD_2_1", "NET_STANDARD", "CSHARP_7_3_OR_NEWER",
            activeBuildTarget == BuildTarget.StandaloneWindows64 ? "UNITY_STANDALONE_WIN" : activeBuildTarget == BuildTarget.StandaloneOSX ? "UNITY_STANDALONE_OSX" : "UNITY_STANDALONE_LINUX",
        };
    }

    public sealed class PlayerSettings : UnityEngine.Object
    {
        /// <summary>
        /// Both overloads ignore their argument and give NET_Standard, whereas Unity returns the
        /// level set for that target in the player settings.
        /// </summary>
        public static ApiCompatibilityLevel GetApiCompatibilityLevel(NamedBuildTarget buildTarget) => ApiCompatibilityLevel.NET_Standard;

        public static ApiCompatibilityLevel GetApiCompatibilityLevel(BuildTargetGroup buildTargetGroup) => ApiCompatibilityLevel.NET_Standard;
    }
}

namespace UnityEditor.Build
{
    /// <summary>Lets a build leave assemblies out (called by player builds, which the stand-in does not make).</summary>
    public interface IFilterBuildAssemblies : IOrderedCallback
    {
        string[] OnFilterAssemblies(BuildOptions buildOptions, string[] assemblies);
    }

    public interface IOrderedCallback
    {
        int callbackOrder { get; }
    }

    public struct NamedBuildTarget : IEquatable<NamedBuildTarget>
    {
        public string TargetName { get; }

        NamedBuildTarget(string name) { TargetName = name; }

        public static readonly NamedBuildTarget Unknown = new NamedBuildTarget(string.Empty);
        public static readonly NamedBuildTarget Standalone = new NamedBuildTarget("Standalone");

        public static NamedBuildTarget FromBuildTargetGroup(BuildTargetGroup buildTargetGroup) =>
            buildTargetGroup == BuildTargetGroup.Unknown ? Unknown : new NamedBuildTarget(buildTargetGroup.ToString());

        public BuildTargetGroup ToBuildTargetGroup() =>
            Enum.TryParse<BuildTargetGroup>(TargetName, out var group) ? group : BuildTargetGroup.Unknown;

        public bool Equals(NamedBuildTarget other) => TargetName == other.TargetName;
        public override bool Equals(object obj) => obj is NamedBuildTarget other && Equals(other);
        public override int GetHashCode() => (TargetName ?? string.Empty).GetHashCode();
        public static bool operator ==(NamedBuildTarget a, NamedBuildTarget b) => a.Equals(b);
        public static bool operator !=(NamedBuildTarget a, NamedBuildTarget b) => !a.Equals(b);
    }
}
