/*
 * Holds a release version string read from JSON with a lazily parsed Version, and at editor load
 * binds an EditorPauseStatus to Ioc<IExecutePanel>.
 */
using System;
using Localization;
using UnityEditor;

namespace Controls
{
    [Serializable]
    internal sealed class UpdateInfo
    {
        private Version _ReleaseVersionNumber;

        public Version GetVersion()
        {
            // Parsed once and cached; a malformed string makes the Version constructor throw.
            if (_ReleaseVersionNumber == null && !string.IsNullOrEmpty(ReleaseVersion))
            {
                _ReleaseVersionNumber = new Version(ReleaseVersion);
            }

            return _ReleaseVersionNumber;
        }

        public string ReleaseVersion = StringTable.GetString0();
    }
    
    [InitializeOnLoad]
    internal static class EditorBootstrap
    {
        static EditorBootstrap()
        {
            EditorPauseStatus status = new();
            Ioc<IExecutePanel>.Bind(status);
        }
    }
}
