/*
 * Shows a fixed-size editor window, opened from the Window menu, that reports whether a newer
 * package release exists. CreateGUI applies the shared style sheets, awaits the update info, and
 * then builds a row with an icon on the left and text on the right. If the fetched version is
 * newer than the installed one, it shows both versions, a release-notes section, and buttons for
 * the Asset Store, the Package Manager and the online release notes. Otherwise it says the
 * installed version is current and offers only the store and Package Manager buttons.
 */
using Controls;
using Localization;
using LogicToolkit.UnityEditorBridge.Extensions;
using Metadata;
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace LogicToolkit.Editors
{
    internal class UpdateNotificationWindow : EditorWindow
    {
        [MenuItem("Window/Logic Toolkit/Check for Update")]
        internal static void CheckForUpdate()
        {
            // The rect places the window at 100,100 with a size of 570 by 400, and true opens it
            // as a utility window titled from the string table.
            GetWindowWithRect<UpdateNotificationWindow>(new(100, 100, 570, 400), true, StringTable.GetString462());
        }

        // Window UI Toolkit
        private async void CreateGUI()
        {
            var gui = rootVisualElement;

            // Styles are applied before the await, so they are already on the root when the later
            // elements are added.
            StyleSheetLoader.ApplyStyleSheets(gui);

            AssetUpdateCheck assetUpdateCheck = AssetUpdateCheck.Instance;

            // Nothing else is added to the window until this await finishes. A null result falls
            // through to the up-to-date branch.
            UpdateInfo releaseInfo = await assetUpdateCheck.GetUpdateInfo();
            // The null-conditional leaves latestVersion null when no update info came back,
            // instead of throwing.
            Version latestVersion = releaseInfo?.GetVersion();

            // Root element: icon on the left, texts on the right
            var rootElement = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    paddingLeft = 10,
                    paddingTop = 10
                }
            };
            gui.Add(rootElement);

            // Left icon.
            var icon = new Image
            {
                image = MemberIcons.NumberIcon,
                scaleMode = ScaleMode.ScaleToFit,
                style =
                {
                    flexShrink = 0f,
                    width = 64,
                    height = 64,
                    marginRight = 50
                }
            };
            rootElement.Add(icon);

            // Element for the texts on the right
            var rightElement = new VisualElement();
            rootElement.Add(rightElement);

            // Only a strictly greater version counts as an update, so a fetched version equal to
            // the installed one shows the up-to-date message.
            if (latestVersion != null && latestVersion > AssetPackageInfo.CurrentVersion)
            {
                // The localized format gets two arguments: the installed version and the release's
                // version string.
                var newVersionLabel = string.Format(L10n.Tr(StringTable.GetString643()), AssetPackageInfo.CurrentVersion, releaseInfo.ReleaseVersion);
                var updateLabel = new Label(newVersionLabel) { style = { whiteSpace = WhiteSpace.Normal } };
                rightElement.Add(updateLabel);

                var releaseNoteLabel = new Label(L10n.Tr(StringTable.GetString644()))
                {
                    style =
                    {
                        marginTop = 10,
                        unityFontStyleAndWeight = FontStyle.Bold,
                        marginBottom = 12
                    }
                };
                rightElement.Add(releaseNoteLabel);

                // The scroll view holds only the descriptive label below the bold release-notes
                // heading.
                var releaseNoteView = new ScrollView();
                rightElement.Add(releaseNoteView);

                // Descriptive label
                var documentationLabel = new Label(L10n.Tr(StringTable.GetString645()));
                releaseNoteView.Add(documentationLabel);

                var offlineContainer = new VisualElement
                {
                    style =
                    {
                        marginTop = 10,
                        flexDirection = FlexDirection.Row,
                        justifyContent = Justify.Center
                    }
                };
                rightElement.Add(offlineContainer);

                // Static lambdas, since they only call AssetPackageInfo and capture nothing.
                var storeButton = new Button(static () => AssetPackageInfo.OpenAssetStore())
                {
                    text = L10n.Tr(StringTable.GetString454())
                };

                offlineContainer.Add(storeButton);

                var managerButton = new Button(static () => AssetPackageInfo.OpenPackageManager())
                {
                    text = L10n.Tr(StringTable.GetString269())
                };

                offlineContainer.Add(managerButton);

                // Button to open the release notes online
                var releaseNoteButton = new Button(() => Help.BrowseURL(AssetPackageInfo.ReleaseNoteUrl + releaseInfo.ReleaseVersion.Replace(StringTable.GetString298(), StringTable.GetString642())))
                {
                    text = L10n.Tr(StringTable.GetString458())
                };

                offlineContainer.Add(releaseNoteButton);
            }
            else
            {
                // Reached when no info was fetched or the latest version is not newer; the message
                // shows only the installed version.
                var latestVersionLabel = string.Format(L10n.Tr(StringTable.GetString646()), AssetPackageInfo.CurrentVersion);
                var alreadyLatestLabel = new Label(latestVersionLabel) { style = { whiteSpace = WhiteSpace.Normal } };
                rightElement.Add(alreadyLatestLabel);

                var closeContainer = new VisualElement
                {
                    style =
                    {
                        marginTop = 10,
                        flexDirection = FlexDirection.Row,
                        justifyContent = Justify.Center
                    }
                };
                rightElement.Add(closeContainer);

                var closeStoreButton = new Button(static () => AssetPackageInfo.OpenAssetStore())
                {
                    text = L10n.Tr(StringTable.GetString454())
                };

                closeContainer.Add(closeStoreButton);

                var closeManagerButton = new Button(static () => AssetPackageInfo.OpenPackageManager())
                {
                    text = L10n.Tr(StringTable.GetString269())
                };

                closeContainer.Add(closeManagerButton);
            }
        }
    }
}
