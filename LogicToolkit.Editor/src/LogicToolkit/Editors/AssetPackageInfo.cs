/*
 * Holds fixed links and lazily looked-up package metadata for this editor package, and opens its
 * store, Package Manager and purchased-assets pages. PackageInfo and CurrentVersion cache their
 * results in static fields, and CurrentVersion reads through PackageInfo.
 */
using System;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEditor.PackageManager.UI;
using UnityEngine;
using PackageInfo = UnityEditor.PackageManager.PackageInfo;

namespace LogicToolkit.Editors
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class AssetPackageInfo
    {
        public const string ProductId = "279649";
        /// <summary>
        /// The URLs pass through L10n.Tr, so a localization table can supply a different address
        /// for each editor language.
        /// </summary>
        public static readonly string SiteUrl = L10n.Tr("https://quarozo.com");
        public static readonly string ReleaseNoteUrl = SiteUrl + "/updates.html";
        public static readonly string DocumentationUrl = L10n.Tr("https://quarozo.com/2023/07/01/logic-toolkit-version-1-quick-start-guide/");
        public static readonly string SupportForumUrl = L10n.Tr("https://support.quarozo.com/");

        private static PackageInfo s_PackageInfo = null;
        private static Version s_CurrentVersion;

        public static PackageInfo PackageInfo
        {
            get
            {
                // Only a found result is cached. While FindForAssembly returns null, the lookup
                // runs again on every access.
                if (s_PackageInfo == null)
                {
                    s_PackageInfo = PackageInfo.FindForAssembly(typeof(AssetUpdateCheck).Assembly);
                }

                return s_PackageInfo;
            }
        }

        public static Version CurrentVersion
        {
            get
            {
                if (s_CurrentVersion == null)
                {
                    var packageInfo = PackageInfo;

                    if (packageInfo != null)
                    {
                        // System.Version needs a numeric dotted string such as 1.4.2 and throws
                        // otherwise. When no package is found, the value stays null and is looked
                        // up again on the next access.
                        s_CurrentVersion = new Version(packageInfo.version);
                    }
                }

                return s_CurrentVersion;
            }
        }

        public static void OpenAssetStore()
        {
            var assetUrl = $"https://assetstore.unity.com/packages/slug/{ProductId}";
            assetUrl += "?aid=1011lIpF&pubref=internal_link";
            Help.BrowseURL(assetUrl);
        }

        public static void OpenPackageManager()
        {
            Window.Open(PackageInfo.packageId);
        }

        public static void OpenMyAssets()
        {
            // If opening the page by this identifier throws, a localized warning is logged and the
            // store page opens in the browser instead.
            try
            {
                Window.Open("vfx-logic-toolkit-32168");
            }
            catch
            {
                Debug.LogWarning(string.Format(L10n.Tr("Package manager must be updated to Unity '{0}' to open this page."),
                    "2021.2+"));
                OpenAssetStore();
            }
        }
    }
}
