/*
 * Registers a Project Settings page and builds its UI Toolkit content each time the page is
 * activated. Unity finds the static factory through its attribute, and the page path comes from
 * the string table. OnActivate puts a scroll view in the root, holding a title and two sections: a
 * toggle with a help box for the debug graph option, and an integer slider for the IMGUI field
 * width. Both controls read their starting value from the UserSettings singleton and write every
 * change back to it, and each write saves the settings file.
 */
using Localization;
using LogicToolkit;
using LogicToolkit.Editors;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
    internal class LogicToolkitSettingsProvider : SettingsProvider
    {
        #region Methods
        
        /// <summary>
        /// The attribute makes the editor call this method to get the page; a new instance per call
        /// is enough because the provider has no fields of its own.
        /// </summary>
        [SettingsProvider]
        public static SettingsProvider CreateProvider()
        {
            return new LogicToolkitSettingsProvider();
        }

        public static string GetProviderPath() => StringTable.GetString320();

        #endregion
        
        #region Constructors
        
        /// <summary>
        /// Project scope places the page in the Project Settings window, at the path returned by
        /// GetProviderPath.
        /// </summary>
        public LogicToolkitSettingsProvider() : base(GetProviderPath(), SettingsScope.Project) {}

        #endregion
        
        #region Overrides

        public override void OnActivate(string searchContext, VisualElement rootElement)
        {
            var scrollView = new ScrollView();
            rootElement.Add(scrollView);
            
            var element = new VisualElement
            {
                style =
                {
                    marginLeft = 9,
                    marginTop = 1
                }
            };

            scrollView.Add(element);
            
            var header = new Label
            {
                text = StringTable.GetString30(),
                style =
                {
                    fontSize = 19,
                    unityFontStyleAndWeight = FontStyle.Bold,
                    marginBottom = 12
                }
            };
            element.Add(header);
            
            var manualGraphTreeHeader = new Label
            {
                    text = L10n.Tr(StringTable.GetString321()),
                    style =
                    {
                        fontSize = 14,
                        unityFontStyleAndWeight = FontStyle.Bold,
                        marginBottom = 8
                    }
            };
            element.Add(manualGraphTreeHeader);
            
            var debugGraph = new Toggle
            {
                    text = L10n.Tr(StringTable.GetString322())
            };
            // Setting the first value without notification keeps the opening of the page from
            // firing the callback and rewriting the setting.
            debugGraph.SetValueWithoutNotify(UserSettings.instance.GetDebugGraphOpen());
            debugGraph.RegisterValueChangedCallback(evt =>
            {
	            UserSettings.instance.SetDebugGraphOpen(evt.newValue);
            });
            element.Add(debugGraph);

            var debugGraphHelpbox = new HelpBox
            {
                    text = L10n.Tr(StringTable.GetString323()),
                    messageType = HelpBoxMessageType.Info
            };
            element.Add(debugGraphHelpbox);
            
            var customInspectorHeader = new Label
            {
                    text = L10n.Tr(StringTable.GetString324()),
                    style =
                    {
                        fontSize = 14,
                        unityFontStyleAndWeight = FontStyle.Bold,
                        marginBottom = 8,
                        marginTop = 8
                    }
            };
            element.Add(customInspectorHeader);

            // The slider spans 100 to 300, and the input field also lets a number be typed in
            // directly.
            var imguiFieldWidthSlider = new SliderInt(L10n.Tr(StringTable.GetString325()), 100, 300, SliderDirection.Horizontal)
            {
                    showInputField = true
            };
            void OnChange(ChangeEvent<int> evt)
            {
                // Clamping again keeps the stored width within 100–300 whatever the event carries;
                // a typed 350, for example, is saved as 300, and the slider is set to 300 without
                // raising another change event.
                var clamped = Mathf.Clamp(evt.newValue, 100, 300);

                UserSettings.instance.SetIMGUIFieldWidth(clamped);
                imguiFieldWidthSlider.SetValueWithoutNotify(clamped);
            }

            // The stored width, 200 by default, is loaded before the callback is registered, so
            // loading it does not count as a change.
            imguiFieldWidthSlider.SetValueWithoutNotify(UserSettings.instance.GetIMGUIFieldWidth());
            imguiFieldWidthSlider.RegisterValueChangedCallback(OnChange);
            
            element.Add(imguiFieldWidthSlider);

            // The base call runs only after all custom content has been added to rootElement.
            base.OnActivate(searchContext, rootElement);
        }

        #endregion
    }
}
