using UnityEditor.PackageManager;

namespace LogicToolkit.UnityEditorBridge
{
    public static class PackageManagerUtilityInternalBridge
    {
        /// <summary>
        /// The packages registered in the project. The package manager's public data does not
        /// mark hidden packages, so none are left out when skipHiddenPackages is set.
        /// </summary>
        public static PackageInfo[] GetAllVisiblePackages(bool skipHiddenPackages)
        {
            return PackageInfo.GetAllRegisteredPackages();
        }
    }
}
