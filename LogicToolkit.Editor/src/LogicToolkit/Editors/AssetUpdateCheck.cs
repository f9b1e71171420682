/*
 * Keeps one hidden instance that fetches update information for the current package major version
 * from a web endpoint and parses it as UpdateInfo JSON. GetUpdateInfo starts the request on its
 * first call and hands every later caller the same task. Clear drops the task and the cached data
 * so the next call sends a new request.
 */
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.Networking;

using Object = UnityEngine.Object;
using System;

using System.Threading.Tasks;
using Controls;
using Localization;
using LogicToolkit;

namespace LogicToolkit.Editors
{
    [Obfuscation(Exclude = true)]
    internal class AssetUpdateCheck : ScriptableObject
    {
        static AssetUpdateCheck s_Instance;

        static string updateCheckUrl = StringTable.GetString399();
        private Task<UpdateInfo> _Task = null;
        private object _TaskLock = new object();
        private bool _Downloaded;
        private UpdateInfo _UpdateInfo;

        public static AssetUpdateCheck Instance
        {
            get
            {
                // Reuses an already loaded instance before creating one; a new instance is hidden
                // and not saved with scenes or assets.
                if (s_Instance == null)
                {
                    s_Instance = Resources.FindObjectsOfTypeAll<AssetUpdateCheck>().FirstOrDefault();
                    if (s_Instance == null)
                    {
                        s_Instance = CreateInstance<AssetUpdateCheck>();
                            s_Instance.hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
                    }
                }
                return s_Instance;
            }
        }

        internal void Clear()
        {
            lock (_TaskLock)
            {
                _Task = null;
                _Downloaded = false;
                _UpdateInfo = null;
            }
        }

        public Task<UpdateInfo> GetUpdateInfo()
        {
            lock (_TaskLock)
            {
                // The lock makes concurrent first calls share one task; a null result also stays
                // cached until Clear.
                if (_Task == null)
                    _Task = GetUpdateInfoInternal();
            }
            return _Task;
        }

        private async Task<UpdateInfo> GetUpdateInfoInternal()
        {
            UnityWebRequest www;

            if (_Downloaded)
                return _UpdateInfo;
            _Downloaded = false;
            _UpdateInfo = null;
            // Without a current version, no request is made and the task yields null.
            if (AssetPackageInfo.CurrentVersion == null)
                return null;
            www = UnityWebRequest.Get(updateCheckUrl + AssetPackageInfo.CurrentVersion.Major + StringTable.GetString635());
            var req = www.SendWebRequest();
            await req;
            // A failed request yields null without logging.
            if (www.result == UnityWebRequest.Result.Success)
            {
                var jsonText = www.downloadHandler.text;
                Exception exception = null;
                try
                {
                    // JSON that cannot be parsed is logged and yields null.
                    _UpdateInfo = JsonUtility.FromJson<UpdateInfo>(jsonText);
                    _Downloaded = true;
                    return _UpdateInfo;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                if (exception != null)
                    Debug.LogException(exception);
            }

            return null;
        }
    }
}
